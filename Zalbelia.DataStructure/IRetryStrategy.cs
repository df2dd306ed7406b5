/*
 * Computes the wait before a retry. RetryHelper passes 0 for the first throttled error.
 */
namespace Zalbelia.DataStructure;

public interface IRetryStrategy
{
    TimeSpan CalculateTimeout(int retryNumber);
}
