/*
 * Turns a retry number into a delay that doubles with each retry and is capped at the configured
 * maximum.
 */
namespace Zalbelia.DataStructure;

public class ExponentialBackoffRetryStrategy : IRetryStrategy {
    private readonly TimeSpan max;

    public ExponentialBackoffRetryStrategy(TimeSpan max) {
        this.max = max;
    }

    public TimeSpan CalculateTimeout(int retryNumber) {
        var timeSpan = this.CalculateTimeSpan(retryNumber);

        if (timeSpan > this.max) {
            return this.max;
        }

        return timeSpan;
    }

    /// <summary>
    /// Retry n gives 2^n seconds for n below 15, so retry 3 is 8 s; from 15 on it returns max
    /// directly.
    /// </summary>
    private TimeSpan CalculateTimeSpan(int shiftAmount) {
        
        if (shiftAmount < 15) {
            // ReSharper disable once BadBracketSpaces
            var num = 1 <<  shiftAmount;
            return new(0, 0, num);
        }

        return this.max;
    }
}
