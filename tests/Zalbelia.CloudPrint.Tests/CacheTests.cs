/*
 * Exercises ExpiringValue, CachedValue and CacheValueCollection under concurrent calls and failing
 * loads. Each test drives a loader whose steps can be held open on TaskCompletionSource signals.
 * While a load is held, the test calls Get, Expire or Remove, then releases the load and checks
 * which value each call saw. Loads counts and sequences loader calls, and Expiring wires it into
 * an ExpiringValue with a 200 ms backoff and a chosen back pressure. Eventually waits for effects
 * that come from background retries or reloads rather than from a Get.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Zalbelia.DataStructure;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class CacheTests
{
    /// <summary>Answers each load with the next step, and loads past the last with the last; a step that throws fails that load.</summary>
    private class Loads(params Func<Task<(string, DateTime)>>[] steps)
    {
        /// <summary>
        /// Incremented before the step runs, so it counts loads started rather than finished; tests
        /// read it to prove that two Gets shared one load.
        /// </summary>
        public int Count;

        /// <summary>
        /// Load n runs steps[min(n, length) - 1]: with two steps, loads 1, 2 and 3 run steps 0, 1
        /// and 1.
        /// </summary>
        public Task<(string, DateTime)> Next() => steps[Math.Min(Interlocked.Increment(ref Count), steps.Length) - 1]();
    }

    private static Func<Task<(string, DateTime)>> Value(string value, TimeSpan lifetime) =>
        () => Task.FromResult((value, DateTime.UtcNow.Add(lifetime)));

    /// <summary>
    /// Continuations run asynchronously, so SetResult returns to the test instead of running the
    /// released load on the test's own thread.
    /// </summary>
    private static TaskCompletionSource Signal() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// The error callback appends to errors, which lets a test count the failures the value
    /// reported.
    /// </summary>
    private static ExpiringValue<string> Expiring(Loads loads, List<Exception> errors, TimeSpan backPressure) =>
        new(loads.Next, errors.Add, new RetryIntervalExponentialBackoff(TimeSpan.FromMilliseconds(200)), backPressure);

    [Fact]
    public async Task ExpiringValueSharesTheFirstLoadAndRetriesAFailedOne()
    {
        var gate = Signal();
        var loads = new Loads(async () =>
        {
            await gate.Task;
            throw new InvalidOperationException("down");
        }, Value("second", TimeSpan.FromHours(1)));
        var errors = new List<Exception>();
        var value = Expiring(loads, errors, TimeSpan.Zero);

        // Both Gets are taken while the first load is still held at the gate, so they must share
        // it, and both fail with its message.
        var (first, waiter) = (value.Get(), value.Get());
        gate.SetResult();
        Assert.Equal("down", (await Assert.ThrowsAsync<InvalidOperationException>(() => first)).Message);
        Assert.Equal("down", (await Assert.ThrowsAsync<InvalidOperationException>(() => waiter)).Message);
        // After the failure a Get neither reruns the load nor rethrows its exception: it throws
        // FailedToLoadException while the count is still 1.
        await Assert.ThrowsAsync<FailedToLoadException>(() => value.Get());
        Assert.Equal(1, loads.Count);

        // The second load must come from the backoff alone, with no Get to trigger it.
        Eventually(() => loads.Count == 2, "the retry without a Get", 5);
        Assert.Equal("second", await value.Get());
        // Only the failed load reached the error callback.
        Assert.Single(errors);
    }

    [Fact]
    public async Task ExpiringValueServesTheOldValueWhileItReloadsAndAfterAFailedReload()
    {
        var (reloading, retrying) = (Signal(), Signal());
        var (gate, retryGate) = (Signal(), Signal());
        // Four loads: a value that lives 300 ms, a reload held at gate, a reload that throws, and
        // a retry held at retryGate.
        var loads = new Loads(Value("first", TimeSpan.FromMilliseconds(300)), async () =>
        {
            reloading.SetResult();
            await gate.Task;
            return ("second", DateTime.UtcNow.AddHours(1));
        }, () => throw new InvalidOperationException("down"), async () =>
        {
            // TrySetResult, because loads past the last rerun this step and a second SetResult
            // would throw.
            retrying.TrySetResult();
            await retryGate.Task;
            return ("fourth", DateTime.UtcNow.AddHours(1));
        });
        var errors = new List<Exception>();
        var value = Expiring(loads, errors, TimeSpan.FromMilliseconds(10));

        Assert.Equal("first", await value.Get());
        // The reload starts by itself as the 300 ms lifetime runs out, and Get keeps serving the
        // old value until the gate opens.
        await reloading.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("first", await value.Get());
        gate.SetResult();
        Eventually(() => value.Get().Result == "second", "the reloaded value", 5);

        // Waiting past the 10 ms back pressure lets this Expire start the throwing third load.
        await Task.Delay(50);
        value.Expire();
        await retrying.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // While the retry after that failure is held, Get still gives the last good value.
        Assert.Equal("second", await value.Get());
        retryGate.SetResult();
        Eventually(() => value.Get().Result == "fourth", "the retried reload", 5);
        Assert.IsType<InvalidOperationException>(Assert.Single(errors));
    }

    [Fact]
    public async Task ExpiringValueIgnoresAnExpireBeforeTheBackPressureHasPassed()
    {
        var loads = new Loads(Value("first", TimeSpan.FromHours(1)), Value("second", TimeSpan.FromHours(1)));
        var value = Expiring(loads, [], TimeSpan.FromHours(1));

        Assert.Equal("first", await value.Get());
        value.Expire();
        await Task.Delay(300);
        // The Expire came within the hour of back pressure, so no second load ran and Get keeps
        // the first value.
        Assert.Equal(("first", 1), (await value.Get(), loads.Count));
    }

    [Fact]
    public async Task CachedValueReloadsAfterItsIntervalAndAgainWhenExpiredDuringAReload()
    {
        var count = 0;
        var (gate, fourth) = (Signal(), Signal());
        var value = new CachedValue<string>(async () =>
        {
            var load = Interlocked.Increment(ref count);
            if (load == 3) await gate.Task;
            if (load == 4) fourth.SetResult();
            return $"load {load}";
        }, TimeSpan.FromMilliseconds(500), NullLogger<CachedValue<string>>.Instance);

        // Two concurrent Gets share load 1.
        Assert.Equal(["load 1", "load 1"], await Task.WhenAll(value.Get(), value.Get()));
        await Task.Delay(600);
        // Past the 500 ms interval, Get still answers with load 1 while load 2 runs; 50 ms later
        // load 2 is served.
        Assert.Equal("load 1", await value.Get());
        await Task.Delay(50);
        Assert.Equal("load 2", await value.Get());

        // Both Expires come while load 3 is held at the gate.
        value.Expire();
        value.Expire();
        gate.SetResult();
        await fourth.Task.WaitAsync(TimeSpan.FromSeconds(5));
        await Task.Delay(50);
        // Exactly one load follows the held one, so two Expires during a reload give one more
        // load, not two.
        Assert.Equal(("load 4", 4), (await value.Get(), count));
    }

    [Fact]
    public async Task CachedValueFailsItsWaitersAndLoadsAgainOnTheNextGet()
    {
        var count = 0;
        var value = new CachedValue<string>(() => Interlocked.Increment(ref count) == 1
            ? Task.FromException<string>(new InvalidOperationException("down"))
            : Task.FromResult("loaded"), TimeSpan.FromHours(1), NullLogger<CachedValue<string>>.Instance);

        // Unlike ExpiringValue, CachedValue passes the loader's own exception to the caller, and
        // the next Get loads again.
        await Assert.ThrowsAsync<InvalidOperationException>(() => value.Get());
        Assert.Equal("loaded", await value.Get());
    }

    [Fact]
    public async Task CacheValueCollectionLoadsEachKeyOnceUntilExpiredOrRemoved()
    {
        var loads = new List<string>();
        var cache = new CacheValueCollection<string, string>(4, key =>
        {
            // Loads for different keys may run at the same time, so the shared list is locked.
            lock (loads)
            {
                loads.Add(key);
                return Task.FromResult($"{key} {loads.Count(loaded => loaded == key)}");
            }
        }, NullLoggerFactory.Instance);

        // The two Gets of a share one load, while b loads on its own.
        Assert.Equal(["a 1", "a 1", "b 1"], await Task.WhenAll(cache.Get("a"), cache.Get("a"), cache.Get("b")));
        cache.Expire("a");
        // An unknown key is ignored: it is never loaded, as the final list shows.
        cache.Expire("unknown");
        Eventually(() => cache.Get("a").Result == "a 2", "the expired key reloaded", 5);
        cache.Remove("b");
        // A removed key loads again on its next Get.
        Assert.Equal("b 2", await cache.Get("b"));
        Assert.Equal(["a", "a", "b", "b"], loads.Order());
    }
}
