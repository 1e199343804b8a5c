using System.Reflection;
using System.Windows.Forms;
using log4net;
using SelraRen.DTOs;
using SelraRen.Helpers;
using SelraRen.Models;

namespace SelraRen
{
    /// <summary>
    /// Borderless window over the current screen, with the RSS ticker when the settings name a
    /// feed. It logs whether the window closes through the stop key or through the user.
    /// </summary>
    public class FormBase : Form
    {
        protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        protected Screen _currentScreen;
        protected RssTicker _rssTicker;
        protected bool _isClosingBrowserProgrammatically;

        public FormBase(MclFormBaseDTO dto)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            BackColor = System.Drawing.Color.Black;
            _currentScreen = Screen.FromControl(this);
            Bounds = _currentScreen.Bounds;

            var rss = dto.RssTickerSettings;
            if (rss != null && (!string.IsNullOrEmpty(rss.Url) || !string.IsNullOrEmpty(rss.File?.FileName)))
                _rssTicker = new RssTicker(new RssItem(rss), _currentScreen) { Parent = this };
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_isClosingBrowserProgrammatically)
                logger.Info("Playlist stopped by the stop key; closing.");
            else
                logger.Info($"Window closed by the user ({e.CloseReason}).");
            base.OnFormClosing(e);
        }
    }
}
