/*
 * Named split-view layout choices; the playlist DTO carries one as LayoutSplitViewType.
 */
namespace SelraRen.Enums
{
    public enum LayoutSplitViewType
    {
        OneXOne,
        TwoXOne,
        ThreeXOne,
        TwoXTwo,
        ThreeXTwo1L2_2_3_4_5,
        ThreeXTwo1_2_3L2_4_5,
        ThreeXTwo,
        OneXTwo,
        OneXThree,
        ThreeXOne1_2W2,
        ThreeXOne1W2_2,
        ThreeXTwo1L2W2_2_3,
        ThreeXTwo1_2L2W2_3,
        ThreeXThree,
        ThreeXTwo1_2L2_3_4_5
    }
}
