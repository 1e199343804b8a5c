// Stand-in for CefSharp, which the package registry does not serve and whose Chromium does not
// run under Mono: only the types and members that SelraRen calls. No page is rendered and no
// script is run; see ChromiumWebBrowser for what the stand-in does.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>
    /// RequestContext here only stores its settings, while CefSharp's creates a real context with
    /// its own cache and cookie store.
    /// </summary>
    public enum CefState { Default, Enabled, Disabled }

    public enum KeyType { RawKeyDown, KeyDown, KeyUp, Char }

    [Flags]
    public enum CefEventFlags
    {
        None = 0, ShiftDown = 1 << 1, ControlDown = 1 << 2, AltDown = 1 << 3, NumLockOn = 1 << 8, IsKeyPad = 1 << 9
    }

    public enum CefReturnValue { Cancel, Continue, ContinueAsync }

    public enum CefErrorCode { None = 0, Aborted = -3, FileNotFound = -6 }

    public enum ReferrerPolicy { Default, OriginOnlyOnTransitionCrossOrigin = 4 }

    public interface IWebBrowser
    {
        string Address { get; }
    }

    public interface IFrame
    {
        bool IsValid { get; }
        bool IsMain { get; }
        string Url { get; }
        /// <summary>
        /// CefSharp returns a JavascriptResponse here, not a plain object.
        /// </summary>
        Task<object> EvaluateScriptAsync(string script);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        void StopLoad();
        void Reload(bool ignoreCache);
        void SetZoomLevel(double zoomLevel);
        Task<double> GetZoomLevelAsync();
        void ExecuteScriptAsync(string script);
    }

    public interface IBrowserHost
    {
        bool IsAudioMuted { get; }
        void SetAudioMuted(bool mute);
        void CloseBrowser(bool forceClose);
    }

    public interface IKeyboardHandler
    {
        bool OnKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey);
        bool OnPreKeyEvent(IWebBrowser chromiumWebBrowser, IBrowser browser, KeyType type, int windowsKeyCode,
            int nativeKeyCode, CefEventFlags modifiers, bool isSystemKey, ref bool isKeyboardShortcut);
    }

    public interface IRequest
    {
        void SetReferrer(string referrerUrl, ReferrerPolicy policy);
    }

    public interface IRequestCallback
    {
    }

    public interface IResourceRequestHandler
    {
        CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame,
            IRequest request, IRequestCallback callback);
    }

    public interface IRequestHandler
    {
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser,
            IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator,
            ref bool disableDefaultHandling);
    }

    public class BrowserSettings
    {
        public CefState Javascript { get; set; }
    }

    public class RequestContextSettings
    {
        /// <summary>Null or empty keeps the context's cache and cookies in memory.</summary>
        public string CachePath { get; set; }
    }

    public class RequestContext
    {
        public RequestContext(RequestContextSettings settings)
        {
            Settings = settings;
        }

        public RequestContextSettings Settings { get; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IBrowser browser, IFrame frame)
        {
            Browser = browser;
            Frame = frame;
        }

        public IBrowser Browser { get; }
        public IFrame Frame { get; }
    }

    public class FrameLoadEndEventArgs : FrameLoadStartEventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame) : base(browser, frame)
        {
        }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode, string failedUrl)
        {
            ErrorCode = errorCode;
            FailedUrl = failedUrl;
        }

        public CefErrorCode ErrorCode { get; }
        public string FailedUrl { get; }
    }
}
