/*
 * Holds one lazily loaded value and keeps serving it while a background task refreshes it. Get
 * reads the state: once a value exists, it returns that value at once and starts Reload after the
 * stopwatch passes the interval. Before a value exists, Get queues a TaskCompletionSource and
 * calls Load, and the one loader that wins completes every queued waiter. Expire bumps a version
 * counter, so a reload already running is followed by another. The lock guards only the waiter
 * list; state and value move through Volatile reads and writes and compare-exchange.
 */
using Microsoft.Extensions.Logging;
using Zalbelia.DataStructure;
using Zalbelia.DataStructure.Concurrent;
using Zalbelia.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.DataStructure
{
    public class CachedValue<T>
        where T : class
    {
        private readonly Func<Task<T>> loadable;
        private long version;
        private T value;
        /// <summary>
        /// Holds the reload interval in whole milliseconds; a reloadAfter of five minutes gives
        /// 300000.
        /// </summary>
        private readonly long cacheFor;

        private const int PENDING = 1;
        private const int LOADING = 2;
        private const int LOADED = 3;
        private const int RELOADING = 4;
        private readonly ILogger<CachedValue<T>> logger;

        private readonly object @lock = new();

        private readonly List<TaskCompletionSource<T>> tasks = new List<TaskCompletionSource<T>>(10);

        private readonly ThreadSafeStopWatch threadSafeStopWatch = new ThreadSafeStopWatch();

        /// <summary>
        /// Starts as PENDING; only LOADED and RELOADING count as having a value.
        /// </summary>
        private int _state = PENDING;

        public CachedValue(Func<Task<T>> loadable, TimeSpan reloadAfter, ILogger<CachedValue<T>> logger)
        {
            this.loadable = loadable;
            this.cacheFor = (long)reloadAfter.TotalMilliseconds;
            this.logger = logger;
        }

        public Task<T> Get()
        {
            if (IsValueAvailable())
            {
                // The test is strictly greater: with cacheFor 300000, a Get at 300001 ms starts a
                // reload and still returns the old value.
                if (threadSafeStopWatch.ElapsedMilliseconds() > cacheFor)
                {
                    Reload();
                }

                return Task.FromResult(Volatile.Read(ref value));
            }

            var task = new TaskCompletionSource<T>();
            Load(task);
            return task.Task;
        }

        public void Expire()
        {
            // The version bump must come before Reload. If a reload is already running, the
            // compare-exchange below fails, and that reload later sees the changed version and
            // runs again.
            Interlocked.Increment(ref version);
            Reload();
        }

        private void Reload()
        {
            // Only one caller moves the state from LOADED to RELOADING; other callers, and any
            // call while PENDING or LOADING, do nothing.
            if (InterlockedNew.CompareExchange(ref _state, RELOADING, LOADED))
            {
                var versionLoad = Volatile.Read(ref version);
                // The interval restarts at the start of this reload, so Gets made after it
                // finishes do not see an expired timer.
                threadSafeStopWatch.Reset();
                _ = Task.Run(async () =>
                 {
                     try
                     {
                         var result = await loadable().ConfigureAwait(false);
                         Volatile.Write(ref value, result);
                         Volatile.Write(ref _state, LOADED);

                         // Example: versionLoad is 3, Expire runs mid-load and makes the version
                         // 4, so 3 differs from 4 and one more reload starts.
                         if (versionLoad != Volatile.Read(ref version))
                         {
                             Reload();
                         }
                     }
                     catch (Exception ex)
                     {
                         logger.LogError(ex, ex.Message);
                         // A failed reload keeps the previous value and returns to LOADED, so a
                         // later expiry tries again.
                         Volatile.Write(ref _state, LOADED);
                     }
                 });
            }
            else
                return;
        }

        private bool IsValueAvailable()
        {
            var state = Volatile.Read(ref _state);
            return state == LOADED || state == RELOADING;
        }

        private void Load(TaskCompletionSource<T> taskCompletion)
        {
            lock (@lock)
            {
                // The waiter is queued before the state check, so a loader that finishes
                // concurrently, or the branch below, can still complete it.
                tasks.Add(taskCompletion);
            }

            if (InterlockedNew.CompareExchange(ref _state, LOADING, PENDING))
            {
                _ = Task.Run(async () =>
                  {
                      try
                      {
                          var newValue = await loadable().ConfigureAwait(false);
                          threadSafeStopWatch.Reset();
                          Volatile.Write(ref value, newValue);
                          Volatile.Write(ref _state, LOADED);

                          lock (@lock)
                          {
                              foreach (var task in tasks)
                              {
                                  // Each result is set on its own task, so waiter continuations do
                                  // not run inside the lock.
                                  _ = Task.Run(() => task.SetResult(newValue));
                              }

                              tasks.Clear();
                          }
                      }
                      catch (Exception ex)
                      {
                          // Going back to PENDING lets the next Get retry the load; every waiter
                          // queued so far receives the same exception.
                          Volatile.Write(ref _state, PENDING);
                          lock (@lock)
                          {
                              foreach (var task in tasks)
                              {
                                  _ = Task.Run(() => task.SetException(ex));
                              }

                              tasks.Clear();
                          }
                      }
                  });
            }
            else
            {
                // Another caller has already started loading. If a value now exists, this caller
                // flushes the queue itself; otherwise the running loader will flush it.
                if (IsValueAvailable())
                {
                    lock (@lock)
                    {
                        foreach (var task in tasks)
                        {
                            task.SetResult(value);
                        }

                        tasks.Clear();
                    }
                }
                else
                {
                    return;
                }
            }
        }
    }
}
