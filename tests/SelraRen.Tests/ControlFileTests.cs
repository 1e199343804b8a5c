/*
 * Tests how the playlist window reacts when its control file is rewritten. A newer playlist must
 * replace the grid of panes and mute them if it is muted. A write with an unchanged last-write
 * time must change nothing, and writing the stop key must close the window with a stop-key log
 * entry. A disposed window must ignore its file, a user close must be logged as such, and a folder
 * playlist must not leave "FolderEnded" in the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelraRen.DTOs;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    public class ControlFileTests
    {
        /// <summary>
        /// Each link becomes an ItemLink with zoom 100 and no durations or inner links; all other
        /// playlist fields keep their defaults.
        /// </summary>
        private static MclPlaylistDTO Playlist(params string[] links) =>
            new MclPlaylistDTO { Links = links.Select(link => new ItemLink { Link = link }).ToList() };

        [Fact]
        public void NewerPlaylistReplacesTheGridAfterItsPanesLoadAndMutesThem()
        {
            using (var form = Ui.ShowWatching(Playlist("https://example.org/old"), out var path))
            {
                var oldGrid = Ui.Grid(form);
                var oldPane = Ui.Panes(form).Single();
                var playlist = Playlist("https://example.org/1", "https://example.org/2");
                playlist.IsMuted = true;
                Ui.Write(path, playlist);

                Assert.True(Ui.Pump(() => Ui.Grid(form) != oldGrid));
                // The old grid must still be a child of the form once the new grid is current.
                // Only later may it leave the form, with its pane disposed.
                Assert.Contains(oldGrid, form.Controls.Cast<Control>());
                Assert.True(Ui.Pump(() => !form.Controls.Contains(oldGrid)));
                Assert.True(oldPane.IsDisposed);
                var panes = Ui.Panes(form);
                Assert.Equal(new[] { "https://example.org/1", "https://example.org/2" }, panes.Select(pane => pane.Address));
                Assert.True(Ui.Pump(() => panes.All(pane => pane.GetBrowserHost().IsAudioMuted)));
            }
        }

        [Fact]
        public void EqualWriteTimeChangesNothing()
        {
            using (var form = Ui.ShowWatching(Playlist("https://example.org/old"), out var path))
            {
                // The same timestamp, one second ahead, is stamped after both writes. The second
                // write must therefore leave the pane on the first write's address even after 2000
                // ms.
                var writeTime = DateTime.UtcNow.AddSeconds(1);
                Ui.Write(path, Playlist("https://example.org/new"));
                File.SetLastWriteTimeUtc(path, writeTime);
                Assert.True(Ui.Pump(() => Ui.Panes(form).Single().Address == "https://example.org/new"));

                Ui.Write(path, Playlist("https://example.org/ignored"));
                File.SetLastWriteTimeUtc(path, writeTime);
                Ui.Wait(2000);
                Assert.Equal("https://example.org/new", Ui.Panes(form).Single().Address);
            }
        }

        [Fact]
        public void StopKeyClosesTheWindowAsAStopKeyShutdown()
        {
            // There is no using block, because the stop key itself must dispose the form. The log
            // is cleared so that only entries from this shutdown are searched.
            var form = Ui.ShowWatching(Playlist("https://example.org/a", "https://example.org/b"), out var path);
            Ui.Log.Clear();
            Ui.Write(path, Constants.MclStopPlaylistKey);

            Assert.True(Ui.Pump(() => form.IsDisposed));
            Assert.Contains(Ui.Log.GetEvents(), e => e.RenderedMessage.Contains("stop key"));
        }

        [Fact]
        public void DisposedFormNoLongerActsOnItsControlFile()
        {
            var form = Ui.ShowWatching(Playlist("https://example.org/a"), out var path);
            // The form is disposed before the write. It must then have no controls left, and
            // FormBase's logger must log nothing.
            form.Dispose();
            Ui.Log.Clear();
            Ui.Write(path, Playlist("https://example.org/b"));
            Ui.Wait(2000);

            Assert.Empty(form.Controls);
            Assert.DoesNotContain(Ui.Log.GetEvents(), e => e.LoggerName == typeof(FormBase).FullName);
        }

        [Fact]
        public void UserCloseIsLoggedAsSuchAndDisposingEndsTheProgram()
        {
            // A second open form, which must end up disposed once the playlist window is closed by
            // the user.
            var other = new Form();
            other.Show();
            var form = Ui.Show(Playlist("https://example.org/a"));
            Ui.Log.Clear();
            form.Close();

            Assert.Contains(Ui.Log.GetEvents(), e => e.RenderedMessage.Contains("closed by the user"));
            Assert.True(Ui.Pump(() => other.IsDisposed));
        }

        [Fact]
        public void PlaylistWithoutFolderDoesNotWriteFolderEnded()
        {
            // A new temporary folder holding one empty file named a.png. It is picked up by its
            // extension, so the playlist's only link is a folder with one image.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(folder, "a.png"), "");
            using (var form = Ui.ShowWatching(Playlist(folder), out var path))
            {
                Ui.Write(path, Playlist("https://example.org/new"));
                Assert.True(Ui.Pump(() => Ui.Panes(form).Single().Address == "https://example.org/new"));
                Ui.Wait(2000);
                Assert.NotEqual("FolderEnded", File.ReadAllText(path));
            }
        }
    }
}
