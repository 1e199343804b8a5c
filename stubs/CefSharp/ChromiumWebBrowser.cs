// Stand-in for CefSharp's WinForms browser control. It renders no page and runs no script: it
// paints its address and zoom, and goes through a navigation as Chromium would for the project's
// code: FrameLoadStart, then FrameLoadEnd later on the UI thread (a StopLoad or a new navigation
// in between cancels that end), LoadError for a local file that does not exist, the request
// handler asked before each load, key-downs passed to the keyboard handler, zoom and mute kept.
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly Browser _browser;
        private BrowserHost _host;
        private double _zoomLevel;
        private int _navigation;

        public ChromiumWebBrowser() : this("about:blank")
        {
        }

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            _browser = new Browser(this);
            BackColor = Color.White;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public string Address { get; private set; }
        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public RequestContext RequestContext { get; set; }
        public IKeyboardHandler KeyboardHandler { get; set; }
        public IRequestHandler RequestHandler { get; set; }

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<LoadErrorEventArgs> LoadError;

        public IBrowser GetBrowser()
        {
            if (IsDisposed) throw new ObjectDisposedException(nameof(ChromiumWebBrowser));
            return _browser;
        }

        /// <summary>Null until the control's handle, and with it the browser, exists.</summary>
        public IBrowserHost GetBrowserHost() => _host;

        public void Load(string url)
        {
            Address = url;
            Navigate();
        }

        public void SetZoomLevel(double zoomLevel)
        {
            _zoomLevel = zoomLevel;
            Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _host = _host ?? new BrowserHost(this);
            Navigate();
        }

        private void Navigate()
        {
            if (!IsHandleCreated || _host.IsClosed) return;
            var navigation = ++_navigation;
            Invalidate();
            BeginInvoke(new Action(() =>
            {
                if (navigation != _navigation || IsDisposed) return;
                var frame = new Frame(Address);
                var request = new Request();
                var disableDefaultHandling = false;
                RequestHandler?.GetResourceRequestHandler(this, _browser, frame, request, true, false, null,
                    ref disableDefaultHandling)?.OnBeforeResourceLoad(this, _browser, frame, request, null);
                FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(_browser, frame));
                if (navigation != _navigation) return;
                BeginInvoke(new Action(() =>
                {
                    if (navigation != _navigation || IsDisposed) return;
                    if (Uri.TryCreate(Address, UriKind.Absolute, out var uri) && uri.IsFile && !File.Exists(uri.LocalPath))
                        LoadError?.Invoke(this, new LoadErrorEventArgs(CefErrorCode.FileNotFound, Address));
                    FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(_browser, frame));
                }));
            }));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            var modifiers = (e.Control ? CefEventFlags.ControlDown : 0) | (e.Shift ? CefEventFlags.ShiftDown : 0)
                | (e.Alt ? CefEventFlags.AltDown : 0);
            var isKeyboardShortcut = false;
            // Only OnPreKeyEvent is called, with RawKeyDown and a native code of 0, and OnKeyEvent
            // is never called, unlike CefSharp, which follows with OnKeyEvent when the pre-event
            // is not handled.
            e.Handled = KeyboardHandler?.OnPreKeyEvent(this, _browser, KeyType.RawKeyDown, (int)e.KeyCode, 0,
                modifiers, false, ref isKeyboardShortcut) == true;
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var zoom = Math.Round(100 * Math.Pow(1.2, _zoomLevel));
            var muted = _host?.IsAudioMuted == true ? ", muted" : "";
            TextRenderer.DrawText(e.Graphics, $"{Address}\n(zoom {zoom}%{muted})", Font, ClientRectangle, Color.Black,
                TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        private class Browser : IBrowser
        {
            private readonly ChromiumWebBrowser _control;

            public Browser(ChromiumWebBrowser control)
            {
                _control = control;
            }

            public IFrame MainFrame => new Frame(_control.Address);
            public void StopLoad() => _control._navigation++;
            /// <summary>
            /// ignoreCache is ignored; there is no cache, and the navigation simply runs again.
            /// </summary>
            public void Reload(bool ignoreCache) => _control.Navigate();
            public void SetZoomLevel(double zoomLevel) => _control.SetZoomLevel(zoomLevel);
            public Task<double> GetZoomLevelAsync() => Task.FromResult(_control._zoomLevel);
            /// <summary>
            /// Does nothing, so no script sent here ever runs, whereas CefSharp runs it in the main
            /// frame.
            /// </summary>
            public void ExecuteScriptAsync(string script) { }
        }

        private class BrowserHost : IBrowserHost
        {
            private readonly ChromiumWebBrowser _control;

            public BrowserHost(ChromiumWebBrowser control)
            {
                _control = control;
            }

            public bool IsAudioMuted { get; private set; }
            public bool IsClosed { get; private set; }

            public void SetAudioMuted(bool mute)
            {
                IsAudioMuted = mute;
                _control.Invalidate();
            }

            /// <summary>Ends the browser and, as Chromium does, asks its top-level form to close.</summary>
            public void CloseBrowser(bool forceClose)
            {
                IsClosed = true;
                _control._navigation++;
                var form = _control.FindForm();
                form?.BeginInvoke(new Action(() =>
                {
                    if (!form.IsDisposed) form.Close();
                }));
            }
        }

        private class Frame : IFrame
        {
            public Frame(string url)
            {
                Url = url;
            }

            /// <summary>
            /// Every frame reports valid and main, even after CloseBrowser, unlike CefSharp, where
            /// frames become invalid once their browser closes.
            /// </summary>
            public bool IsValid => true;
            public bool IsMain => true;
            public string Url { get; }
            /// <summary>
            /// Always completes at once with null, whatever the script.
            /// </summary>
            public Task<object> EvaluateScriptAsync(string script) => Task.FromResult<object>(null);
        }

        /// <summary>No request is sent, so the referrer set on it goes nowhere.</summary>
        private class Request : IRequest
        {
            public void SetReferrer(string referrerUrl, ReferrerPolicy policy)
            {
            }
        }
    }
}
