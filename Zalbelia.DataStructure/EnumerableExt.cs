/*
 * Null-tolerant LINQ helpers: most return an empty result or the given default for a null source,
 * and several build dictionaries or multi-maps by folding the source through AggregateSafe.
 */
namespace Zalbelia.DataStructure;

public static class EnumerableExt {
    /// <summary>
    /// Only a null source yields defValue; an empty non-null source goes to Enumerable.Max, which
    /// throws InvalidOperationException.
    /// </summary>
    public static double MaxDefault<T>(this IEnumerable<T>? coll, Func<T, double> func, double defValue = 0) {
        if (coll is null) {
            return defValue;
        }

        return coll.Max(func);
    }

    public static IEnumerable<TR> SelectSafe<T, TR>(this IEnumerable<T>? values, Func<T, TR> func) {
        if (values is null) {
            return Array.Empty<TR>();
        }

        return values.Select(func);
    }

    public static IEnumerable<string> IsNotNullOrWhitespace(this IEnumerable<string>? values) {
        if (values is null) {
            return Array.Empty<string>();
        }

        return values.Where(s => !string.IsNullOrWhiteSpace(s));
    }

    /// <summary>
    /// The first element for each key wins and valueFunc runs only for it; for keys a, b, a with
    /// values 1, 2, 3 the result is a=1, b=2.
    /// </summary>
    public static Dictionary<TKey, TValue> ToDictionaryIgnoreDups<T, TKey, TValue>(this IEnumerable<T> values,
                                                                                    Func<T, TKey> keyFunc,
                                                                                    Func<T, TValue> valueFunc) {
        return values.Aggregate(new Dictionary<TKey, TValue>(16), (dict, value) => {
            var key = keyFunc(value);
            
            if (!dict.ContainsKey(key)) {
                dict[key] = valueFunc(value);
            }

            return dict;
        });
    }

    /// <summary>
    /// Unlike ToDictionaryIgnoreDups, later elements overwrite earlier ones, and elements whose key
    /// is null are skipped.
    /// </summary>
    public static Dictionary<TKey, TValue> ToDictionarySafe<T, TKey, TValue>(this IEnumerable<T>? values,
                                                                             Func<T, TKey> keyFunc,
                                                                             Func<T, TValue> valueFunc) {
        if (values is null) {
            return new(0);
        }
        return values.AggregateSafe(new Dictionary<TKey, TValue>(16), (dict, value) => {
            var key = keyFunc(value);

            if (key is not null) {
                dict[key] = valueFunc(value);
            }

            return dict;
        });
    }
    
    /// <summary>
    /// A null comparer leaves the inner dictionary on default key equality; values for a key stay
    /// in source order.
    /// </summary>
    public static DictionaryMultiMap<TKey, TValue> ToMultiMap<T, TKey, TValue>(this IEnumerable<T> values,
                                                                               Func<T, TKey> keyFunc,
                                                                               Func<T, TValue> valueFunc,
                                                                               IEqualityComparer<TKey>? equalityComparer = null
                                                                               ) {
        return values.AggregateSafe(new DictionaryMultiMap<TKey, TValue>(10, 1, equalityComparer), (multiMap, value) => {
            var key = keyFunc(value);
            var v = valueFunc(value);
            multiMap.Add(key, v);
            return multiMap;
        });
    }

    /// <summary>
    /// Yields fresh lists of up to length items, the last possibly shorter: five items with length
    /// 2 give [1,2], [3,4], [5]. An empty source yields nothing, and length must be positive
    /// because the modulo divides by it.
    /// </summary>
    public static IEnumerable<IReadOnlyList<T>> Partition<T>(this IEnumerable<T> values, int length) {
        int i = 0;
        var list = new List<T>(length);

        foreach (var value in values) {
            // A chunk is emitted only when the next item arrives, so a full final chunk is left to
            // the check after the loop.
            if (i > 0 && i % length == 0) {
                yield return list;
                list = new(length);
            }
            
            list.Add(value);
            i++;
        }

        if (list.Count > 0) {
            yield return list;
        }
    }

    /// <summary>
    /// Plain left fold that returns startingValue untouched when the source is null or empty.
    /// </summary>
    public static TR AggregateSafe<T, TR>(this IEnumerable<T>? enumerable,
                                          TR startingValue,
                                          Func<TR, T, TR> func) {
        if (enumerable is null) {
            return startingValue;
        }

        var result = startingValue;

        foreach(var item in enumerable) {
            result = func(result, item);
        }

        return result;
    }

    /// <summary>
    /// Intersect returns distinct items in the order they appear in c1.
    /// </summary>
    public static IEnumerable<T> IntersectSafe<T>(this IEnumerable<T>? c1, IEnumerable<T>? c2) {
        if (c1 is null || c2 is null) {
            return Array.Empty<T>();
        }
        
        return c1.Intersect(c2);
    }

    /// <summary>
    /// On an already ordered source this adds a secondary key with ThenBy; otherwise it starts a
    /// new ordering. So OrderBy(x =&gt; x.Last).AppendOrderBy(x =&gt; x.First) sorts by last name,
    /// then first name.
    /// </summary>
    public static IEnumerable<T> AppendOrderBy<T, TKey>(this IEnumerable<T>? enumerable, Func<T, TKey> func) {
        if (enumerable is null) {
            return Array.Empty<T>();
        }

        if (enumerable is IOrderedEnumerable<T> orderedEnumerable) {
            return orderedEnumerable.ThenBy(func);
        } else {
            return enumerable.OrderBy(func);
        }
    }

    /// <summary>
    /// Descending counterpart of AppendOrderBy, with the same choice between ThenBy and a new
    /// ordering.
    /// </summary>
    public static IEnumerable<T> AppendOrderByDescending<T, TKey>(this IEnumerable<T>? enumerable, Func<T, TKey> func) {
        if (enumerable is null) {
            return Array.Empty<T>();
        }

        if (enumerable is IOrderedEnumerable<T> orderedEnumerable) {
            return orderedEnumerable.ThenByDescending(func);
        }
        else {
            return enumerable.OrderByDescending(func);
        }
    }

    /// <summary>
    /// A new list with the items of first, then of second; a null list counts as empty.
    /// </summary>
    public static IReadOnlyList<T> SafeCombine<T>(this IReadOnlyList<T>? first, IReadOnlyList<T>? second) {
        return (first ?? []).Concat(second ?? []).ToList();
    }

    /// <summary>
    /// A new list with the items of values and then item; a null list counts as empty.
    /// </summary>
    public static IReadOnlyList<T> AddSafe<T>(this IReadOnlyList<T>? values, T item) {
        return (values ?? []).Append(item).ToList();
    }
}
