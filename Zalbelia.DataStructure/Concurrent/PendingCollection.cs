/*
 * Holds keyed values that must be claimed before their own deadline. Each entry starts a stopwatch
 * when it is added, and a timer sweeps the dictionary every cleanupInterval. The sweep drops
 * entries older than their expiration and reports them through the value's Expired method. Callers
 * claim an entry with TryRemove. Because the sweep is periodic, an entry can outlive its
 * expiration by up to one interval.
 */
using System.Collections.Concurrent;

namespace Zalbelia.DataStructure.Concurrent;

public interface IPendingValue
{
    void Expired();
}

public class PendingCollection<TKey, TValue> : IDisposable, IAsyncDisposable where TValue : IPendingValue
{
    private readonly ConcurrentDictionary<TKey, PendingNode> pendingCollection;
    private readonly Timer timer;

    public PendingCollection(int concurrencyLevel, int capacity, TimeSpan cleanupInterval)
    {
        pendingCollection = new ConcurrentDictionary<TKey, PendingNode>(concurrencyLevel, capacity);
        // The first sweep runs one interval after construction and then repeats at that interval,
        // on thread-pool threads.
        timer = new Timer(Cleanup, null, cleanupInterval, cleanupInterval);
    }

    public bool TryAdd(TKey key, TValue value, TimeSpan expiration)
    {
        // A duplicate key returns false and keeps the existing entry and its start time.
        return pendingCollection.TryAdd(key, new PendingNode(key, value, expiration));
    }

    public bool TryRemove(TKey key, out TValue value)
    {
        if (pendingCollection.TryRemove(key, out var v))
        {
            value = v.Value;
            // value is set from the removed node even when Take returns false.
            return v.Take();
        }

        value = default!;
        return false;
    }

    private void Cleanup(object? state)
    {
        var removes = new List<PendingNode>(2);
        foreach (var pendingNode in pendingCollection.Values)
        {
            if (pendingNode.Expired)
            {
                pendingNode.Dispose();
                removes.Add(pendingNode);
            }
        }

        foreach (var remove in removes)
        {
            // Only this node is removed: an entry claimed and added again under the key stays.
            pendingCollection.TryRemove(new KeyValuePair<TKey, PendingNode>(remove.Key, remove));
        }
    }

    public void Dispose()
    {
        // Stops only the sweeps. Entries still held are neither removed nor reported as expired.
        timer.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        await timer.DisposeAsync();
    }

    private class PendingNode : IDisposable
    {
        public TKey Key { get; }
        public TValue Value { get; }
        private readonly ThreadSafeStopWatch stopWatch;
        private readonly TimeSpan timeout;
        private int cleaned = 0;

        public PendingNode(TKey key, TValue value, TimeSpan timeout)
        {
            Key = key;
            Value = value;
            this.timeout = timeout;
            stopWatch = new ThreadSafeStopWatch();
        }

        /// <summary>
        /// The comparison is strict: with a timeout of 0, an entry counts as expired once at least
        /// 1 ms has passed.
        /// </summary>
        public bool Expired => stopWatch.ElapsedMilliseconds() > timeout.TotalMilliseconds;

        public bool Take()
        {
            return InterlockedNew.CompareExchange(ref cleaned, 1, 0);
        }

        public void Dispose()
        {
            if (Take())
            {
                Value.Expired();
            }
        }
    }
}
