namespace SelraRen.Models
{
    /// <summary>
    /// Gap between grid cells, in pixels at 1920x1080, and its colour ("#RRGGBB" or a name).
    /// </summary>
    public class BordersSettings
    {
        public int Size { get; set; }
        public string Color { get; set; }
    }
}
