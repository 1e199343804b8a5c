/*
 * Shows that a playlist read from JSON opens a form covering the primary screen with one pane per
 * link, in link order. A link given without a scheme gets https added.
 */
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using SelraRen.DTOs;
using Xunit;

namespace SelraRen.Tests
{
    public class StartTests
    {
        [Fact]
        public void PlaylistJsonOpensFullScreenGridWithOnePanePerLink()
        {
            // Json.NET accepts the single-quoted names and strings used here.
            var playlist = JsonConvert.DeserializeObject<MclPlaylistDTO>(
                "{ 'LayoutSplitViewType': 'ThreeXOne', 'Links': [ { 'Link': 'example.com' }, " +
                "{ 'Link': 'https://example.org/a' }, { 'Link': 'https://example.org/b' } ] }");

            using (var form = Ui.Show(playlist))
            {
                Assert.Equal(Screen.PrimaryScreen.Bounds, form.Bounds);
                Assert.Equal(new[] { "https://example.com", "https://example.org/a", "https://example.org/b" },
                    Ui.Panes(form).Select(pane => pane.Address));
            }
        }
    }
}
