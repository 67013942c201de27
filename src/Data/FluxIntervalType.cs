/*
 * Interval codes numbered 1 to 21 in order of growing duration, from ten seconds to one year. The
 * code is an ordinal, not a length of time. For example, Minutes1 is 4 and Hours1 is 13.
 */
namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.Data
{
    public enum FluxIntervalType
    {
        Seconds10 = 1,
        Seconds20 = 2,
        Seconds30 = 3,
        Minutes1 = 4,
        Minutes2 = 5,
        Minutes3 = 6,
        Minutes5 = 7,
        Minutes6 = 8,
        Minutes10 = 9,
        Minutes15 = 10,
        Minutes20 = 11,
        Minutes30 = 12,
        Hours1 = 13,
        Hours2 = 14,
        Hours3 = 15,
        Hours4 = 16,
        Hours6 = 17,
        Hours12 = 18,
        Days1 = 19,
        Months1 = 20,
        Years1 = 21
    }
}
