/*
 * Follows an RSS ticker through successive playlists written to the control file. It is first read
 * from a feed file, then fetched over HTTP, then removed by empty settings and recreated from the
 * file. Feed is a two-item RSS document whose titles string.Format fills in. Ticker finds the live
 * ticker among the form's controls.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelraRen.DTOs;
using SelraRen.Helpers;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    public class TickerTests
    {
        private const string Feed = "<rss><channel><title>Feed</title><item><title>{0}</title></item><item><title>{1}</title></item></channel></rss>";

        private static MclPlaylistDTO Playlist(RssTickerSettings rss) => new MclPlaylistDTO
        {
            Links = new[] { new ItemLink { Link = "https://example.org" } }.ToList(),
            RssConfigs = rss
        };

        [Fact]
        public void TickerShowsFeedTitlesAndIsRemovedAndRecreatedByLaterPlaylists()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, string.Format(Feed, "From file", "Second"));
            var fromFile = new RssTickerSettings { File = new RssTickerFile { FileName = file } };
            // Binding to port 0 picks a free loopback port, which is then released so the
            // HttpListener can use it in its prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            using (var form = Ui.ShowWatching(Playlist(fromFile), out var path))
            using (var server = new HttpListener())
            {
                RssTicker Ticker() => form.Controls.OfType<RssTicker>().FirstOrDefault(ticker => !ticker.IsDisposed);
                var screen = Screen.PrimaryScreen.Bounds;
                // The text starts with the first item title and includes the second, and the
                // ticker runs along the bottom edge at full screen width.
                Assert.Equal("From file", Ticker().Text.Substring(0, 9));
                Assert.Contains("Second", Ticker().Text);
                Assert.Equal(new System.Drawing.Rectangle(0, screen.Height - Ticker().Height, screen.Width, Ticker().Height), Ticker().Bounds);

                server.Prefixes.Add(url);
                server.Start();
                // Answers exactly one request on a background task, whatever its path, with the
                // second feed.
                Task.Run(() =>
                {
                    var context = server.GetContext();
                    var body = Encoding.UTF8.GetBytes(string.Format(Feed, "From URL", "Other"));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                Ui.Write(path, Playlist(new RssTickerSettings { Url = url + "feed" }));
                Assert.True(Ui.Pump(() => Ticker().Text.StartsWith("From URL")));

                var shown = Ticker();
                Ui.Write(path, Playlist(new RssTickerSettings()));
                // Empty settings must dispose the ticker and leave none; Ticker skips disposed
                // controls, so a disposed one reads as null.
                Assert.True(Ui.Pump(() => shown.IsDisposed && Ticker() == null));

                Ui.Write(path, Playlist(fromFile));
                // A fresh ticker object is expected, not the disposed one.
                Assert.True(Ui.Pump(() => Ticker() != shown && Ticker()?.Text.StartsWith("From file") == true));
            }
        }
    }
}
