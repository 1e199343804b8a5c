/*
 * Adds keyboard zoom to Chromium panes. Before a key reaches the page, Control with plus or minus,
 * on either the main row or the numeric keypad, changes the zoom by one CEF level. OnPreKeyEvent
 * delegates to Handle, and OnKeyEvent never consumes a key.
 */
using CefSharp;
using System.Windows.Forms;

namespace SelraRen.Handlers
{
    internal class KeyboardHandler : IKeyboardHandler
    {
        /// <summary>
        /// Handles only a raw key-down with Control as the sole modifier key, so Control+Shift or
        /// Control+Alt chords pass through to the page untouched. Lock and keypad flags are ignored.
        /// </summary>
        private static bool Handle(IBrowser browser, KeyType type, int windowsKeyCode, CefEventFlags modifiers)
        {
            const CefEventFlags modifierKeys = CefEventFlags.ShiftDown | CefEventFlags.ControlDown | CefEventFlags.AltDown;
            if (type != KeyType.RawKeyDown || (modifiers & modifierKeys) != CefEventFlags.ControlDown) return false;

            switch ((Keys)windowsKeyCode)
            {
                case Keys.Add:
                case Keys.Subtract:
                case Keys.Oemplus:
                case Keys.OemMinus:
                    var zoomLevelTask = browser.GetZoomLevelAsync();
                    // Blocks until the asynchronous zoom query completes.
                    zoomLevelTask.Wait();
                    var zoomLevel = zoomLevelTask.Result;
                    var step = 0d;
                    switch ((Keys)windowsKeyCode)
                    {
                        case Keys.Add:
                        case Keys.Oemplus:
                            step = 1;
                            break;
                        default:
                            step = -1;
                            break;
                    }

                    // One level is a factor of 1.2, so going from level 0 to 1 gives 120%.
                    var newZoomLevel = zoomLevel + step;
                    browser.SetZoomLevel(newZoomLevel);
                    break;
            }

            // Returning true consumes every Control-only raw key-down, not only the zoom keys, so
            // those shortcuts never reach the page.
            return true;
        }

        public bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey)
        {
            // Returning false leaves every key that gets past pre-processing to default handling.
            return false;
        }

        public bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut)
        {
            return Handle(browser, type, windowsKeyCode, modifiers);
        }
    }
}
