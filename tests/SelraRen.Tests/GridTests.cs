/*
 * Checks how a playlist's layout becomes the form's table grid. Each test shows a form through Ui
 * with one pane per generated link, then reads the last TableLayoutPanel and its browser panes.
 * Links end in consecutive letters, so a pane's last address character tells which link it shows.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelraRen.DTOs;
using SelraRen.Enums;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    /// <summary>Run on a 3840x2160 screen, as the README's test command sets it.</summary>
    public class GridTests
    {
        /// <summary>
        /// Builds link addresses ending in a, b, c and so on, in order; borders stay null unless
        /// given.
        /// </summary>
        private static MclPlaylistDTO Playlist(LayoutSplitViewType layout, int links, BordersSettings borders = null) =>
            new MclPlaylistDTO
            {
                LayoutSplitViewType = layout,
                Borders = borders,
                Links = Enumerable.Range(0, links).Select(i => new ItemLink { Link = "https://example.org/" + (char)('a' + i) }).ToList()
            };

        [Theory]
        [InlineData(LayoutSplitViewType.OneXOne, 1, 1)]
        [InlineData(LayoutSplitViewType.TwoXOne, 2, 1)]
        [InlineData(LayoutSplitViewType.ThreeXOne, 3, 1)]
        [InlineData(LayoutSplitViewType.TwoXTwo, 2, 2)]
        [InlineData(LayoutSplitViewType.ThreeXTwo, 3, 2)]
        [InlineData(LayoutSplitViewType.OneXTwo, 1, 2)]
        [InlineData(LayoutSplitViewType.OneXThree, 1, 3)]
        [InlineData(LayoutSplitViewType.ThreeXThree, 3, 3)]
        public void LayoutGivesItsColumnsRowsAndCellSize(LayoutSplitViewType layout, int columns, int rows)
        {
            using (var form = Ui.Show(Playlist(layout, columns * rows)))
            {
                var grid = Ui.Grid(form);
                Assert.Equal(columns, grid.ColumnCount);
                Assert.Equal(rows, grid.RowCount);
                // Without borders each cell is the screen split evenly; for example, ThreeXTwo
                // gives 3840/3 by 2160/2, which is 1280x1080.
                Assert.All(Ui.Panes(form), pane => Assert.Equal(new Size(3840 / columns, 2160 / rows), pane.Size));
            }
        }

        /// <summary>
        /// order is the letters read off the panes in control order, which can differ from link
        /// order. In ThreeXTwo1_2L2W2_3, link c comes second and is the spanning pane.
        /// </summary>
        [Theory]
        [InlineData(LayoutSplitViewType.ThreeXOne1W2_2, "ab", 'a')]
        [InlineData(LayoutSplitViewType.ThreeXOne1_2W2, "ab", 'b')]
        [InlineData(LayoutSplitViewType.ThreeXTwo1L2W2_2_3, "abc", 'a')]
        [InlineData(LayoutSplitViewType.ThreeXTwo1_2L2W2_3, "acb", 'c')]
        [InlineData(LayoutSplitViewType.ThreeXTwo1L2_2_3_4_5, "abcde", 'a')]
        [InlineData(LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5, "acdbe", 'c')]
        [InlineData(LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5, "abecd", 'e')]
        public void SpanningLayoutPutsItsLinksInOrderAroundTheSpanningCell(LayoutSplitViewType layout, string order, char spanning)
        {
            using (var form = Ui.Show(Playlist(layout, order.Length)))
            {
                var grid = Ui.Grid(form);
                var panes = Ui.Panes(form);
                Assert.Equal(order, string.Concat(panes.Select(pane => pane.Address.Last())));
                // A pane spans when its column span times its row span is above one, and exactly
                // one such pane is expected.
                var spans = panes.Where(pane => grid.GetColumnSpan(pane) * grid.GetRowSpan(pane) > 1);
                Assert.Equal(spanning, spans.Single().Address.Last());
            }
        }

        /// <summary>The worked examples of GetBrowserSize: border 5 at 3840x2160 scales by 2.</summary>
        [Theory]
        [InlineData(LayoutSplitViewType.TwoXTwo, 4, 1910, 1070)]
        [InlineData(LayoutSplitViewType.ThreeXTwo, 6, 1280 - 15, 1070)]
        [InlineData(LayoutSplitViewType.ThreeXTwo1L2W2_2_3, 3, 1280 - 6, 1070)]
        [InlineData(LayoutSplitViewType.ThreeXOne, 3, 1280 - 20, 2160 - 1)]
        public void BordersShrinkEachCellAndShowTheirColour(LayoutSplitViewType layout, int links, int width, int height)
        {
            // TwoXTwo's last cell is 1920x1080 less 10 each way, 1910x1070. ThreeXTwo's takes 15
            // off 1280 and the spanning layout 6, while ThreeXOne loses 20 in width but only 1 in
            // height.
            using (var form = Ui.Show(Playlist(layout, links, new BordersSettings { Size = 5, Color = "#FF0000" })))
            {
                // The border colour is the grid's back colour showing between cells; comparing
                // ARGB values lets the hex string match the named colour.
                Assert.Equal(Color.Red.ToArgb(), Ui.Grid(form).BackColor.ToArgb());
                Assert.Equal(new Size(width, height), Ui.Panes(form).Last().Size);
            }
        }

        [Fact]
        public void ResizingTheWindowReappliesTheCellSizes()
        {
            using (var form = Ui.Show(Playlist(LayoutSplitViewType.ThreeXTwo1L2W2_2_3, 3, new BordersSettings { Size = 5, Color = "Gray" })))
            {
                var panes = Ui.Panes(form);
                // Panes are first set to a wrong size, so the assertion proves that resizing the
                // form recomputes them. The expected sizes still follow the 3840x2160 screen, not
                // the 800x600 form. The spanning cell is twice 1274 wide and the full 2160 high.
                panes.ForEach(pane => pane.Size = new Size(10, 10));
                form.Size = new Size(800, 600);
                Assert.Equal(new[] { new Size(2 * 1274, 2160), new Size(1274, 1070), new Size(1274, 1070) },
                    panes.Select(pane => pane.Size));
            }
        }
    }
}
