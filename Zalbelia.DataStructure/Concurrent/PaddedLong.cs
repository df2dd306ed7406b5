/*
 * A long counter like PaddedInt: its one value is read, written and changed atomically through
 * Volatile and Interlocked calls.
 */
namespace Zalbelia.DataStructure.Concurrent;

public class PaddedLong
{
    private long _value;
    /// <summary>
    /// Nothing reads these seven longs. With _value they give each instance 64 bytes of fields.
    /// </summary>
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

    public bool CompareExchange(long newValue, long compareValue)
    {
        return InterlockedNew.CompareExchange(ref _value, newValue, compareValue);
    }

    public void VolatileWrite(long value)
    {
        Volatile.Write(ref _value, value);
    }

    public long Add(long amount)
    {
        return Interlocked.Add(ref _value, amount);
    }
}
