/*
 * Checks folder playback. Each test builds a throwaway directory of empty files under the temp
 * path and points a one-link playlist at it. The playback tests run a form through Ui, pumping
 * messages on the test thread and reading the watched control file. The listing and duration tests
 * instead call Helper and a private method of ChromiumBrowserDirectory directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net.Core;
using SelraRen.BaseImplementations;
using SelraRen.DTOs;
using SelraRen.Enums;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    public class FolderTests
    {
        /// <summary>
        /// Creates a uniquely named directory under the temp path, fills it with zero-byte files of
        /// the given names and returns its full path; with no names the folder is empty.
        /// </summary>
        private static string Folder(params string[] files)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            foreach (var file in files)
                File.WriteAllText(Path.Combine(folder, file), "");
            return folder;
        }

        /// <summary>
        /// With exact folder duration the folder plays once, a.jpg then b.png, and the control file
        /// then reads FolderEnded. Otherwise it keeps looping, so four loads are collected without
        /// that marker.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlaysFilesInOrderThenLoopsOrEndsWithFolderEnded(bool useExactFolderDuration)
        {
            var folder = Folder("b.png", "a.jpg");
            var playlist = new MclPlaylistDTO
            {
                UseExactFolderDuration = useExactFolderDuration,
                Links = new List<ItemLink> { new ItemLink { Link = folder, Duration = TimeSpan.FromMilliseconds(300) } }
            };
            using (var form = Ui.ShowWatching(playlist, out var path))
            {
                var shown = new List<string>();
                Ui.Panes(form).Single().FrameLoadEnd += (sender, e) =>
                {
                    // Load-end events are compared with the last entry, so repeated events for the
                    // same file count once.
                    if (shown.LastOrDefault() != e.Frame.Url) shown.Add(e.Frame.Url);
                };
                // Stops when the control file reports the end or after four distinct loads; Pump's
                // 5 second default bounds the wait.
                var ended = Ui.Pump(() => File.ReadAllText(path) == "FolderEnded" || shown.Count >= 4);

                // ended is true only if pumping stopped on the condition, and the end marker must
                // appear exactly when exact duration is on.
                Assert.Equal(useExactFolderDuration, ended && File.ReadAllText(path) == "FolderEnded");
                var order = new[] { "a.jpg", "b.png", "a.jpg", "b.png" }.Select(file => Path.Combine(folder, file));
                // Takes two entries for the single pass and four for two full loops.
                Assert.Equal(order.Take(useExactFolderDuration ? 2 : 4), shown);
            }
        }

        [Fact]
        public void EmptyFolderIsListedAgainAfterTheDurationUntilAFileArrives()
        {
            var folder = Folder();
            var playlist = new MclPlaylistDTO
            {
                Links = new List<ItemLink> { new ItemLink { Link = folder, Duration = TimeSpan.FromMilliseconds(500) } }
            };
            // The appender is shared by all tests, so clearing it keeps only events from this
            // form.
            Ui.Log.Clear();
            using (var form = Ui.ShowWatching(playlist, out _))
            {
                Ui.Wait(1500);
                var events = Ui.Log.GetEvents().Where(e => e.LoggerName == typeof(ChromiumBrowserDirectory).FullName).ToList();
                Assert.DoesNotContain(events, e => e.Level >= Level.Error);
                // Over 1.5 s with a 500 ms duration, the empty folder should log one to four
                // events and none at Error, showing it is listed again on a timer.
                Assert.InRange(events.Count, 1, 4);

                File.WriteAllText(Path.Combine(folder, "a.png"), "");
                // A file added later must be found by a following listing and become the pane's
                // address.
                Assert.True(Ui.Pump(() => Ui.Panes(form).Single().Address == Path.Combine(folder, "a.png")));
            }
        }

        [Fact]
        public void ListsImagesAndVideosByNameOrByDate()
        {
            // d.txt is neither image nor video and must be left out of every listing.
            var folder = Folder("b.png", "c.mp4", "A.JPG", "d.txt");
            File.SetLastWriteTimeUtc(Path.Combine(folder, "b.png"), new DateTime(2020, 1, 1));
            File.SetLastWriteTimeUtc(Path.Combine(folder, "c.mp4"), new DateTime(2021, 1, 1));
            File.SetLastWriteTimeUtc(Path.Combine(folder, "A.JPG"), new DateTime(2022, 1, 1));
            string Names(SortOrder order) => string.Join(" ", Helper.GetImagesAndVideos(folder, order).Select(Path.GetFileName));

            // Name order ignores case, so A.JPG comes first; Desc reverses that, and Date goes by
            // last write time, oldest first.
            Assert.Equal("A.JPG b.png c.mp4", Names(SortOrder.Asc));
            Assert.Equal("c.mp4 b.png A.JPG", Names(SortOrder.Desc));
            Assert.Equal("b.png c.mp4 A.JPG", Names(SortOrder.Date));
        }

        [Fact]
        public void ImageShowsForTheLinkDurationOrTenSecondsAndVideoForItsLength()
        {
            var folder = Folder("a.png");
            var video = Path.Combine(folder, "clip.mp4");
            // Makes a two-second test clip with ffmpeg, which must be on the PATH; WaitForExit
            // makes sure the file exists before it is measured.
            Process.Start("ffmpeg", $"-loglevel error -f lavfi -i testsrc=duration=2:size=64x48:rate=10 {video}").WaitForExit();
            int Duration(TimeSpan? duration, string file)
            {
                var playlist = new MclPlaylistDTO { File = "unused" };
                // GetDuration is private, so it is reached by reflection on a throwaway pane that
                // is disposed after each call.
                using (var pane = new ChromiumBrowserDirectory(file, new ItemLink { Link = folder, Duration = duration }, playlist))
                    return (int)typeof(ChromiumBrowserDirectory).GetMethod("GetDuration", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(pane, new object[] { file });
            }

            // An image with no link duration gets 10000 ms and one with a duration uses it; a
            // video uses its own length, about 2000 ms, whatever the link says.
            Assert.Equal(10000, Duration(null, Path.Combine(folder, "a.png")));
            Assert.Equal(500, Duration(TimeSpan.FromMilliseconds(500), Path.Combine(folder, "a.png")));
            Assert.InRange(Duration(TimeSpan.FromMilliseconds(500), video), 1900, 2100);
        }
    }
}
