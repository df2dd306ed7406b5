/*
 * Wraps Interlocked.CompareExchange so that it returns whether the swap happened, rather than the
 * value that was there before.
 */
namespace Zalbelia.DataStructure.Concurrent;

public static class InterlockedNew
{
    public static bool CompareExchange<T>(ref T value, T newValue, T expectedValue)
        where T : class
    {
        // This compares by identity. It returns true only when the stored reference was
        // expectedValue itself, not just an equal object.
        return ReferenceEquals(Interlocked.CompareExchange(ref value, newValue, expectedValue), expectedValue);
    }

    public static bool CompareExchange(ref int value, int newValue, int expectedValue)
    {
        return Interlocked.CompareExchange(ref value, newValue, expectedValue) == expectedValue;
    }

    public static bool CompareExchange(ref long value, long newValue, long expectedValue)
    {
        return Interlocked.CompareExchange(ref value, newValue, expectedValue) == expectedValue;
    }
}
