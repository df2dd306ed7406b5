/*
 * Measures milliseconds elapsed since construction or the last Reset, using
 * Environment.TickCount64 and a start value written and read with Volatile.
 */
namespace Zalbelia.DataStructure;

public class ThreadSafeStopWatch
{
    private long _start;

    public ThreadSafeStopWatch()
    {
        _start = GetTimestamp();
    }

    public void Reset()
    {
        Volatile.Write(ref _start, GetTimestamp());
    }

    public long ElapsedMilliseconds()
    {
        var currentTime = GetTimestamp();
        var startTime = Volatile.Read(ref _start);
        return currentTime - startTime;
    }

    public static long GetTimestamp()
    {
        return Environment.TickCount64;
    }
}
