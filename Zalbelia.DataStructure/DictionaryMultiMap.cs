/*
 * Maps each key to a growing list of values, creating the list on first add. Lookups of unknown
 * keys return an empty list, and enumeration flattens every list into key-value pairs.
 */
using System.Collections;

namespace Zalbelia.DataStructure;

public class DictionaryMultiMap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
    /// <summary>
    /// One shared empty list per TValue, returned by Get for every unknown key so a miss allocates
    /// nothing.
    /// </summary>
    private static readonly List<TValue> Empty = new(0);
    private readonly Dictionary<TKey, List<TValue>> matches;
    private readonly int listStartLength;

    public DictionaryMultiMap(int dictSize, int listSize) {
        matches = new(dictSize);
        listStartLength = listSize;
    }
    
    public DictionaryMultiMap(int dictSize, int listSize, IEqualityComparer<TKey> equalityComparer) {
        matches = new(dictSize, equalityComparer);
        listStartLength = listSize;
    }

    public void Add(TKey key, TValue value) {
        if (!matches.TryGetValue(key, out var list)) {
            list = new(listStartLength);
            matches[key] = list;
        }
        
        list.Add(value);
    }

    /// <summary>
    /// Empties the list but keeps the key, so ContainsKey and Keys still report it afterwards.
    /// </summary>
    public void Clear(TKey key) {
        if (matches.TryGetValue(key, out var list)) {
            list.Clear();
        }
    }

    public void AddRange(TKey key, IEnumerable<TValue> value) {
        if (!matches.TryGetValue(key, out var list)) {
            list = new(listStartLength);
            matches[key] = list;
        }
        
        list.AddRange(value);
    }

    /// <summary>
    /// A found key returns the live inner list, so later adds to that key show up in it.
    /// </summary>
    public IReadOnlyList<TValue> Get(TKey key) {
        if (matches.TryGetValue(key, out var outValue)) {
            return outValue;
        }
        
        return Empty; 
    }

    /// <summary>
    /// Copies only keys absent here; a key present in this map, even with an empty list, keeps its
    /// own values untouched.
    /// </summary>
    public void MergeDictionaryIgnoreExisting(DictionaryMultiMap<TKey, TValue> otherMap) {
        foreach (var (key, value) in otherMap.matches) {
            if (matches.ContainsKey(key)) {
                continue;
            }
            
            AddRange(key, value);
        }
    }

    public bool ContainsKey(TKey key) {
        return matches.ContainsKey(key);
    }

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
        foreach (var (key, list) in matches) {
            foreach (var value in list) {
                yield return new KeyValuePair<TKey, TValue>(key, value);
            }
        }
    }

    public IEnumerable<TKey> Keys => matches.Keys;

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }
}
