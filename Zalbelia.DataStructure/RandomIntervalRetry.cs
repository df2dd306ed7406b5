/*
 * Produces a random retry delay up to a fixed maximum, and the delay does not depend on the retry
 * number. The constructor requires the maximum to fit in an int of milliseconds, so
 * CalculateTimeout can cast it without overflow.
 */
using System;
using Zalbelia.DataStructure;

public class RandomIntervalRetry : IRetryStrategy
{
    private const long MAX_INTERVAL_LENGTH_MS = int.MaxValue;
    private TimeSpan max;

    public RandomIntervalRetry(TimeSpan max)
    {
        var maxTotalMilliSeconds = (long)max.TotalMilliseconds;
        if (maxTotalMilliSeconds > MAX_INTERVAL_LENGTH_MS)
        {
            throw new ArgumentException($"Total milliseconds must be less than {int.MaxValue}", nameof(max));
        }

        if (maxTotalMilliSeconds < 0)
        {
            throw new ArgumentException("Total milliseconds must be a positive number", nameof(max));
        }

        this.max = max;
    }

    public TimeSpan CalculateTimeout(int retryNumber)
    {
        // The cast drops fractional milliseconds, so a maximum of 1.9 ms gives intMax 1.
        var intMax = (int)max.TotalMilliseconds;
        return new TimeSpan(0, 0, 0, 0, RandomNumberHelper.Next(intMax));
    }
}
