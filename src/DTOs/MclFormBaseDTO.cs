/*
 * Carries a form's item links and file name, plus optional RSS ticker and border settings that are
 * null by default.
 */
using SelraRen.Models;
using System.Collections.Generic;

namespace SelraRen.DTOs
{
    public class MclFormBaseDTO
    {
        public List<ItemLink> Data { get; set; }
        public string File { get; set; }
        public RssTickerSettings RssTickerSettings { get; set; } = null;
        public BordersSettings Borders { get; set; } = null;
    }
}
