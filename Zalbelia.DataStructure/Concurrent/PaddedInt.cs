/*
 * An int counter whose single value is read, written and changed only through Volatile and
 * Interlocked calls, with unused fields that make each instance larger.
 */
namespace Zalbelia.DataStructure.Concurrent;

public class PaddedInt
{
    private int _value;
    /// <summary>
    /// The shown code never reads or writes these fields. Together with _value they add up to 64
    /// bytes of fields per instance.
    /// </summary>
    private readonly int _vi1;
    private readonly long _v1;
    private readonly long _v2;
    private readonly long _v3;
    private readonly long _v4;
    private readonly long _v5;
    private readonly long _v6;
    private readonly long _v7;

    public long VolatileRead()
    {
        return Volatile.Read(ref _value);
    }

    public long Increment()
    {
        return Interlocked.Increment(ref _value);
    }

    public bool CompareExchange(int newValue, int compareValue)
    {
        return InterlockedNew.CompareExchange(ref _value, newValue, compareValue);
    }

    public void VolatileWrite(int value)
    {
        Volatile.Write(ref _value, value);
    }

    public long Add(int amount)
    {
        return Interlocked.Add(ref _value, amount);
    }
}
