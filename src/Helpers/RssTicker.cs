/*
 * Scrolls the titles of one RSS feed as a single line of text along the bottom of a screen. The
 * constructor sizes the strip, loads the first feed through Show and starts a timer; each tick
 * moves the text two pixels and repaints it through OnPaint. LoadNewUrl swaps in another feed on
 * the same control, while Recreate builds a separate control on the same screen. Dispose stops the
 * timer so no tick reaches a disposed control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SelraRen.Enums;
using SelraRen.Models;

namespace SelraRen.Helpers
{
    /// <summary>
    /// A strip along the bottom of a screen that scrolls the titles of an RSS feed.
    /// </summary>
    public class RssTicker : Control
    {
        private const int StepPixels = 2;
        private readonly Screen _screen;
        private readonly Timer _scrollTimer = new Timer { Interval = 30 };
        private RssItem _rssItem;
        private float _offset;
        private float _textWidth;

        public RssTicker(RssItem rssItem, Screen screen)
        {
            _screen = screen;
            BackColor = Color.Black;
            ForeColor = Color.White;
            Font = new Font(FontFamily.GenericSansSerif, 20f, FontStyle.Bold, GraphicsUnit.Pixel);
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            _scrollTimer.Tick += ScrollTimer_Tick;
            // Runs before Show, because Show uses Width to place the text just off the right edge.
            ResizeElement(screen);
            Show(rssItem);
            _scrollTimer.Start();
        }

        /// <summary>
        /// Places the ticker as a full-width strip at the bottom of the screen.
        /// </summary>
        public void ResizeElement(Screen screen)
        {
            // A twentieth of the screen height, never under 32 pixels: 1080 gives a 54-pixel strip
            // at y 1026, while 600 gives 30 and so 32.
            var height = Math.Max(32, screen.Bounds.Height / 20);
            Bounds = new Rectangle(0, screen.Bounds.Height - height, screen.Bounds.Width, height);
        }

        public void LoadNewUrl(RssTickerSettings settings)
        {
            // Reads the feed at once on the calling thread and restarts the scroll from the edge.
            Show(new RssItem(settings));
        }

        /// <summary>
        /// A new ticker on the same screen, for a ticker that has been disposed.
        /// </summary>
        public RssTicker Recreate(RssTickerSettings settings)
        {
            // The new control has no parent; the caller has to attach it.
            return new RssTicker(new RssItem(settings), _screen);
        }

        private void Show(RssItem rssItem)
        {
            _rssItem = rssItem;
            Text = string.Join("   \u2022   ", rssItem.Titles);
            _textWidth = TextRenderer.MeasureText(Text, Font).Width;
            // The text starts just outside the strip, on the side it enters from.
            _offset = rssItem.Settings.ScrollDirection == ScrollDirection.RightToLeft ? Width : -_textWidth;
            Invalidate();
        }

        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            if (_rssItem.Settings.ScrollDirection == ScrollDirection.RightToLeft)
            {
                _offset -= StepPixels;
                // Wraps only after the whole text has left: with Width 1920 and a 500-pixel text,
                // that takes 1211 ticks, about 36 seconds at 30 ms each.
                if (_offset < -_textWidth) _offset = Width;
            }
            else
            {
                _offset += StepPixels;
                if (_offset > Width) _offset = -_textWidth;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var brush = new SolidBrush(ForeColor))
            {
                // Centres the line vertically; the horizontal place comes only from _offset.
                var top = (Height - e.Graphics.MeasureString(Text, Font).Height) / 2;
                e.Graphics.DrawString(Text, Font, brush, _offset, top);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scrollTimer.Stop();
                _scrollTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
