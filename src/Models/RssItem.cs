using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;

namespace SelraRen.Models
{
    /// <summary>
    /// The item titles of an RSS feed, read from the settings' URL or else from its file. A feed
    /// that cannot be read is logged and gives no titles.
    /// </summary>
    public class RssItem
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public RssItem(RssTickerSettings settings)
        {
            Settings = settings;
            var source = string.IsNullOrEmpty(settings.Url) ? settings.File?.FileName : settings.Url;
            try
            {
                Titles = XDocument.Load(source).Descendants("item")
                    .Select(item => item.Element("title")?.Value?.Trim())
                    .Where(title => !string.IsNullOrEmpty(title))
                    .ToList();
            }
            catch (Exception ex)
            {
                _log.Error($"RSS feed {source} could not be read", ex);
                Titles = new List<string>();
            }
        }

        public RssTickerSettings Settings { get; }
        public List<string> Titles { get; }
    }
}
