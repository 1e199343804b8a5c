/*
 * Rotates a Chromium pane through a main link's inner links and back to the main link on a fixed
 * interval. An optional second timer reloads the page periodically, bypassing the cache. The
 * monitoring timer steps through the inner links in order. After the last one, a flag makes the
 * next tick load the main link, and the cycle then starts again at index 0. Each navigation arms a
 * one-shot FrameLoadStart handler that sets the zoom, reloads without cache and hides the controls
 * of the first video. FrameLoadEnd applies stretching and zoom.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using CefSharp.WinForms;
using SelraRen.Handlers;
using SelraRen.Models;
using log4net;
using System.Windows.Forms;

namespace SelraRen.BaseImplementations
{
    public class ChromiumBrowserInnerLayer : ChromiumWebBrowser
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly List<InnerItemLink> _innerLinks;
        private readonly ItemLink _mainLink;
        private readonly TimeSpan _duration;
        private readonly bool _isContentStretched = true;

        /// <summary>
        /// Changes on each tick to the zoom of the link being shown; both frame handlers read it.
        /// </summary>
        private int _zoomLevel = 100;
        private Timer _monitoringTimer;
        private Timer _refreshTimer;
        private readonly TimeSpan? _refreshInterval;

        private int _currentIndex = 0;

        /// <summary>
        /// When true, the next tick shows the main link instead of an inner link.
        /// </summary>
        private bool _isToLoadMainLink = false;
        private IContainer components = null;

        public ChromiumBrowserInnerLayer(ItemLink link, bool isContentStretched = true) : base(link.Link)
        {
            _zoomLevel = link.ZoomLevel;
            _isContentStretched = isContentStretched;
            _innerLinks = link.InnerItemLinks;
            // InnerItemDuration must have a value; if it is null, reading Value throws
            // InvalidOperationException in the constructor.
            _duration = link.InnerItemDuration.Value;
            _refreshInterval = link.RefreshInterval;

            _mainLink = link;
            InitBrowser();
        }

        private void InitBrowser()
        {
            Location = new System.Drawing.Point(0, 0);
            Name = "chromiumWebBrowser";
            TabIndex = 0;

            KeyboardHandler = new KeyboardHandler();
            RequestHandler = new BrowserForm.CustomRequestHandler();
            FrameLoadEnd += ChromiumBrowserInnerLayer_FrameLoadEnd;
            LoadError += ChromiumBrowserInnerLayer_LoadError;

            // Both timers are stopped and disposed with the pane.
            _monitoringTimer = new Timer();
            _monitoringTimer.Tick += InnerItemsTimer_Tick;
            _monitoringTimer.Interval = (int)_duration.TotalMilliseconds;
            _monitoringTimer.Start();

            if (_refreshInterval.HasValue)
            {
                _refreshTimer = new Timer();
                _refreshTimer.Tick += RefreshTimer_Tick;
                _refreshTimer.Interval = (int)_refreshInterval.Value.TotalMilliseconds;
                _refreshTimer.Start();
            }
            BrowserSettings.Javascript = CefState.Enabled;
        }

        private void ChromiumBrowserInnerLayer_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            try
            {
                if(_isContentStretched)
                {
                    var script = Helper.GenerateJavaScript(e.Browser.MainFrame?.Url);
                    e.Browser.ExecuteScriptAsync(script);
                }
                // Uses the same base-1.2 conversion, so 80% gives about -1.22.
                e.Browser.SetZoomLevel(Math.Log((_zoomLevel / 100d)) / Math.Log(1.2));
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void ChromiumBrowserInnerLayer_LoadError(object sender, LoadErrorEventArgs e)
        {
            _log.Error($"Load error ex {e.ErrorCode}");
        }

        /// <summary>
        /// The timer is never stopped here, so ticks keep their fixed spacing. With 2 inner links,
        /// the sequence runs main (from the constructor), inner 0, inner 1, main, inner 0, and so
        /// on, because the index is reset and the flag set once it reaches the count.
        /// </summary>
        private void InnerItemsTimer_Tick(object state, EventArgs e)
        {
            try
            {
                string nextLink;

                if (_isToLoadMainLink)
                {
                    nextLink = _mainLink.Link;
                    _zoomLevel = _mainLink.ZoomLevel;
                }
                else
                {
                    nextLink = _innerLinks[_currentIndex].Link;
                    _zoomLevel = _innerLinks[_currentIndex].ZoomLevel;
                }

                Load(nextLink);

                // Arms a one-shot handler that acts on the next main-frame load start.
                ReloadWithoutCache(this);

                if (_isToLoadMainLink)
                    _isToLoadMainLink = false;
                else
                    _currentIndex = _currentIndex + 1;

                if (_currentIndex >= _innerLinks.Count)
                {
                    _isToLoadMainLink = true;
                    _currentIndex = 0;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void ReloadWithoutCache(ChromiumWebBrowser browser)
        {
            // A local function so it can remove itself by name. It ignores child frames and
            // invalid frames. If any step throws before it unsubscribes, it stays attached and
            // runs again on the next main-frame load start.
            void frameLoadStartHandler(object s, FrameLoadStartEventArgs args)
            {
                try
                {
                    if (!args.Frame.IsValid || !args.Frame.IsMain) return;
                    browser.SetZoomLevel(Math.Log((_zoomLevel / 100d)) / Math.Log(1.2));                    
                    args.Browser.StopLoad();
                    args.Browser.Reload(true);
                    // Only the first video element in the document gets its controls hidden, once
                    // its metadata has loaded.
                    args.Frame.EvaluateScriptAsync(@"
                        document.querySelector('video').addEventListener('loadedmetadata', function() {
                        this.controls = false;
                    });
                    ");
                    _log.Info("browser reload triggered");
                    browser.FrameLoadStart -= frameLoadStartHandler;
                }
                catch (Exception e) { _log.Info("Error in frameLoadStartHandler:", e); }
            }
            browser.FrameLoadStart += frameLoadStartHandler;
        }

        private void RefreshTimer_Tick(object state, EventArgs e)
        {
            try
            {
                _refreshTimer.Stop();

                var browser = GetBrowser();
                browser.StopLoad();
                browser.Reload(true);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                // The restart does not depend on whether the control has been disposed.
                _refreshTimer.Start();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                // Null-conditional because the refresh timer exists only when an interval was
                // given.
                _monitoringTimer?.Dispose();
                _monitoringTimer = null;
                _refreshTimer?.Dispose();
                _refreshTimer = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
