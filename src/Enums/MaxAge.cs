/*
 * Age limit choices from ten minutes to ninety days, with Unlimited as the first, zero-valued
 * member.
 */
namespace SelraRen.Enums
{
    public enum MaxAge
    {
        Unlimited,

        TenMin,
        ThirtyMin,
        OneHour,
        EightHours,

        OneDay,
        TwoDays,
        ThreeDays,
        FiveDays,
        SevenDays,
        FourteenDays,

        ThirtyDays,
        SixtyDays,
        NinetyDays
    }
}
