/*
 * Extension helpers for DateTime: clamping into a fixed range, picking the later of two values,
 * truncating to midnight, formatting as yyyy-MM-dd, and relabeling Kind. Also holds a comparer
 * that treats values less than a second apart as equal.
 */
namespace Zalbelia.Utils;

public static class DateTimeExt
{
    public static readonly DateTime JetNullDate = new DateTime(1899, 12, 30);

    private static readonly DateTime minDate = new DateTime(1753, 1, 1);

    private static readonly DateTime maxDate = new DateTime(9999, 12, 31);

    /// <summary>
    /// Clamps to the range 1753-01-01 through 9999-12-31 at midnight; a value later on that final
    /// day is also pulled back to midnight.
    /// </summary>
    public static DateTime ToSafeDateTime(this DateTime date)
    {
        if (date < minDate)
        {
            return minDate;
        }

        if (date > maxDate)
        {
            return maxDate;
        }

        return date;
    }

    /// <summary>
    /// On a tie, date1 is returned.
    /// </summary>
    public static DateTime Max(this DateTime date1, DateTime date2)
    {
        if (date1 < date2)
        {
            return date2;
        }

        return date1;
    }

    public static DateTime? ToSafeDateTime(this DateTime? date)
    {
        if (date.HasValue)
        {
            return date.Value.ToSafeDateTime();
        }

        return null;
    }

    /// <summary>
    /// The result has Kind Unspecified whatever the input's Kind.
    /// </summary>
    public static DateTime ToMidnight(this DateTime date)
    {
        return new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
    }

    public static string ToIsoDate(this DateTime date)
    {
        return date.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Only the Kind changes: the clock values are not converted between zones, and ticks below a
    /// millisecond are dropped.
    /// </summary>
    public static DateTime SetUtc(this DateTime dateTime)
    {
        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond, DateTimeKind.Utc);
    }

    public static DateTime SetLocal(this DateTime dateTime)
    {
        return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond, DateTimeKind.Local);
    }

    public static readonly IComparer<DateTime> DateTimeSecond = new DateTimeSecondComparer();

    private class DateTimeSecondComparer : IComparer<DateTime>
    {
        private readonly long TicksASecond = new TimeSpan(0, 0, 1).Ticks;

        public int Compare(DateTime x, DateTime y)
        {
            // This is integer division: 10:00:00.2 against 10:00:01.1 differs by 0.9 s, gives 0,
            // and counts as equal. A gap of one full second or more falls back to a full-tick
            // comparison.
            if (Math.Abs(x.Ticks - y.Ticks) / TicksASecond >= 1)
                return x.CompareTo(y);
            return 0;
        }
    }
}
