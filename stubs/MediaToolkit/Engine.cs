// Replacement for MediaToolkit, which the package registry does not serve: only the members that
// SelraRen calls. It reads a media file's real duration by handing on to FFMpegCore (ffprobe).
using System;
using System.IO;
using FFMpegCore;
using MediaToolkit.Model;

namespace MediaToolkit
{
    public class Engine : IDisposable
    {
        private readonly string _ffmpegPath;

        public Engine(string ffmpegPath)
        {
            _ffmpegPath = ffmpegPath;
        }

        /// <summary>Fills <see cref="MediaFile.Metadata"/> from the file, using ffprobe beside ffmpeg.</summary>
        public void GetMetadata(MediaFile inputFile)
        {
            var folder = Path.GetDirectoryName(_ffmpegPath);
            var options = string.IsNullOrEmpty(folder) ? new FFOptions() : new FFOptions { BinaryFolder = folder };
            var analysis = FFProbe.Analyse(inputFile.Filename, options);
            inputFile.Metadata = new Metadata { Duration = analysis.Duration };
        }

        public void Dispose()
        {
        }
    }
}
