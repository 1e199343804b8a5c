/*
 * Sort orders for folder listings: ascending (the zero default), descending or by date. The folder
 * pane passes one to Helper.GetImagesAndVideos.
 */
namespace SelraRen.Enums
{
    public enum SortOrder
    {
        Asc,
        Desc,
        Date
    }
}
