using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SelraRen
{
    /// <summary>
    /// Names shared by the program: where control files live, the stop key and the helper tools.
    /// </summary>
    public static class Constants
    {
        public const string PublisherName = "SelraRen";
        public const string ChromeLauncherFilesFolderName = "ChromeLauncherFiles";

        /// <summary>
        /// Written as the whole content of a control file, it closes the browsers and the program.
        /// </summary>
        public const string MclStopPlaylistKey = "STOP_PLAYLIST";

        public static readonly string ProcessName = Process.GetCurrentProcess().ProcessName;

        /// <summary>
        /// The ffmpeg found on PATH; plain "ffmpeg" when none is found.
        /// </summary>
        public static readonly string FfmpegFilePath =
            (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
            .SelectMany(folder => new[] { "ffmpeg", "ffmpeg.exe" }.Select(name => Path.Combine(folder, name)))
            .FirstOrDefault(File.Exists) ?? "ffmpeg";
    }
}
