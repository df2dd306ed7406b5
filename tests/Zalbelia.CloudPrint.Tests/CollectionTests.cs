/*
 * Checks PendingCollection, the multi-map, and the enumerable, dictionary and retry helpers by
 * their observable results. The PendingCollection tests add entries with zero lifetime and count
 * Expired calls on a Pending. A Pending may block inside its callback, which shows exactly when an
 * entry can still be claimed. The helper tests fix how null sources and keys and duplicate keys
 * are handled, and the exact waits each retry strategy produces.
 */
using Zalbelia.DataStructure;
using Zalbelia.DataStructure.Concurrent;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class CollectionTests
{
    private class Pending(Action? onExpired = null) : IPendingValue
    {
        /// <summary>
        /// Counts the collection's Expired calls; a test asserts the count stays at one.
        /// </summary>
        public int Expiries;

        public void Expired()
        {
            Interlocked.Increment(ref Expiries);
            onExpired?.Invoke();
        }
    }

    [Fact]
    public void PendingCollectionReportsUnclaimedEntriesOnceAndLetsEachBeClaimedOnce()
    {
        using var pending = new PendingCollection<string, Pending>(1, 4, TimeSpan.FromMilliseconds(50));
        var (late, kept) = (new Pending(), new Pending());
        // Zero lifetime makes the entry due at the first sweep.
        Assert.True(pending.TryAdd("late", late, TimeSpan.Zero));
        Assert.True(pending.TryAdd("kept", kept, TimeSpan.FromMinutes(1)));
        // A duplicate key is refused, even with a different value and lifetime.
        Assert.False(pending.TryAdd("kept", new Pending(), TimeSpan.Zero));

        Eventually(() => late.Expiries == 1, "the sweep", 5);
        // An entry that the sweep has reported can no longer be claimed.
        Assert.False(pending.TryRemove("late", out _));
        Assert.True(pending.TryRemove("kept", out var claimed));
        Assert.Same(kept, claimed);
        Assert.False(pending.TryRemove("kept", out _));
        // The sweep reports late only once and never reports the claimed entry.
        Assert.Equal((1, 0), (late.Expiries, kept.Expiries));
    }

    [Fact]
    public void PendingCollectionRefusesAClaimOnceTheSweepHasReportedTheEntry()
    {
        using var pending = new PendingCollection<string, Pending>(1, 4, TimeSpan.FromMilliseconds(50));
        var (reporting, release) = (new ManualResetEventSlim(), new ManualResetEventSlim());
        // The callback blocks inside Expired, so the test can act while the sweep is in the middle
        // of reporting.
        pending.TryAdd("job", new Pending(() =>
        {
            reporting.Set();
            release.Wait();
        }), TimeSpan.Zero);

        Assert.True(reporting.Wait(TimeSpan.FromSeconds(5)));
        // The claim is refused as soon as reporting has begun, before Expired returns.
        Assert.False(pending.TryRemove("job", out _));
        // Releases the blocked sweep before the collection is disposed.
        release.Set();
    }

    [Fact]
    public void MultiMapKeepsValuesPerKeyInOrderAndMergesOnlyNewKeys()
    {
        // Keys compare without regard to case, so Get("A") finds the values of a.
        var map = new[] { ("a", 1), ("b", 2), ("a", 3) }.ToMultiMap(pair => pair.Item1, pair => pair.Item2,
            StringComparer.OrdinalIgnoreCase);
        // Taken before the later changes, yet the final assert shows it includes the 4 added
        // afterwards, so Get hands back the stored list and not a copy.
        var live = map.Get("A");
        map.AddRange("a", [4]);
        var other = new DictionaryMultiMap<string, int>(2, 1);
        other.Add("a", 9);
        other.Add("c", 7);
        // a already exists, so its 9 is dropped; c is new and comes in with 7.
        map.MergeDictionaryIgnoreExisting(other);
        // Clear empties the values of b but keeps the key, so ContainsKey stays true while
        // enumeration yields no b pairs.
        map.Clear("b");

        Assert.Equal([1, 3, 4], live);
        Assert.Empty(map.Get("missing"));
        Assert.True(map.ContainsKey("b"));
        Assert.Equal(["a1", "a3", "a4", "c7"], map.Select(pair => $"{pair.Key}{pair.Value}"));
    }

    [Fact]
    public void EnumerableHelpersPartitionFoldAndToleratesNull()
    {
        // Chunks of two, where the last chunk holds what is left; empty input yields no chunks at
        // all.
        Assert.Equal([[1, 2], [3, 4], [5]], Enumerable.Range(1, 5).Partition(2));
        Assert.Equal([[1, 2], [3, 4]], Enumerable.Range(1, 4).Partition(2));
        Assert.Empty(Array.Empty<int>().Partition(2));

        var pairs = new (string, int)[] { ("a", 1), (null!, 2), ("a", 3) };
        // The null key is skipped and the later duplicate wins, giving a = 3.
        Assert.Equal(new Dictionary<string, int> { ["a"] = 3 }, pairs.ToDictionarySafe(pair => pair.Item1, pair => pair.Item2));
        // Here the first duplicate wins, giving a = 1.
        Assert.Equal(new Dictionary<string, int> { ["a"] = 1 }, new[] { ("a", 1), ("a", 3) }.ToDictionaryIgnoreDups(pair => pair.Item1, pair => pair.Item2));

        int[]? none = null;
        // A null source acts as empty: the default and the seed come back unchanged, and
        // SafeCombine followed by AddSafe gives [1, 2].
        Assert.Empty(none.SelectSafe(v => v));
        Assert.Empty(none.IntersectSafe([1]));
        Assert.Equal(-1, none.MaxDefault(v => v, -1));
        Assert.Equal(7, none.AggregateSafe(7, (sum, v) => sum + v));
        Assert.Equal([1, 2], none.SafeCombine([1]).AddSafe(2));
        Assert.Equal(["a"], new[] { " ", "a", null! }.IsNotNullOrWhitespace());
        // Without a default, an empty source throws as Max does.
        Assert.Throws<InvalidOperationException>(() => Array.Empty<int>().MaxDefault(v => v));

        var people = new[] { ("Ames", "Zoe"), ("Berg", "Ann"), ("Ames", "Al") };
        // After OrderBy, AppendOrderBy breaks ties by first name, as ThenBy would.
        Assert.Equal([("Ames", "Al"), ("Ames", "Zoe"), ("Berg", "Ann")],
            people.OrderBy(p => p.Item1).AppendOrderBy(p => p.Item2));
        // On an unsorted array the first AppendOrderByDescending sorts by surname and the second
        // breaks ties, so Zoe comes before Al.
        Assert.Equal([("Berg", "Ann"), ("Ames", "Zoe"), ("Ames", "Al")], people.AppendOrderByDescending(p => p.Item1)
            .AppendOrderByDescending(p => p.Item2));
    }

    [Fact]
    public void DictionaryHelpersTreatANullKeyAsAbsent()
    {
        var map = new Dictionary<string, int> { ["a"] = 1 };
        // SafeAdd refuses a null key and never overwrites an existing one.
        Assert.False(map.SafeAdd(null!, 2));
        Assert.False(map.SafeAdd("a", 2));
        Assert.True(map.SafeAdd("b", 2));
        // SafeGet gives the type's default for a null key, and the fallback (here 9) for a missing
        // one.
        Assert.Equal((0, 9, 1), (map.SafeGet(null!), map.SafeGet("x", 9), map.SafeGet("a")));
        Assert.False(map.SafeTryGetValue(null!, out _));
        // Unlike SafeAdd, AddRange overwrites an existing key.
        map.AddRange([new("a", 5)]);
        Assert.Equal(5, map["a"]);
    }

    [Fact]
    public void RetriesWaitBrieflyUntilTheThresholdThenBackOffUpToTheirCaps()
    {
        var retry = new RetryHelper(3, TimeSpan.FromSeconds(5), maximumRetries: 4);
        // The first two errors wait 1 ms. From the third the wait starts at 1 s and doubles,
        // capped at 5 s: 1000, 2000, 4000, then 8000 cut to 5000.
        Assert.Equal([1, 1, 1000, 2000, 4000, 5000], Enumerable.Range(0, 6).Select(_ => retry.Error().TotalMilliseconds));
        // Six errors against maximumRetries 4 report the maximum as reached.
        Assert.True(retry.ReachedMax());
        retry.Reset();
        Assert.Equal((false, 1), (retry.ReachedMax(), retry.Error().TotalMilliseconds));

        var strategy = new ExponentialBackoffRetryStrategy(TimeSpan.FromDays(1));
        // For n = 0, 3 and 14 the timeout is 2^n seconds, and 86400 seconds is the one-day cap.
        Assert.Equal([1, 8, 16384, 86400], new[] { 0, 3, 14, 15 }.Select(n => strategy.CalculateTimeout(n).TotalSeconds));
        var interval = new RetryIntervalExponentialBackoff(TimeSpan.FromDays(100));
        // Next(n) is 2^n seconds: 2 for n = 1 and 1048576 for n = 20. From n = 30, 2^30 seconds
        // exceeds 100 days, so the 8,640,000-second cap comes back.
        Assert.Equal([2, 1 << 20, 8640000, 8640000], new[] { 1, 20, 30, 31 }.Select(n => interval.Next(n).TotalSeconds));

        var random = new RandomIntervalRetry(TimeSpan.FromMilliseconds(3));
        Assert.All(Enumerable.Range(0, 50).Select(random.CalculateTimeout), wait => Assert.InRange(wait.TotalMilliseconds, 0, 3));
        Assert.Throws<ArgumentException>(() => new RandomIntervalRetry(TimeSpan.FromDays(30)));
        // The upper bound is inclusive: 200 draws of Next(2) give 0, 1 and 2.
        Assert.Equal([0, 1, 2], Enumerable.Range(0, 200).Select(_ => RandomNumberHelper.Next(2)).Distinct().Order());
        Assert.Throws<ArgumentException>(() => RandomNumberHelper.Next(-1L));
    }
}
