/*
 * Counts errors since the last Reset and turns each one into a wait before the next attempt. Once
 * a threshold is reached, a retry strategy computes that wait, and an exponential interval
 * calculator is provided alongside.
 */
namespace Zalbelia.DataStructure;

public class RetryHelper
{
    private int errorCount = 0;
    private readonly int throttleAfter;
    private readonly IRetryStrategy retryStrategy;
    private readonly int maximumRetries;

    public RetryHelper(int throttleAfter, TimeSpan maxThrottle, int maximumRetries = int.MaxValue)
    {
        this.throttleAfter = throttleAfter;
        retryStrategy = new ExponentialBackoffRetryStrategy(maxThrottle);
        this.maximumRetries = maximumRetries;
    }

    public RetryHelper(
        int throttleAfter,
        IRetryStrategy retryStrategy,
        int maximumRetries = int.MaxValue)
    {
        this.throttleAfter = throttleAfter;
        this.retryStrategy = retryStrategy;
        this.maximumRetries = maximumRetries;
    }

    public void Reset()
    {
        errorCount = 0;
    }

    public bool ReachedMax() => errorCount >= maximumRetries;

    public TimeSpan Error()
    {
        errorCount++;
        if (errorCount >= throttleAfter)
        {
            // The strategy sees 0 on the first throttled error. With throttleAfter 3, errors 1 and
            // 2 wait 1 ms, error 3 passes 0 and error 4 passes 1.
            return retryStrategy.CalculateTimeout(errorCount - throttleAfter);
        }
        return TimeSpan.FromMilliseconds(1);
    }
}

public interface IRetryIntervalCalculate
{
    TimeSpan Next(int number);
}

public class RetryIntervalExponentialBackoff(TimeSpan maxTime) : IRetryIntervalCalculate
{
    private readonly TimeSpan maxTime = maxTime;

    public TimeSpan Next(int number)
    {
        if (number < 31)
        {
            // The wait doubles per step in whole seconds, so number 3 gives 8 s. Any result above
            // maxTime, and any number of 31 or more, gives maxTime.
            var time = 1 << number;
            var ts = new TimeSpan(0, 0, time);
            if (ts > maxTime)
            {
                return maxTime;
            }
            return ts;
        }
        return maxTime;
    }
}
