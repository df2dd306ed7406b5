/*
 * Picks the smaller or larger of two TimeSpans; on a tie, both return the second argument.
 */
namespace Zalbelia.DataStructure;

public static class TimeSpanExt
{
    public static TimeSpan Min(this TimeSpan timeSpan1, TimeSpan timeSpan2)
    {
        return timeSpan1 < timeSpan2 ? timeSpan1 : timeSpan2;
    }

    public static TimeSpan Max(this TimeSpan timeSpan1, TimeSpan timeSpan2)
    {
        return timeSpan1 > timeSpan2 ? timeSpan1 : timeSpan2;
    }

    public static TimeSpan MaxHours(this TimeSpan timeSpan1, double hours)
    {
        // Sets a floor, not a cap: 30 minutes with hours 1 returns 1 hour.
        return timeSpan1.Max(TimeSpan.FromHours(hours));
    }
}
