/*
 * Shows a playlist of web links, media folders and nested layouts as a grid of Chromium browsers
 * that covers the current screen, with an optional RSS ticker above it. The constructor builds the
 * first grid. When the playlist names a file, it also starts a timer that polls that file under
 * the common application data folder. A newer write holds either the stop key, which closes every
 * browser, or a JSON playlist that replaces the grid and the ticker settings. Each new grid is
 * built next to the old one. The old panel and browsers are queued and disposed on a later tick,
 * once every new browser has raised its first FrameLoadEnd.
 */
using CefSharp;
using CefSharp.Handler;
using SelraRen.Enums;
using SelraRen.BaseImplementations;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using SelraRen.DTOs;
using SelraRen.Helpers;
using SelraRen.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace SelraRen
{
    public class BrowserForm : FormBase
    {
        /// <summary>
        /// Path of the polled control file. It is set only when the playlist names a file, and the
        /// timer is started only in that case, so Timer_Tick never runs with it unset.
        /// </summary>
        private readonly string _filePath;
        /// <summary>
        /// Starts at the construction time, so a control file last written before the form existed
        /// is not loaded again; only a later write triggers a refresh.
        /// </summary>
        private DateTime _prevLastFileWrite = DateTime.UtcNow;
        /// <summary>
        /// Last mute state pushed to the browser hosts. It starts false, so a muted playlist is
        /// applied on the first tick at which a host exists.
        /// </summary>
        private bool _wasMuted;
        /// <summary>
        /// Wanted mute state, taken from the newest playlist; Timer_Tick compares it with
        /// _wasMuted.
        /// </summary>
        private bool _isMuted;
        private LayoutSplitViewType _layoutSplitViewType;
        /// <summary>
        /// Set by the FrameLoadEnd handler when every browser of the newest grid has loaded;
        /// Timer_Tick then disposes the queued old panels and browsers.
        /// </summary>
        private bool _isToDisposeOldInstance = false;
        private BordersSettings _borders;
        /// <summary>
        /// Set when the grid holds at least one folder browser, so that Timer_Tick writes
        /// "FolderEnded" into the control file once they all finish.
        /// </summary>
        private bool _needToCloseHotFolders = false;
        private TableLayoutPanel _panel;
        /// <summary>
        /// Browsers of the grid on screen, in the order they were added to the panel, which is also
        /// the cell order used by ResizeBrowserSite.
        /// </summary>
        private List<ChromiumWebBrowser> _browsersList = new List<ChromiumWebBrowser>();
        /// <summary>
        /// Browsers of the replaced grid, kept until the new grid has loaded so the screen is not
        /// blank in between.
        /// </summary>
        private List<ChromiumWebBrowser> _browsersListToDispose = new List<ChromiumWebBrowser>();
        private List<TableLayoutPanel> _panelsToDispose = new List<TableLayoutPanel>();
        /// <summary>
        /// Counts the first FrameLoadEnd of each new browser against _browsersNeedToLoadCount,
        /// which holds the number of links in the newest playlist.
        /// </summary>
        private int _browsersLoadedCount;
        private int _browsersNeedToLoadCount;
        private System.Threading.Timer _monitoringTimer;
        private System.ComponentModel.IContainer components = null;

        public BrowserForm(MclPlaylistDTO playlist) : base(new MclFormBaseDTO
        {
            Data = playlist.Links,
            File = playlist.File,
            RssTickerSettings = playlist.RssConfigs,
            Borders = playlist.Borders
        })
        {
            try
            {
                // These three fields are set before the grid is built, because InitTableLayout and
                // GetBrowserSize read them.
                _isMuted = playlist.IsMuted;
                _layoutSplitViewType = playlist.LayoutSplitViewType;
                _borders = playlist.Borders;
                InitializeComponent();
                GenerateBrowserLayout(playlist);
                // With no control file the grid stays as built; no timer runs and the form never
                // refreshes.
                if (string.IsNullOrEmpty(playlist.File))
                    return;
                _filePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Constants.PublisherName,
                    Constants.ChromeLauncherFilesFolderName,
                    playlist.File);
                // The timer fires immediately and then every 800 ms on a thread-pool thread.
                // Timer_Tick skips ticks while the window has no handle, and otherwise marshals
                // itself onto the UI thread before it touches any control.
                _monitoringTimer = new System.Threading.Timer(Timer_Tick, null, 0, 800);
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the form can still be shown with a partial grid or
                // without the polling timer.
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Recomputes the cell size from the screen bounds rather than the form size. Spanning
        /// cells are then corrected through ResizeBrowserSite, and the panel, the form and the
        /// ticker are refitted to the screen that now holds the form.
        /// </summary>
        private void Browser_OnSizeChanged(object sender, EventArgs e)
        {
            _currentScreen = Screen.FromControl(this);
            var browserSize = GetBrowserSize(_currentScreen.Bounds.Size);
            // The list index matches the panel insertion order, so the same positions that got
            // spans in SetWebSiteOnLayout are widened or heightened again here.
            for (var index = 0; index < _browsersList.Count; index++)
            {
                _browsersList[index].Size = browserSize;
                ResizeBrowserSite(_browsersList.Count, index, _browsersList[index], browserSize);
            }

            // The panel takes the full screen bounds, while the form itself takes the working area
            // set just below.
            _panel.Bounds = _currentScreen.Bounds;
            _panel.Location = new System.Drawing.Point(0, 0);

            this.Size = _currentScreen.WorkingArea.Size;
            this.Location = _currentScreen.WorkingArea.Location;
            _rssTicker?.ResizeElement(_currentScreen);
        }

        private void Timer_Tick(object state)
        {
            try
            {
                // Without a handle InvokeRequired is false, so a tick before the window exists
                // would run here on the timer thread.
                if (!IsHandleCreated)
                    return;
                if (InvokeRequired)
                {
                    Invoke(new Action(() => Timer_Tick(state)));
                    return;
                }
                try
                {
                    // SetSoundSettings updates _wasMuted only when a host exists, so this check
                    // retries on later ticks until the mute state reaches a live browser.
                    if (_wasMuted != _isMuted)
                        SetSoundSettings();

                    // Old pages go only after the new grid has fully loaded, which is signalled by
                    // the FrameLoadEnd handler in ReloadWithoutCache.
                    if (_panelsToDispose != null && _panelsToDispose.Any() && _isToDisposeOldInstance)
                    {
                        DisposeOldPages();
                        _isToDisposeOldInstance = false;
                    }

                    // All() is true when the list holds no directory browsers, but the flag is
                    // only set while building a directory browser and cleared with each new grid.
                    // "FolderEnded" is written once, after every folder browser reports IsFinalized.
                    if (_needToCloseHotFolders &&
                        _browsersList.OfType<ChromiumBrowserDirectory>().All(c => c.IsFinalized))
                    {
                        _needToCloseHotFolders = false;
                        File.WriteAllText(_filePath, "FolderEnded");
                    }

                    // For a missing file the .NET call returns a very early fixed timestamp, which
                    // is never newer than _prevLastFileWrite, so nothing is loaded.
                    var lastFileWrite = File.GetLastWriteTimeUtc(_filePath);
                    // Equal timestamps are skipped too, so each write is processed once, even
                    // though the timer fires every 800 ms.
                    if (_prevLastFileWrite >= lastFileWrite)
                        return;
                    _prevLastFileWrite = lastFileWrite;

                    string content = File.ReadAllText(_filePath);

                    // The whole file content must equal the stop key exactly; any other content is
                    // parsed as a playlist.
                    if (content == Constants.MclStopPlaylistKey)
                    {
                        CloseBrowser();
                        return;
                    }
                    var playlist = JsonConvert.DeserializeObject<MclPlaylistDTO>(content);
                    _isMuted = playlist.IsMuted;
                    _layoutSplitViewType = playlist.LayoutSplitViewType;
                    _borders = playlist.Borders;
                    // Overrides whatever file name the JSON holds with the polled file's name
                    // without its extension; for example, "screen1.json" becomes "screen1".
                    playlist.File = Path.GetFileNameWithoutExtension(_filePath);
                    // The new panel is added before ProcessRss runs, so the ticker's BringToFront
                    // keeps it above the new grid.
                    RefreshBrowser(playlist);
                    ProcessRss(playlist.RssConfigs);
                }
                catch (Exception timerEx)
                {
                    logger.Error($@"Error in timer method in Control. Exception: {timerEx}");
                }
            }
            catch (Exception timerThreadEx)
            {
                logger.Error($@"Error in Timer_Tick Thread method in Control. Exception: {timerThreadEx}");
            }
        }

        /// <summary>
        /// The flag is set before the hosts close so the base form can tell this shutdown apart
        /// from a user closing the window. A browser whose host is not yet created is skipped, and
        /// errors are swallowed so the ticker is still disposed.
        /// </summary>
        private void CloseBrowser()
        {
            _isClosingBrowserProgrammatically = true;
            try
            {
                if (_browsersList != null)
                {
                    foreach (var browser in _browsersList)
                    {
                        browser.GetBrowserHost()?.CloseBrowser(true);
                    }
                }
            }
            catch
            {
                // ignored
            }
            _rssTicker?.Dispose();
        }

        /// <summary>
        /// A ticker is wanted when the settings carry a URL or a file name. An existing ticker is
        /// reused, a disposed one is recreated and added back to the form, and without usable
        /// settings the ticker is disposed.
        /// </summary>
        private void ProcessRss(RssTickerSettings rssTickerSettings)
        {
            if (rssTickerSettings != null && ((!string.IsNullOrEmpty(rssTickerSettings.Url) || !string.IsNullOrEmpty(rssTickerSettings.File?.FileName))))
            {
                if (_rssTicker == null)
                {
                    var rssItem = new RssItem(rssTickerSettings);
                    // Setting Parent adds the new ticker to the form's controls, so it is not
                    // added again here.
                    _rssTicker = new RssTicker(rssItem, _currentScreen) { Parent = this };
                }

                if (_rssTicker.IsDisposed)
                {
                    // Recreate returns a new instance, which has to be added to Controls because
                    // the disposed one has already left the form.
                    _rssTicker = _rssTicker.Recreate(rssTickerSettings);
                    this.Controls.Add(_rssTicker);
                }
                else
                {
                    _rssTicker.LoadNewUrl(rssTickerSettings);
                }
                _rssTicker.BringToFront();
            }
            else
            {
                _rssTicker?.Dispose();
            }
        }
        /// <summary>
        /// Returns one cell's size by dividing the screen by the layout's columns and rows. For
        /// example, TwoXTwo on a 1920x1080 screen gives 960x540, and ThreeXTwo gives 640x540.
        /// Border space is then subtracted unless includeBorders is false. It reads _panel, so it
        /// must run after InitTableLayout has assigned the current panel.
        /// </summary>
        private Size GetBrowserSize(Size screenBounds, bool includeBorders = true)
        {
            Size size;
            switch (_layoutSplitViewType)
            {
                case LayoutSplitViewType.OneXOne:
                    size = new System.Drawing.Size(screenBounds.Width, screenBounds.Height);
                    break;
                case LayoutSplitViewType.TwoXOne:
                    size = new System.Drawing.Size(screenBounds.Width / 2, screenBounds.Height);
                    break;
                case LayoutSplitViewType.ThreeXOne:
                case LayoutSplitViewType.ThreeXOne1_2W2:
                case LayoutSplitViewType.ThreeXOne1W2_2:
                    size = new System.Drawing.Size(screenBounds.Width / 3, screenBounds.Height);
                    break;
                case LayoutSplitViewType.TwoXTwo:
                    size = new System.Drawing.Size(screenBounds.Width / 2, screenBounds.Height / 2);
                    break;
                case LayoutSplitViewType.ThreeXTwo1L2_2_3_4_5:
                case LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5:
                case LayoutSplitViewType.ThreeXTwo:
                case LayoutSplitViewType.ThreeXTwo1L2W2_2_3:
                case LayoutSplitViewType.ThreeXTwo1_2L2W2_3:
                case LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5:
                    size = new System.Drawing.Size(screenBounds.Width / 3, screenBounds.Height / 2);
                    break;
                case LayoutSplitViewType.OneXTwo:
                    size = new System.Drawing.Size(screenBounds.Width, screenBounds.Height / 2);
                    break;
                case LayoutSplitViewType.OneXThree:
                    size = new System.Drawing.Size(screenBounds.Width, screenBounds.Height / 3);
                    break;
                case LayoutSplitViewType.ThreeXThree:
                    size = new System.Drawing.Size(screenBounds.Width / 3, screenBounds.Height / 3);
                    break;
                default:
                    // A layout type not listed here yields an empty size, so its browsers get no
                    // area before borders are applied.
                    size = new Size();
                    break;
            }

            if (_borders != null & includeBorders)
            {
                // The border thickness is scaled for screens larger than 1920x1080 only; the
                // clamps below keep it at full size on smaller screens.
                var widthProportion = screenBounds.Width / 1920f;
                var heightProportion = screenBounds.Height / 1080f;

                if (widthProportion < 1)
                    widthProportion = 1;
                if (heightProportion < 1)
                    heightProportion = 1;

                // By default, each cell loses its share of the gaps between columns and rows. For
                // example, with a border size of 4 on a 3840x2160 three-column grid, the width
                // shrinks by 4*2*2 = 16.
                var horizontalBorderSize = (int)(_borders.Size * (_panel.ColumnCount - 1) * widthProportion);
                var verticalBorderSize = (int)(_borders.Size * (_panel.RowCount - 1) * heightProportion);

                // The 3x2 variants use other width formulas. With a border size of 4 at scale 1,
                // the first group gives (4*3)/2 = 6 and the second gives (4*2)/3, truncated to 2.
                switch (_layoutSplitViewType)
                {
                    case LayoutSplitViewType.ThreeXTwo1L2_2_3_4_5:
                    case LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5:
                    case LayoutSplitViewType.ThreeXTwo:
                    case LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5:
                        horizontalBorderSize = (int)((_borders.Size * widthProportion * _panel.ColumnCount) / _panel.RowCount);
                        verticalBorderSize = (int)(_borders.Size * (_panel.RowCount - 1) * heightProportion);
                        break;
                    case LayoutSplitViewType.ThreeXTwo1L2W2_2_3:
                    case LayoutSplitViewType.ThreeXTwo1_2L2W2_3:
                        horizontalBorderSize = (int)((_borders.Size * widthProportion * _panel.RowCount) / _panel.ColumnCount);
                        verticalBorderSize = (int)(_borders.Size * (_panel.RowCount - 1) * heightProportion);
                        break;

                }

                // At least one pixel is removed in each direction whenever borders are set. A
                // one-row layout whose vertical term is 0 still loses one pixel of height; for
                // example, 1080 becomes 1079.
                if (horizontalBorderSize < 1)
                    horizontalBorderSize = 1;

                if (verticalBorderSize < 1)
                    verticalBorderSize = 1;

                size = new Size(size.Width - horizontalBorderSize, size.Height - verticalBorderSize);
            }
            return size;
        }
        /// <summary>
        /// Creates a panel that covers the current screen. Browsers keep zero margins and are sized
        /// below their cells, so the panel's back color shows between them as the border.
        /// </summary>
        private TableLayoutPanel InitTableLayout(LayoutSplitViewType layoutSplitViewType)
        {
            var panel = new TableLayoutPanel
            {
                CellBorderStyle = TableLayoutPanelCellBorderStyle.None,
                Bounds = _currentScreen.Bounds,
                Location = new System.Drawing.Point(0, 0)
            };

            if (_borders != null)
            {
                // ColorTranslator.FromHtml reads HTML-style colors such as "#RRGGBB" or color
                // names.
                panel.BackColor = System.Drawing.ColorTranslator.FromHtml(_borders.Color);
            }

            // A layout type not listed keeps the panel's default column and row counts, which
            // GetBrowserSize then reads for its border terms.
            switch (layoutSplitViewType)
            {
                case LayoutSplitViewType.OneXOne:
                    panel.ColumnCount = 1;
                    panel.RowCount = 1;
                    break;
                case LayoutSplitViewType.TwoXOne:
                    panel.ColumnCount = 2;
                    panel.RowCount = 1;
                    break;
                case LayoutSplitViewType.ThreeXOne:
                case LayoutSplitViewType.ThreeXOne1_2W2:
                case LayoutSplitViewType.ThreeXOne1W2_2:
                    panel.ColumnCount = 3;
                    panel.RowCount = 1;
                    break;
                case LayoutSplitViewType.TwoXTwo:
                    panel.ColumnCount = 2;
                    panel.RowCount = 2;
                    break;
                case LayoutSplitViewType.ThreeXTwo1L2_2_3_4_5:
                case LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5:
                case LayoutSplitViewType.ThreeXTwo:
                case LayoutSplitViewType.ThreeXTwo1L2W2_2_3:
                case LayoutSplitViewType.ThreeXTwo1_2L2W2_3:
                case LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5:
                    panel.ColumnCount = 3;
                    panel.RowCount = 2;
                    break;
                case LayoutSplitViewType.OneXTwo:
                    panel.ColumnCount = 1;
                    panel.RowCount = 2;
                    break;
                case LayoutSplitViewType.OneXThree:
                    panel.ColumnCount = 1;
                    panel.RowCount = 3;
                    break;
                case LayoutSplitViewType.ThreeXThree:
                    panel.ColumnCount = 3;
                    panel.RowCount = 3;
                    break;
            }

            // The general case adds one fewer percent style than there are rows or columns; for
            // example, a 3x2 grid gets one row style and two column styles. The spanning variants
            // add a single style of each kind they set.
            switch (layoutSplitViewType)
            {
                case LayoutSplitViewType.ThreeXOne1_2W2:
                case LayoutSplitViewType.ThreeXOne1W2_2:
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                    break;

                case LayoutSplitViewType.ThreeXTwo1L2W2_2_3:
                case LayoutSplitViewType.ThreeXTwo1_2L2W2_3:
                    panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                    panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                    break;

                default:
                    for (int i = 1; i < panel.RowCount; i++)
                    {
                        panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                    }

                    for (int i = 1; i < panel.ColumnCount; i++)
                    {
                        panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                    }
                    break;
            }

            return panel;
        }
        /// <summary>
        /// Reorders the links in place, so the item meant for the spanning cell reaches the index
        /// that SetWebSiteOnLayout checks. For example, for ThreeXTwo1_2_3L2_4_5, [A,B,C,D,E]
        /// becomes [A,B,E,D,C] and then [A,B,E,C,D]. For ThreeXTwo1_2L2_3_4_5, [A,B,C,D,E] becomes
        /// [A,D,C,B,E] and then [A,C,D,B,E]. For ThreeXTwo1_2L2W2_3, [A,B,C] becomes [A,C,B].
        /// </summary>
        private void SwapLayoutItems(List<ItemLink> data)
        {
            if (data.Count == 5 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5)
            {
                Swap(data, 2, 4);
                Swap(data, 3, 4);
            }
            else if (data.Count == 5 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5)
            {
                Swap(data, 1, 3);
                Swap(data, 2, 1);
            }
            else if (data.Count == 3 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2L2W2_3)
            {
                Swap(data, 1, 2);
            }
        }
        /// <summary>
        /// Builds a new panel with one browser per link, while the previous panel and browsers are
        /// queued for disposal. It resets the load counters that ReloadWithoutCache uses to decide
        /// when the old grid can go.
        /// </summary>
        private void GenerateBrowserLayout(MclPlaylistDTO playlist)
        {
            _browsersNeedToLoadCount = playlist.Links.Count;
            _browsersLoadedCount = 0;
            _needToCloseHotFolders = false;

            // The old browsers stay on screen inside their old panel until DisposeOldPages runs.
            _browsersListToDispose = _browsersList;
            _browsersList = new List<ChromiumWebBrowser>();

            _currentScreen = Screen.FromControl(this);

            // On the first call _panel is still null, so a null entry is queued; DisposeOldPages
            // checks for null before disposing.
            _panelsToDispose.Add(_panel);
            _panel = InitTableLayout(_layoutSplitViewType);

            // This call must follow InitTableLayout, because GetBrowserSize reads the new panel's
            // column and row counts.
            var size = GetBrowserSize(_currentScreen.Bounds.Size);
            SwapLayoutItems(playlist.Links);
            foreach (var link in playlist.Links)
            {
                string linkText = string.Empty;
                if (!string.IsNullOrEmpty(link.Link))
                {
                    // Quotes are stripped from the link itself, so the Directory.Exists and
                    // File.Exists checks later see the same unquoted path.
                    link.Link = link.Link.Replace("\"", "");
                    linkText = Helper.FixUrl(link.Link, _isMuted, playlist.IsContentStretched, link.ZoomLevel);
                }

                ChromiumWebBrowser webBrowser = null;

                // Directory.Exists returns false for null or empty text, so links without a path
                // fall through to the other browser kinds.
                if (Directory.Exists(link.Link))
                {
                    // Takes the first image or video in the folder, in the playlist's order; an
                    // empty folder gives null.
                    var filePath = Helper.GetImagesAndVideos(link.Link, playlist.Order).FirstOrDefault();
                    webBrowser = new ChromiumBrowserDirectory(filePath, link, playlist)
                    {
                        Dock = DockStyle.None,
                        Size = size,
                        Margin = new System.Windows.Forms.Padding(0)
                    };
                    _needToCloseHotFolders = true;
                }
                else if (link.InnerItemLinks?.Any() == true)
                {
                    webBrowser = new ChromiumBrowserInnerLayer(link, playlist.IsContentStretched)
                    {
                        Dock = DockStyle.None,
                        Size = size,
                        Margin = new System.Windows.Forms.Padding(0)
                    };
                }
                else
                {
                    webBrowser = new ChromiumBrowserBase(linkText, link, playlist.IsContentStretched)
                    {
                        Dock = DockStyle.None,
                        Size = size,
                        Margin = new System.Windows.Forms.Padding(0)
                    };
                }
                if (playlist.IsIncognitoMode)
                {
                    // Each incognito browser gets its own request context, built with no cache
                    // path.
                    var requestContextSettings = new RequestContextSettings
                    {
                        CachePath = null
                    };
                    webBrowser.RequestContext = new RequestContext(requestContextSettings);
                }

                // Only browsers whose link mentions a YouTube host get the request handler that
                // sets a referrer on each resource load.
                if (link.Link != null && (link.Link.Contains("youtube.com") || link.Link.Contains("youtu.be")))
                    webBrowser.RequestHandler = new CustomRequestHandler();

                // Runs before the browser is added to _browsersList; SetWebSiteOnLayout uses the
                // panel's control count as this item's position.
                SetWebSiteOnLayout(playlist.Links.Count, webBrowser);

                _browsersList.Add(webBrowser);
                // Only attaches one-shot load handlers; the browser itself was already given its
                // address at construction.
                ReloadWithoutCache(webBrowser, link, playlist.IsContentStretched);
            }

            this.Controls.Add(_panel);
        }
        /// <summary>
        /// The panel's control count before the add is this browser's position, so span rules apply
        /// by position. For example, with five links in ThreeXTwo1_2L2_3_4_5, the second browser
        /// added spans both rows.
        /// </summary>
        private void SetWebSiteOnLayout(int count, ChromiumWebBrowser webBrowser)
        {
            try
            {
                if (count == 2 && ((_panel.Controls.Count == 0 && _layoutSplitViewType == LayoutSplitViewType.ThreeXOne1W2_2)
                    || (_panel.Controls.Count == 1 && _layoutSplitViewType == LayoutSplitViewType.ThreeXOne1_2W2)))
                {
                    // The layout has one row, so the browser takes two cells' width and the full
                    // screen height.
                    webBrowser.Size = new System.Drawing.Size(webBrowser.Size.Width * 2, _currentScreen.Bounds.Size.Height);
                    _panel.Controls.Add(webBrowser);
                    _panel.SetColumnSpan(webBrowser, 2);
                    _panel.SetRowSpan(webBrowser, 1);
                }
                else if (count == 3 && ((_panel.Controls.Count == 0 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1L2W2_2_3)
                    || (_panel.Controls.Count == 1 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2L2W2_3)))
                {
                    // Takes two columns and both rows; its height is the full screen height, not
                    // two bordered cells.
                    webBrowser.Size = new System.Drawing.Size(webBrowser.Size.Width * 2, _currentScreen.Bounds.Size.Height);
                    _panel.Controls.Add(webBrowser);
                    _panel.SetColumnSpan(webBrowser, 2);
                    _panel.SetRowSpan(webBrowser, 2);
                }
                else if (count == 5 && ((_panel.Controls.Count == 0 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1L2_2_3_4_5)
                    || (_panel.Controls.Count == 1 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5)
                    || _panel.Controls.Count == 2 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5))
                {
                    // Keeps one cell's width but spans both rows, so it takes the full screen
                    // height.
                    webBrowser.Size = new System.Drawing.Size(webBrowser.Size.Width, _currentScreen.Bounds.Size.Height);
                    _panel.Controls.Add(webBrowser);
                    _panel.SetColumnSpan(webBrowser, 1);
                    _panel.SetRowSpan(webBrowser, 2);
                }
                else
                {
                    _panel.Controls.Add(webBrowser);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// Reapplies the same spans as SetWebSiteOnLayout after a resize, keyed by list index
        /// instead of control count. For example, ThreeXOne1W2_2 on 1920x1080 with a border size of
        /// 4 gives cells of 632x1079, so the first browser becomes 1264x1079.
        /// </summary>
        private void ResizeBrowserSite(int browserCount, int index, ChromiumWebBrowser webBrowser, Size size)
        {
            try
            {
                if (browserCount == 2 && ((index == 0 && _layoutSplitViewType == LayoutSplitViewType.ThreeXOne1W2_2)
                    || (index == 1 && _layoutSplitViewType == LayoutSplitViewType.ThreeXOne1_2W2)))
                {
                    webBrowser.Size = new System.Drawing.Size(size.Width * 2, size.Height);

                }
                else if (browserCount == 3 && ((index == 0 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1L2W2_2_3)
                    || (index == 1 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2L2W2_3)))
                {
                    // Width doubles the bordered cell, but height doubles the unbordered one. For
                    // example, on 1920x1080 with a border size of 4, 638x536 cells give 1276x1080.
                    var expectedSize = GetBrowserSize(_currentScreen.Bounds.Size, false);
                    webBrowser.Size = new System.Drawing.Size(size.Width * 2, expectedSize.Height * 2);
                }
                else if (browserCount == 5 && ((index == 0 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1L2_2_3_4_5)
                   || (index == 1 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2L2_3_4_5)
                   || index == 2 && _layoutSplitViewType == LayoutSplitViewType.ThreeXTwo1_2_3L2_4_5))
                {
                    var expectedSize = GetBrowserSize(_currentScreen.Bounds.Size, false);
                    webBrowser.Size = new System.Drawing.Size(size.Width, expectedSize.Height * 2);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private void RefreshBrowser(MclPlaylistDTO playlist)
        {
            try
            {
                GenerateBrowserLayout(playlist);
                // The ticker is added back after the new panel, so it remains a child of the form;
                // ProcessRss then brings it to the front.
                this.Controls.Add(_rssTicker);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private void SetSoundSettings()
        {
            try
            {
                foreach (var browser in _browsersList)
                {
                    var host = browser.GetBrowserHost();
                    if (host != null)
                    {
                        host.SetAudioMuted(_isMuted);
                        _wasMuted = _isMuted;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Attaches two handlers that each remove themselves after their first call. The start
        /// handler applies zoom, forces one reload that bypasses the cache, and hides video
        /// controls. The end handler counts loads, so the old grid is released only after every new
        /// browser has finished once.
        /// </summary>
        private void ReloadWithoutCache(ChromiumWebBrowser browser, ItemLink link, bool isContentStretched)
        {
            EventHandler<FrameLoadStartEventArgs> frameLoadStartHandler = null;
            frameLoadStartHandler = (s, args) =>
            {
                try
                {
                    // Subframe events are ignored, so the one-shot work runs for the main frame
                    // only.
                    if (!args.Frame.IsValid || !args.Frame.IsMain)
                        return;


                    // Converts a percentage into the Chromium zoom level, which is the log base
                    // 1.2 of the scale. For example, 100 gives 0 and 144 gives log(1.44)/log(1.2)
                    // = 2.
                    browser.SetZoomLevel(Math.Log(link.ZoomLevel / 100.0) / Math.Log(1.2));
                    // File.Exists is false for web addresses, so only non-file links are stopped
                    // and reloaded without the cache. Because the handler removes itself, this
                    // happens once.
                    if (!File.Exists(link.Link))
                    {
                        args.Browser.StopLoad();
                        args.Browser.Reload(true);
                    }

                    // The script waits for the first video element's metadata and then turns its
                    // controls off; its result is not awaited.
                    args.Frame.EvaluateScriptAsync(@"
                        document.querySelector('video').addEventListener('loadedmetadata', function() {
                            this.controls = false;
                        });
                    ");

                    logger.Info("browser reload triggered");
                    browser.FrameLoadStart -= frameLoadStartHandler;
                }
                catch (Exception ex)
                {
                    logger.Info("Error in frameLoadStartHandler:", ex);
                }
            };

            EventHandler<FrameLoadEndEventArgs> frameLoadEndHandler = null;
            frameLoadEndHandler = (s, args) =>
            {
                try
                {
                    // Each browser adds one, on its first frame load end only. For example, with
                    // four links the fourth completion sets the dispose flag and resets the
                    // counter.
                    _browsersLoadedCount = _browsersLoadedCount + 1;
                    if (_browsersLoadedCount == _browsersNeedToLoadCount)
                    {
                        _browsersLoadedCount = 0;
                        _isToDisposeOldInstance = true;
                    }
                    browser.FrameLoadEnd -= frameLoadEndHandler;
                }
                catch (Exception ex)
                {
                    logger.Info("Error in frameLoadEndHandler:", ex);
                }
            };

            browser.FrameLoadStart += frameLoadStartHandler;
            browser.FrameLoadEnd += frameLoadEndHandler;
        }

        /// <summary>
        /// Old panels are removed from Controls and disposed with the browsers they hold, which
        /// covers a grid replaced before it loaded. The queued browsers are then disposed too.
        /// </summary>
        private void DisposeOldPages()
        {
            // Clearing the flag here as well means that a direct call does not leave a pending
            // second disposal for the next tick.
            _isToDisposeOldInstance = false;
            foreach (var tablePanel in _panelsToDispose)
            {
                this.Controls.Remove(tablePanel);
                tablePanel?.Dispose();
            }

            _panelsToDispose.Clear();
            foreach (var browser in _browsersListToDispose)
            {
                browser.Dispose();
            }
        }

        private void Swap<T>(List<T> list, int index1, int index2)
        {
            var temp = list[index1];
            list[index1] = list[index2];
            list[index2] = temp;
        }

        /// <summary>
        /// The polling timer is disposed with the managed components, so no tick runs on a disposed
        /// form. After base disposal, the process check below may exit the application.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                _monitoringTimer?.Dispose();
            base.Dispose(disposing);
            CloseMclProcessWithNoMainWindow();
        }
        /// <summary>
        /// Loads the form icon from resources and subscribes Browser_OnSizeChanged, so the grid
        /// sizes follow each change of the form's size.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserForm));
            this.SuspendLayout();
            // 
            // BrowserForm
            // 
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrowserForm";
            this.SizeChanged += Browser_OnSizeChanged;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Lists processes by the name in Constants.ProcessName and calls Application.Exit when at
        /// least one of them has no main window handle. Any error during the lookup is ignored.
        /// </summary>
        private void CloseMclProcessWithNoMainWindow()
        {
            try
            {
                var processes = Process.GetProcessesByName(Constants.ProcessName);
                if (processes != null && processes.Any())
                {
                    var noMainWindows = processes.Where(p => p.MainWindowHandle == IntPtr.Zero);
                    if (noMainWindows != null && noMainWindows.Any())
                    {
                        var firstProcess = noMainWindows.FirstOrDefault();
                        if (firstProcess.MainWindowHandle == IntPtr.Zero)
                        {
                            Application.Exit();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Used for every resource request of browsers given CustomRequestHandler. It sets a fixed
        /// referrer with an origin-only policy on cross-origin transitions and lets the load
        /// continue unchanged.
        /// </summary>
        public class CustomResourceRequestHandler : ResourceRequestHandler
        {
            protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
            {
                request.SetReferrer("https://signage-portal.example/", ReferrerPolicy.OriginOnlyOnTransitionCrossOrigin);
                return CefReturnValue.Continue;
            }
        }

        public class CustomRequestHandler : RequestHandler
        {
            /// <summary>
            /// Returns a new CustomResourceRequestHandler for every request, whether it is a
            /// navigation or a download.
            /// </summary>
            protected override IResourceRequestHandler GetResourceRequestHandler(
            IWebBrowser chromiumWebBrowser,
            IBrowser browser,
            IFrame frame,
            IRequest request,
            bool isNavigation,
            bool isDownload,
            string requestInitiator,
            ref bool disableDefaultHandling)
            {
                return new CustomResourceRequestHandler();
            }
        }
    }
}
