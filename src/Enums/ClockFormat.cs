/*
 * Clock display choice: twelve-hour or twenty-four-hour.
 */
namespace SelraRen.Enums
{
    public enum ClockFormat
    {
        TwelveHour,
        TwentyFourHour
    }
}
