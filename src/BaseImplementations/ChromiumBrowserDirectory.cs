/*
 * Shows a folder's images and videos one at a time in a Chromium pane. On each tick, a UI timer
 * lists the folder again through Helper.GetImagesAndVideos in the playlist's order and loads the
 * file at the current index. It then sets the next interval from the link's duration or, for a
 * video, from its length read through ffmpeg. The timer is created stopped and is first started by
 * the first frame-load completion; after that, each tick restarts it. When UseExactFolderDuration
 * is set, running past the end of the list sets IsFinalized and stops the slideshow; otherwise the
 * index wraps to zero.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using SelraRen.Enums;
using SelraRen.Handlers;
using SelraRen.Models;
using SelraRen.DTOs;
using log4net;
using MediaToolkit;
using MediaToolkit.Model;

namespace SelraRen.BaseImplementations
{
    public class ChromiumBrowserDirectory : ChromiumWebBrowser
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly string _folderPath;
        /// <summary>
        /// Becomes true once the list is used up in exact-duration mode, and is public so the owner
        /// can read it.
        /// </summary>
        public bool IsFinalized = false;

        /// <summary>
        /// Comes from link.Duration; GetDuration treats null or zero as 10 s.
        /// </summary>
        private readonly TimeSpan? _duration = null;
        private readonly SelraRen.Enums.SortOrder _order;
        private readonly bool _useExactFolderDuration;
        private readonly string _filePath;
        private readonly bool _isContentStretched = true;
        /// <summary>
        /// A percentage where 100 means the default zoom.
        /// </summary>
        private int _zoomLevel = 100;
        private Timer _monitoringTimer;
        private IContainer components = null;

        /// <summary>
        /// Index into a list that is rebuilt on every tick, so files added or removed in the folder
        /// shift which file this index points to.
        /// </summary>
        private int _currentIndex = 0;

        public ChromiumBrowserDirectory() : base()
        {
            InitBrowser();
        }

        public ChromiumBrowserDirectory(string url, ItemLink link, MclPlaylistDTO playlist) : base(url)
        {
            _folderPath = link.Link;
            _zoomLevel = link.ZoomLevel;
            _duration = link.Duration;
            _order = playlist.Order;
            _useExactFolderDuration = playlist.UseExactFolderDuration;
            // Built from the common application data folder, the publisher and launcher folder
            // constants, and the playlist's file name.
            _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.PublisherName,
               Constants.ChromeLauncherFilesFolderName, playlist.File);
            _isContentStretched = playlist.IsContentStretched;

            InitBrowser();
        }

        private void ChromiumBrowserDirectory_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            try
            {
                // The first load completion starts the slideshow, and its interval is set later by
                // each tick. The event comes on a browser thread, so the timer is started on the UI
                // thread, whose message loop runs it.
                if(!_monitoringTimer.Enabled)
                {
                    BeginInvoke(new Action(_monitoringTimer.Start));
                }
                if(_isContentStretched)
                {
                    var script = Helper.GenerateJavaScript(e.Browser.MainFrame?.Url);
                    e.Browser.ExecuteScriptAsync(script);
                }                
                // CEF zoom is logarithmic with base 1.2: level = log(percent/100) / log(1.2). For
                // example, 100 gives 0, 120 gives 1 and 144 gives 2.
                e.Browser.SetZoomLevel(Math.Log((_zoomLevel / 100d)) / Math.Log(1.2));
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void ChromiumBrowserDirectory_LoadError(object sender, LoadErrorEventArgs e)
        {
            _log.Error($"Load error ex {e.ErrorCode}");
        }

        private void InitBrowser()
        {
            Location = new System.Drawing.Point(0, 0);
            Name = "chromiumWebBrowser";
            TabIndex = 0;
            KeyboardHandler = new KeyboardHandler();
            RequestHandler = new BrowserForm.CustomRequestHandler();
            FrameLoadEnd += ChromiumBrowserDirectory_FrameLoadEnd;
            LoadError += ChromiumBrowserDirectory_LoadError;

            _monitoringTimer = new Timer();
            _monitoringTimer.Tick += Timer_Tick;

            BrowserSettings.Javascript = CefState.Enabled;
        }

        private void Timer_Tick(object state, EventArgs e)
        {
            try
            {
                // Stopped while the tick runs; the finally block restarts it with whatever
                // interval this tick set.
                _monitoringTimer.Stop();                

                var paths = Helper.GetImagesAndVideos(_folderPath, _order);

                // An empty list also passes this test at index 0, so in exact-duration mode an
                // empty folder finalizes the pane at once. With 3 files, index 3 means the end has
                // been passed.
                if(_currentIndex >= paths.Count)
                {
                    if (_useExactFolderDuration)
                    {
                        // Marks the pane as done for its owner, and the finally block leaves the
                        // timer stopped.
                        IsFinalized = true;
                        _monitoringTimer.Stop();
                        return;
                    }
                    else
                    {
                        // Wraps to the first file, which is then shown in this same tick.
                        _currentIndex = 0;
                    }                    
                }

                // An empty folder is listed again after the link's duration, or 10 s.
                if (paths == null || paths.Count == 0)
                {
                    _log.Info("Data count is null");
                    _monitoringTimer.Interval = GetDuration(null);
                    return;
                }

                var file = paths[_currentIndex];

                // The interval is set for this file before it loads, so it decides how long the
                // file stays on screen.
                _monitoringTimer.Interval = GetDuration(file);

                // A file can vanish between listing and loading. The index still advances, so the
                // missing item is skipped.
                if (File.Exists(file))
                {
                    Load(file);
                }
                else
                {
                    _log.Info("Item was not loaded");
                }

                _currentIndex++;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                // Also restarts the timer after an exception, using the interval set most
                // recently.
                if (!IsFinalized)
                    _monitoringTimer.Start();
            }
        }

        /// <summary>
        /// Returns the link's duration in milliseconds, or 10000 when it is missing or zero. For a
        /// video whose ffmpeg metadata reports more than 1 s, the video's length is used instead.
        /// For example, with a 5 s duration, a 42.5 s clip gives 42500 while a 0.8 s clip keeps
        /// 5000. If reading the metadata fails, the error is logged and the base value is kept.
        /// </summary>
        private int GetDuration(string file)
        {
            var milliseconds = 0;

            if (_duration.HasValue)
            {
                milliseconds = (int)_duration.Value.TotalMilliseconds;
            }

            if (milliseconds == 0)
            {
                milliseconds = 10000;
            }
            try
            {
                if (Helper.IsVideo(file))
                {
                    var mediaFile = new MediaFile() { Filename = file };

                    // The engine is disposed as soon as the metadata has been read.
                    using (var engine = new Engine(Constants.FfmpegFilePath))
                    {
                        engine.GetMetadata(mediaFile);
                    }

                    if(mediaFile.Metadata != null)
                    {
                        var videoDuration = (int)mediaFile.Metadata.Duration.TotalMilliseconds;
                        if (videoDuration > 1000)
                            milliseconds = videoDuration;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return milliseconds;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The timer is disposed and set to null.
                if(_monitoringTimer != null)
                {
                    _monitoringTimer.Dispose();
                    _monitoringTimer = null;
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
