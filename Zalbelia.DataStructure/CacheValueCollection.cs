/*
 * Keeps one CachedValue per key; each loads through loadValue with its key and reloads a day after
 * its last load. Get tries the dictionary first, then builds a candidate and lets GetOrAdd pick
 * one. Concurrent callers for a new key therefore share one instance, and the losing candidate is
 * dropped before it loads anything.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace Zalbelia.DataStructure;

public class CacheValueCollection<TKey, TValue> 
    where TValue : class
{
    private readonly ConcurrentDictionary<TKey, CachedValue<TValue>> cache;
    private readonly Func<TKey, Task<TValue>> loadValue;
    private readonly ILoggerFactory loggerFactory;

    public CacheValueCollection(int startingSize, Func<TKey, Task<TValue>> loadValue,
        ILoggerFactory loggerFactory)
    {
        cache = new ConcurrentDictionary<TKey, CachedValue<TValue>>(concurrencyLevel: 2, 
            capacity: startingSize);
        this.loadValue = loadValue;
        this.loggerFactory = loggerFactory;
    }

    public Task<TValue> Get(TKey key)
    {
        if (cache.TryGetValue(key, out var value))
        {
            return value.Get();
        }
            
        var newCachedValue = new CachedValue<TValue>(() => loadValue(key),
            TimeSpan.FromDays(1), loggerFactory.CreateLogger<CachedValue<TValue>>());
            
        newCachedValue = cache.GetOrAdd(key, newCachedValue);
        return newCachedValue.Get();
    }

    public void Remove(TKey key)
    {
        // A removed key loses its cached value; the next Get builds and loads a fresh one.
        cache.TryRemove(key, out _);

    }

    public void Expire(TKey key)
    {
        // An unknown key is ignored here rather than loaded.
        if (cache.TryGetValue(key, out var value))
        {
            value.Expire();
        }
    }
}
