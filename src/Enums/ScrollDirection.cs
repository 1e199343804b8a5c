/*
 * Scroll direction choices: right to left, which is the zero default, or left to right.
 */
namespace SelraRen.Enums
{
    public enum ScrollDirection
    {
        RightToLeft,
        LeftToRight
    }
}
