/*
 * A WinForms Chromium pane that can do two things. When stretching is on, it runs a script built
 * from the main frame's URL after every frame load. When the link gives a refresh interval, it
 * also reloads the page on that interval, bypassing the cache. Both constructors share
 * InitBrowser, and the timer exists only when an interval is given. Each tick stops the timer,
 * reloads, and starts it again unless the control has been disposed.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using SelraRen.Handlers;
using SelraRen.Models;
using log4net;

namespace SelraRen.BaseImplementations
{
    public class ChromiumBrowserBase : ChromiumWebBrowser
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Defaults to true, so the parameterless constructor also stretches content.
        /// </summary>
        private readonly bool _isContentStretched = true;
        /// <summary>
        /// Stays null on the parameterless path, so no refresh timer is created there.
        /// </summary>
        private readonly TimeSpan? _refreshInterval;
        private Timer _refreshTimer;

        public ChromiumBrowserBase() : base()
        {
            InitBrowser();
        }

        public ChromiumBrowserBase(string url, ItemLink link, bool isContentStretched = true) : base(url)
        {
            _isContentStretched = isContentStretched;
            _refreshInterval = link.RefreshInterval;
            InitBrowser();
        }

        private void ChromiumBrowserBase_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (_isContentStretched)
            {
                try
                {
                    // The script is built from the main frame's URL but runs in whichever frame
                    // just finished loading, so it runs once for each frame load, including child
                    // frames.
                    var script = Helper.GenerateJavaScript(e.Browser.MainFrame.Url);
                    e.Frame.EvaluateScriptAsync(script);
                }
                catch (Exception ex)
                {
                    _log.Error($"Error on {nameof(ChromiumBrowserBase_FrameLoadEnd)}", ex);
                }
            }
        }

        private void InitBrowser()
        {
            Location = new System.Drawing.Point(0, 0);
            Name = "chromiumWebBrowser";
            TabIndex = 0;
            KeyboardHandler = new KeyboardHandler();
            RequestHandler = new BrowserForm.CustomRequestHandler();
            FrameLoadEnd += ChromiumBrowserBase_FrameLoadEnd;

            if (_refreshInterval.HasValue)
            {
                _refreshTimer = new Timer();
                _refreshTimer.Tick += Timer_Tick;
                // The interval is cast to whole milliseconds, so 5 minutes gives 300000. A
                // WinForms timer interval must be at least 1 ms.
                _refreshTimer.Interval = (int)_refreshInterval.Value.TotalMilliseconds;
                _refreshTimer.Start();
            }

            BrowserSettings.Javascript = CefState.Enabled;
        }

        private void Timer_Tick(object state, EventArgs e)
        {
            try
            {
                // Stopping the timer during the reload means the next interval is counted from the
                // restart in the finally block.
                _refreshTimer.Stop();

                var browser = GetBrowser();
                browser.StopLoad();
                browser.Reload(true);
            }
            catch (Exception ex)
            {
                // When the failure happens on a disposed control, the timer is released and set to
                // null so the finally block does not start it again.
                if (IsDisposed)
                {
                    _refreshTimer.Dispose();
                    _refreshTimer.Stop();
                    _refreshTimer = null;
                }
                _log.Error(ex);
            }
            finally
            {
                // Restarts the timer after a success and also after a failure on a control that is
                // still live.
                if (!IsDisposed && _refreshTimer != null)
                {
                    _refreshTimer.Start();
                }
            }
        }
    }
}
