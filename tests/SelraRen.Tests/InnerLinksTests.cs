/*
 * Covers a link with inner links, where the pane moves between the inner links on the inner
 * duration and comes back to the main link, each load with its own zoom. Playlist builds one such
 * link with two inner links and 300 ms timings. The tests observe the pane through frame events,
 * its address and the shared log appender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Core;
using SelraRen.BaseImplementations;
using SelraRen.DTOs;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    public class InnerLinksTests
    {
        private static MclPlaylistDTO Playlist() => new MclPlaylistDTO
        {
            Links = new List<ItemLink>
            {
                new ItemLink
                {
                    // Only the first inner link sets ZoomLevel 144, which the cycle test reads
                    // back as browser zoom 2; the others read 0.
                    Link = "https://example.org/main",
                    InnerItemDuration = TimeSpan.FromMilliseconds(300),
                    RefreshInterval = TimeSpan.FromMilliseconds(300),
                    InnerItemLinks = new List<InnerItemLink>
                    {
                        new InnerItemLink { Link = "https://example.org/0", ZoomLevel = 144 },
                        new InnerItemLink { Link = "https://example.org/1" }
                    }
                }
            }
        };

        [Fact]
        public void CyclesInnerLinksReturningOnceToTheMainLinkEachWithItsZoom()
        {
            using (var form = Ui.Show(Playlist()))
            {
                var pane = Ui.Panes(form).Single();
                var shown = new List<string>();
                pane.FrameLoadEnd += (sender, e) =>
                {
                    // Each load is recorded as address plus rounded zoom. A repeat of the last
                    // entry is dropped, so each switch leaves one entry.
                    var zoom = $"{e.Frame.Url} {Math.Round(e.Browser.GetZoomLevelAsync().Result)}";
                    if (shown.LastOrDefault() != zoom) shown.Add(zoom);
                };
                Assert.True(Ui.Pump(() => shown.Count >= 5));
                // Loads before the first inner link are skipped. The expected cycle is inner 0 at
                // zoom 2, inner 1 at zoom 0, the main link once, then inner 0 again.
                Assert.Equal(new[]
                {
                    "https://example.org/0 2", "https://example.org/1 0", "https://example.org/main 0", "https://example.org/0 2"
                }, shown.SkipWhile(link => link.Contains("main")).Take(4));
            }
        }

        [Fact]
        public void InnerLinksWithoutOwnLinkStillGetAPane()
        {
            var playlist = Playlist();
            // With no main link the pane must still be created and go straight to the first inner
            // link.
            playlist.Links[0].Link = null;
            using (var form = Ui.Show(playlist))
            {
                var pane = Ui.Panes(form).Single();
                Assert.True(Ui.Pump(() => pane.Address == "https://example.org/0"));
            }
        }

        [Fact]
        public void ReplacedPaneStopsItsTimers()
        {
            using (var form = Ui.ShowWatching(Playlist(), out var path))
            {
                var pane = Ui.Panes(form).Single();
                // Writing a new playlist to the control file replaces the pane, and the old one
                // must be disposed.
                Ui.Write(path, new MclPlaylistDTO { Links = new List<ItemLink> { new ItemLink { Link = "https://example.org/new" } } });
                Assert.True(Ui.Pump(() => pane.IsDisposed));
                // The address is taken after disposal; if a timer still fired, it would change the
                // address or log an error from the inner layer within the next 1.2 s.
                var address = pane.Address;
                Ui.Log.Clear();
                Ui.Wait(1200);

                Assert.Equal(address, pane.Address);
                Assert.DoesNotContain(Ui.Log.GetEvents(), e =>
                    e.LoggerName == typeof(ChromiumBrowserInnerLayer).FullName && e.Level >= Level.Error);
            }
        }
    }
}
