/*
 * Carries a playlist's links and display options. The folder pane reads Order,
 * UseExactFolderDuration, IsContentStretched and File; layout, borders and RSS settings are
 * carried for other consumers.
 */
using SelraRen.Enums;
using SelraRen.Models;
using System.Collections.Generic;

namespace SelraRen.DTOs
{
    public class MclPlaylistDTO
    {
        public List<ItemLink> Links { get; set; }
        public string File { get; set; }
        public bool IsIncognitoMode { get; set; }
        public bool IsMuted { get; set; }
        public bool IsContentStretched { get; set; }
        public bool UseExactFolderDuration { get; set; }
        public LayoutSplitViewType LayoutSplitViewType { get; set; }
        public SortOrder Order { get; set; }
        public BordersSettings Borders { get; set; }
        public RssTickerSettings RssConfigs { get; set; }
    }
}
