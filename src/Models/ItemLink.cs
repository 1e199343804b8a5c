using System;
using System.Collections.Generic;

namespace SelraRen.Models
{
    /// <summary>
    /// One playlist entry: a web address, a local file or a local folder, shown in its own pane.
    /// </summary>
    public class ItemLink
    {
        public string Link { get; set; }
        /// <summary>
        /// Zoom as a percentage, where 100 means no zoom.
        /// </summary>
        public int ZoomLevel { get; set; } = 100;
        /// <summary>
        /// How long each file of a folder is shown.
        /// </summary>
        public TimeSpan? Duration { get; set; }
        public TimeSpan? RefreshInterval { get; set; }
        public TimeSpan? InnerItemDuration { get; set; }
        public List<InnerItemLink> InnerItemLinks { get; set; }
    }
}
