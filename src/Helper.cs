using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SelraRen.Enums;

namespace SelraRen
{
    /// <summary>
    /// Link, script and folder helpers for the browser panes.
    /// </summary>
    public static class Helper
    {
        private static readonly string[] VideoExtensions = { ".mp4", ".webm", ".ogv", ".ogg", ".mov", ".m4v", ".mkv", ".avi", ".wmv" };
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".svg" };
        private static readonly Regex YouTubeVideo = new Regex(
            @"(?:youtube\.com/(?:watch\?(?:.*&)?v=|shorts/)|youtu\.be/)([\w-]{11})", RegexOptions.IgnoreCase);

        /// <summary>
        /// Makes a playlist link loadable: an existing local file becomes a file URI, a YouTube
        /// watch or short link becomes an autoplaying embed (muted when the playlist is), and an
        /// address without a scheme gets https.
        /// </summary>
        public static string FixUrl(string link, bool isMuted, bool isContentStretched, int zoomLevel)
        {
            if (File.Exists(link))
                return new Uri(Path.GetFullPath(link)).AbsoluteUri;

            var youTubeVideo = YouTubeVideo.Match(link);
            if (youTubeVideo.Success)
                return $"https://www.youtube.com/embed/{youTubeVideo.Groups[1].Value}?autoplay=1" + (isMuted ? "&mute=1" : "");

            if (link.Contains("://") || Path.IsPathRooted(link))
                return link;
            return "https://" + link;
        }

        /// <summary>
        /// A script that stretches a lone image or video over the whole pane, and scales any other
        /// page down until it fits the pane.
        /// </summary>
        public static string GenerateJavaScript(string url)
        {
            if (IsVideo(url) || HasExtension(url, ImageExtensions))
                return @"(function () {
                    var style = document.createElement('style');
                    style.textContent = 'html,body{margin:0;height:100%;overflow:hidden;background:#000}' +
                        'img,video{position:fixed;left:0;top:0;width:100vw;height:100vh;object-fit:fill}';
                    document.head.appendChild(style);
                })();";
            return @"(function () {
                var page = document.documentElement;
                var scale = Math.min(window.innerWidth / page.scrollWidth, window.innerHeight / page.scrollHeight);
                page.style.overflow = 'hidden';
                if (scale < 1) document.body.style.zoom = scale;
            })();";
        }

        /// <summary>
        /// The folder's image and video files: by name for Asc and Desc, oldest first for Date.
        /// </summary>
        public static List<string> GetImagesAndVideos(string folder, SortOrder order)
        {
            var files = Directory.GetFiles(folder).Where(file => IsVideo(file) || HasExtension(file, ImageExtensions));
            switch (order)
            {
                case SortOrder.Desc:
                    return files.OrderByDescending(Path.GetFileName, StringComparer.OrdinalIgnoreCase).ToList();
                case SortOrder.Date:
                    return files.OrderBy(File.GetLastWriteTimeUtc).ToList();
                default:
                    return files.OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public static bool IsVideo(string file)
        {
            return HasExtension(file, VideoExtensions);
        }

        private static bool HasExtension(string file, string[] extensions)
        {
            var path = file?.Split('?', '#')[0];
            return !string.IsNullOrEmpty(path) && extensions.Contains(Path.GetExtension(path).ToLowerInvariant());
        }
    }
}
