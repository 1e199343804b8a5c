namespace SelraRen.Models
{
    /// <summary>
    /// A link shown in turn with its parent link's address in the same pane.
    /// </summary>
    public class InnerItemLink
    {
        public string Link { get; set; }
        public int ZoomLevel { get; set; } = 100;
    }
}
