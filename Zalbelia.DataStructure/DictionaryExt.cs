/*
 * Null-tolerant wrappers over dictionary lookups and inserts. A null key is treated as absent
 * instead of reaching Dictionary, which would throw ArgumentNullException for it.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zalbelia.DataStructure;

public static class DictionaryExt {
    /// <summary>
    /// Returns false without changing the map when the key is null or already present, so the first
    /// added value is kept; otherwise adds and returns true.
    /// </summary>
    public static bool SafeAdd<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, [MaybeNullWhen(false)]TValue value) {
        if (key is null || dict.SafeContainsKey(key)) {
            return false;
        }

        dict.Add(key, value);
        return true;
    }
    
    public static bool SafeContainsKey<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key) {
        if(key is null) {
            return false;
        }
        
        return dict.ContainsKey(key);
    }
    
    /// <summary>
    /// Returns default(TValue) for a null or absent key, so for value types a missing key and a
    /// stored zero look the same.
    /// </summary>
    public static TValue? SafeGet<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key) {
        if (dict.SafeContainsKey(key)) {
            return dict[key];
        }
        
        return default;
    }
    
    public static TValue SafeGet<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict, TKey key, TValue defaultV) {
        if (dict.SafeContainsKey(key)) {
            return dict[key];
        }
        
        return defaultV;
    }

    public static bool SafeTryGetValue<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dict,
                                                     TKey key,
                                                     [MaybeNullWhen(false)]out TValue value) {
        if (key is null) {
            value = default;
            return false;
        }
        
        return dict.TryGetValue(key, out value);
    }

    /// <summary>
    /// Uses the indexer, so existing keys are overwritten and later duplicates in values win.
    /// </summary>
    public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dict,
                                              IEnumerable<KeyValuePair<TKey, TValue>> values) {
        foreach (var e in values) {
            dict[e.Key] = e.Value;
        }
    }

    /// <summary>
    /// The token data of an API message as message variables; null gives an empty map.
    /// </summary>
    public static Dictionary<string, object> ConvertApiTokenData(this Dictionary<string, string>? tokenData) {
        return tokenData.ToDictionarySafe(pair => pair.Key, pair => (object)pair.Value);
    }
}
