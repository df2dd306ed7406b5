/*
 * Pairs a start and an end DateTime with no checks on their order.
 */
namespace Zalbelia.Utils.Global;

public class DateRangeValues
{
    public DateTime Start { get; set; }

    public DateTime End { get; set; }
}
