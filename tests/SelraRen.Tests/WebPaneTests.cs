/*
 * Checks how a web pane loads, zooms and refreshes, how it handles outgoing requests, and how the
 * URL helpers behave. The first test attaches load-start counters before showing the form, so the
 * first load is counted too. Request keeps only the referrer the pane's request handler sets. The
 * other tests call Helper.FixUrl and Helper.IsVideo directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CefSharp;
using SelraRen.DTOs;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    public class WebPaneTests
    {
        private class Request : IRequest
        {
            public string Referrer;
            public void SetReferrer(string referrerUrl, ReferrerPolicy policy) => Referrer = referrerUrl;
        }

        [Fact]
        public void PaneLoadsWithZoomReloadsOnceThenEveryRefreshInterval()
        {
            var playlist = new MclPlaylistDTO
            {
                IsIncognitoMode = true,
                Links = new List<ItemLink>
                {
                    new ItemLink { Link = "https://www.youtube.com/watch?v=dQw4w9WgXcQ", ZoomLevel = 144 },
                    new ItemLink { Link = "example.com", RefreshInterval = TimeSpan.FromMilliseconds(400) }
                }
            };
            using (var form = new BrowserForm(playlist))
            {
                var panes = Ui.Panes(form);
                // The zoomed video pane is expected to load once and reload once, 2 starts. The
                // pane with a 400 ms refresh loads repeatedly over 1.3 s, 4 to 6 starts.
                var starts = new int[2];
                panes[0].FrameLoadStart += (sender, e) => starts[0]++;
                panes[1].FrameLoadStart += (sender, e) => starts[1]++;
                form.Show();
                Ui.Wait(1300);

                // A watch link is rewritten to its embed form with autoplay, and ZoomLevel 144
                // reads back as zoom level 2.
                Assert.Equal("https://www.youtube.com/embed/dQw4w9WgXcQ?autoplay=1", panes[0].Address);
                Assert.Equal(2.0, panes[0].GetBrowser().GetZoomLevelAsync().Result, 6);
                Assert.Equal(2, starts[0]);
                Assert.InRange(starts[1], 4, 6);
                // Incognito mode leaves each pane's request context without a cache path.
                Assert.All(panes, pane => Assert.Null(pane.RequestContext.Settings.CachePath));

                var request = new Request();
                var disableDefaultHandling = false;
                // The pane's resource request handler must set a fixed referrer on an outgoing
                // request before it loads.
                panes[0].RequestHandler.GetResourceRequestHandler(panes[0], null, null, request, true, false, null, ref disableDefaultHandling)
                    .OnBeforeResourceLoad(panes[0], null, null, request, null);
                Assert.Equal("https://signage-portal.example/", request.Referrer);
            }
        }

        [Fact]
        public void FixUrlKeepsFilesAddsSchemesAndEmbedsYouTube()
        {
            var file = System.IO.Path.GetTempFileName();
            // A local file path becomes a file URI, a bare host gets https and an explicit http
            // scheme is kept. Short-link and shorts forms become embed URLs with autoplay, and a
            // true second argument adds mute=1.
            Assert.Equal(new Uri(file).AbsoluteUri, Helper.FixUrl(file, false, true, 100));
            Assert.Equal("https://example.com/a", Helper.FixUrl("example.com/a", false, true, 100));
            Assert.Equal("http://example.com", Helper.FixUrl("http://example.com", false, true, 100));
            Assert.Equal("https://www.youtube.com/embed/dQw4w9WgXcQ?autoplay=1&mute=1",
                Helper.FixUrl("https://youtu.be/dQw4w9WgXcQ", true, true, 100));
            Assert.Equal("https://www.youtube.com/embed/abcdefghijk?autoplay=1",
                Helper.FixUrl("https://www.youtube.com/shorts/abcdefghijk", false, true, 100));
        }

        [Fact]
        public void IsVideoGoesByExtension()
        {
            // The extension check ignores case and any query string, and null is not a video.
            Assert.True(Helper.IsVideo("/media/clip.MP4"));
            Assert.True(Helper.IsVideo("https://example.org/clip.webm?start=1"));
            Assert.False(Helper.IsVideo("/media/photo.png"));
            Assert.False(Helper.IsVideo(null));
        }
    }
}
