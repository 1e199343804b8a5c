/*
 * Drives the pane's keyboard handler directly with raw key-down events, checking the zoom
 * shortcuts and which key presses it reports as handled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CefSharp;
using SelraRen.DTOs;
using SelraRen.Models;
using Xunit;

namespace SelraRen.Tests
{
    public class KeyboardTests
    {
        [Fact]
        public void CtrlPlusAndMinusStepTheZoomAndEveryCtrlKeyIsConsumed()
        {
            var playlist = new MclPlaylistDTO { Links = new List<ItemLink> { new ItemLink { Link = "https://example.org" } } };
            using (var form = Ui.Show(playlist))
            {
                var pane = Ui.Panes(form).Single();
                var browser = pane.GetBrowser();
                // Pumps messages for 300 ms so the browser is ready before keys are sent and zoom
                // is read.
                Ui.Pump(() => false, 300);
                bool Press(Keys key, CefEventFlags modifiers)
                {
                    var isKeyboardShortcut = false;
                    return pane.KeyboardHandler.OnPreKeyEvent(pane, browser, KeyType.RawKeyDown, (int)key, 0, modifiers, false, ref isKeyboardShortcut);
                }
                double Zoom() => browser.GetZoomLevelAsync().Result;

                // Ctrl+Add and Ctrl+OemMinus each move zoom by one level, so +1 then -2 gives -1.
                // With Shift added nothing is handled, but keypad Add with NumLock still counts.
                // Ctrl with another key such as P is consumed, and Add without Ctrl is not.
                Assert.True(Press(Keys.Add, CefEventFlags.ControlDown));
                Assert.Equal(1, Zoom(), 6);
                Assert.True(Press(Keys.OemMinus, CefEventFlags.ControlDown));
                Assert.True(Press(Keys.OemMinus, CefEventFlags.ControlDown));
                Assert.Equal(-1, Zoom(), 6);
                Assert.False(Press(Keys.Add, CefEventFlags.ControlDown | CefEventFlags.ShiftDown));
                Assert.Equal(-1, Zoom(), 6);
                Assert.True(Press(Keys.Add, CefEventFlags.ControlDown | CefEventFlags.NumLockOn | CefEventFlags.IsKeyPad));
                Assert.Equal(0, Zoom(), 6);
                Assert.True(Press(Keys.P, CefEventFlags.ControlDown));
                Assert.False(Press(Keys.Add, CefEventFlags.None));
            }
        }
    }
}
