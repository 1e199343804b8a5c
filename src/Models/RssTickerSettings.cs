using SelraRen.Enums;

namespace SelraRen.Models
{
    /// <summary>
    /// Where the ticker's feed comes from, a URL or a local file, and the way its text moves.
    /// </summary>
    public class RssTickerSettings
    {
        public string Url { get; set; }
        public RssTickerFile File { get; set; }
        public ScrollDirection ScrollDirection { get; set; }
    }

    public class RssTickerFile
    {
        public string FileName { get; set; }
    }
}
