/*
 * Side where a clock is placed: left or right.
 */
namespace SelraRen.Enums
{
    public enum ClockPosition
    {
        Left,
        Right
    }
}
