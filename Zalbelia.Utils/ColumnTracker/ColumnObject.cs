/*
 * Tracks which fields a caller asked for as a tree keyed by member name, and uses that tree to
 * copy only those fields onto another object. ColumnObjectBuilder and ColumnObjectExt.Flat fill a
 * ColumnObject<T>, whose Children map holds ColumnSingle leaves, nested column objects or column
 * arrays. Queries take member-access lambdas and reduce each to a member name before the lookup.
 * ColumnObjectUpdater reads a source object through these lookups, writes each selected value onto
 * the target and records the names of the target members it wrote in a shared list.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;

namespace Zalbelia.Utils.ColumnTracker;

public class ColumnObjectBuilder<T>
{
    private readonly string name;
    private readonly Dictionary<string, IColumnValue> children;

    public ColumnObjectBuilder(string name)
    {
        this.name = name;
        children = new Dictionary<string, IColumnValue>(8);
    }

    public ColumnObjectBuilder<T> Add<TV>(Expression<Func<T, TV>> func)
    {
        // Only a direct member access such as x => x.Name is recorded; any other body is skipped
        // silently, including the boxing conversion added when TV is object for a value-type
        // member. Adding the same member twice throws from Dictionary.Add.
        if (func.Body is not MemberExpression innerExpression) return this;
        children.Add(innerExpression.Member.Name, new ColumnSingle(innerExpression.Member.Name));
        return this;
    }

    public ColumnObject<T> Build()
    {
        // The builder's dictionary is passed on by reference, so a later Add call changes objects
        // that were already built.
        return new ColumnObject<T>(name, children);
    }
}


public class ColumnObject<T> : IColumnObjectGeneric<T>
{
    public string Name { get; private set; }
    /// <summary>
    /// Keys compare with the comparer the dictionary was created with, which is ordinal from the
    /// builder and case-insensitive from Flat.
    /// </summary>
    public Dictionary<string, IColumnValue> Children { get; private set; }

    public ColumnObject(string name, Dictionary<string, IColumnValue> children)
    {
        Name = name;
        Children = children;
    }

    public bool Contains(string field)
    {
        return Children.ContainsKey(field);
    }

    public void RemoveColumn<TR>(Expression<Func<T, TR>> column)
    {
        // Mutates Children in place, so every holder of this instance or its dictionary sees the
        // column as removed; a non-member body does nothing.
        if (column.Body is not MemberExpression colExpression) return;
        var colName = colExpression.Member.Name;
        if (Children.ContainsKey(colName))
        {
            Children.Remove(colName);
        }
    }

    public bool HasColumn()
    {
        return Children.Any();
    }

    public bool Contains<TR>(Expression<Func<T, TR>> field)
    {
        if (field.Body is not MemberExpression memberExpression) return false;

        // Tries the exact member name, then its lower-case form, so member Name matches a key of
        // Name or name, but matches NAME only when the dictionary ignores case.
        return Contains(memberExpression.Member.Name) || Contains(memberExpression.Member.Name.ToLower());
    }

    public bool Any<TR>(params Expression<Func<T, TR>>[] fields)
    {
        // Returns true at the first selected field; with no fields at all the result is false.
        foreach (var field in fields)
        {
            if (Contains(field)) return true;
        }


        return false;
    }

    public IColumnObjectGeneric<T> WhenColumn<TR>(Expression<Func<T, TR>> field, Action myAction)
    {
        // The action runs only when the field is selected; returning this lets calls be chained.
        if (Contains(field))
        {
            myAction();
        }

        return this;
    }

    private bool TryGetChild(string name, out IColumnValue? outValue)
    {
        if (Children.TryGetValue(name, out var child))
        {
            outValue = child;
            return true;
        }

        outValue = null;
        return false;
    }

    public IColumnObjectGeneric<TR> WithChild<TR>(Expression<Func<T, TR>> field) where TR : class
    {
        if (field.Body is not MemberExpression memberExpression)
            return new ColumnObject<TR>(string.Empty, new Dictionary<string, IColumnValue>(0));

        var fieldName = memberExpression.Member.Name;
        if (TryGetChild(fieldName, out var child))
        {
            // A stored child is returned only when it is exactly ColumnObject<TR>; a ColumnSingle
            // or an array under this name falls through to a fresh empty object, whose queries all
            // answer false.
            if (child is ColumnObject<TR> tr)
            {
                return tr;
            }
        }

        return new ColumnObject<TR>(fieldName, new Dictionary<string, IColumnValue>());
    }

    public IColumnObject WithChild(string fieldName)
    {
        if (TryGetChild(fieldName, out var child))
        {
            if (child is IColumnObject columnObject)
            {
                return columnObject;
            }

            // A plain ColumnSingle selection is treated as selecting the whole sub-object, so
            // every nested field answers true.
            if (child is ColumnSingle)
            {
                return new EmptyColumnObjectTrue();
            } 
            
            throw new Exception("Expected a column to be either a single value or a column object.");
        }

        // A field that was never selected yields an all-false selection rather than an error.
        return new EmptyColumnObjectFalse();
    }

    public IColumnArray WithChildren(string fieldName)
    {
        // Unlike WithChild, this throws for a missing field as well as for a child that is not an
        // array.
        if (TryGetChild(fieldName, out var child))
        {
            if (child is IColumnArray columnArray)
            {
                return columnArray;
            }

            throw new Exception("Expected a column to be a column array.");
        }

        throw new Exception("Expected a column to be a column array.");
    }

    public IColumnArrayGeneric<TR> WithChildren<TR>(Expression<Func<T, IEnumerable<TR>>> field)
    {
        if (field.Body is not MemberExpression memberExpression)
            return new ColumnArray<TR>(Array.Empty<ColumnObject<TR>>());
        var fieldName = memberExpression.Member.Name;

        if (TryGetChild(fieldName, out var child))
        {
            // Only a ColumnArray<TR> is returned; anything else, the fixed-answer arrays included,
            // becomes an empty array with Count 0.
            if (child is ColumnArray<TR> tr)
            {
                return tr;
            }
        }

        return new ColumnArray<TR>(Array.Empty<ColumnObject<TR>>());
    }

    public IColumnObjectGeneric<TR> WithChildren<TR>(string fieldName, int idx)
    {
        if (TryGetChild(fieldName, out var child))
        {
            if (child is IColumnArrayGeneric<TR> arrayGeneric)
            {
                // Out-of-range handling is left to the array's Get; a ColumnArray<TR> answers
                // all-false past its end.
                return arrayGeneric.Get(idx);
            }
        }

        return new EmptyColumnObjectFalseGeneric<TR>();
    }
}

public static class ColumnObjectExt
{
    /// <summary>
    /// Holds one compiled ColumnObject&lt;T&gt; constructor per element type, so Create does not
    /// rebuild it on each call.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Func<string, Dictionary<string, IColumnValue>, IColumnValue>>
        CreateFuncCache = new(2, 16);

    public static IColumnValue Create(Type genericType, string name, Dictionary<string, IColumnValue> children)
    {
        var func = GetFunc(genericType);
        return func(name, children);
    }

    public static IColumnObjectGeneric<T> Flat<T>(this IEnumerable<string>? fields)
    {
        // A null field list yields an all-true selection, while an empty list yields an object
        // that selects nothing.
        if (fields is null) return new EmptyColumnObjectTrueGeneric<T>();
        var dictionary = new Dictionary<string, IColumnValue>(8, StringComparer.OrdinalIgnoreCase);
        foreach (var field in fields)
        {
            // The case-insensitive map merges names that differ only in case, so the input [Name,
            // name] stores a single key.
            dictionary[field] = new ColumnSingle(field);
        }

        return new ColumnObject<T>("Root", dictionary);
    }

    private static Func<string, Dictionary<string, IColumnValue>, IColumnValue> GetFunc(Type genericType)
    {
        // CreateFunc is evaluated before GetOrAdd runs, so two threads that miss at the same time
        // may each compile a delegate, but only one is stored and both receive it.
        return CreateFuncCache.TryGetValue(genericType,
            out var func)
            ? func
            : CreateFuncCache.GetOrAdd(genericType, CreateFunc(genericType));
    }

    private static Func<string, Dictionary<string, IColumnValue>, IColumnValue> CreateFunc(Type genericType)
    {
        var genericColumnObject = typeof(ColumnObject<>).MakeGenericType(genericType);
        var constructor = genericColumnObject.GetConstructor(new[]
        {
            typeof(string),
            typeof(Dictionary<string, IColumnValue>)
        });
        if (constructor == null)
        {
            throw new ArgumentException("Unable to get the constructor for the dictionary!");
        }

        var name = Expression.Variable(typeof(string), "name");

        var children =
            Expression.Variable(typeof(Dictionary<string, IColumnValue>));

        // The two variables act as the lambda's parameters, so the delegate forwards name and
        // children straight to the constructor.
        return Expression.Lambda<Func<string, Dictionary<string, IColumnValue>, IColumnValue>>(
        Expression.New(constructor, name, children), name, children).Compile();
    }
}

public class ColumnObjectUpdater<TDomain, TExternal>
{
    /// <summary>
    /// columns is the caller's list and receives the target member name on every write, so updating
    /// one member twice adds its name twice.
    /// </summary>
    private List<string> columns;
    private IColumnObjectGeneric<TExternal> fromColumn;
    private TDomain to;
    private TExternal from;

    public ColumnObjectUpdater(List<string> columns, IColumnObjectGeneric<TExternal> fromColumn,
        TDomain to, TExternal from)
    {
        this.columns = columns;
        this.fromColumn = fromColumn;
        this.to = to;
        this.from = from;
    }

    public ColumnObjectUpdater<TDomain, TExternal> Update<TR>(Expression<Func<TExternal, TR>> fromFuncExpression,
        Expression<Func<TDomain, TR>> toFuncExpression)
    {
        // Both expressions are checked before the selection test, so a non-member expression
        // throws even when the field was not requested.
        if (fromFuncExpression.Body is not MemberExpression fromExpression)
            throw new ArgumentException($"The from expression must be a member expression {fromFuncExpression.Body}",
                nameof(fromFuncExpression));

        if (toFuncExpression.Body is not MemberExpression toExpression)
            throw new ArgumentException($"The to expression must be a member expression {toFuncExpression.Body}");

        // The selection test uses the string overload, so the source member name is looked up
        // exactly as written, without the lower-case retry of Contains<TR>.
        if (fromColumn.Contains(fromExpression.Member.Name))
        {
            // The getter is compiled on every call that passes the test, and the value is written
            // through the setter that ToSetter builds from the target expression.
            var value = fromFuncExpression.Compile().Invoke(from);
            var columnName = toExpression.Member.Name;
            columns.Add(columnName);
            toFuncExpression.ToSetter().Invoke(to, value);
        }

        return this;
    }

    public ColumnObjectUpdater<TDomain, TExternal> Update<TT, TR>(Expression<Func<TExternal, TT>> fromExpression,
        Func<TT, TR> transform,
        Expression<Func<TDomain, TR>> toExpression)
    {
        if (fromExpression.Body is not MemberExpression from)
            throw new ArgumentException($"The from expression must be a member expression {fromExpression.Body}",
                nameof(fromExpression));

        if (toExpression.Body is not MemberExpression to)
            throw new ArgumentException($"The to expression must be a member expression {toExpression.Body}");


        if (fromColumn.Contains(from.Member.Name))
        {
            var value = fromExpression.Compile().Invoke(this.from);
            var newValue = transform.Invoke(value);
            var columnName = to.Member.Name;
            columns.Add(columnName);
            toExpression.ToSetter().Invoke(this.to, newValue);
        }

        return this;
    }

    public ColumnObjectUpdater<TDomain, TExternal> Update<TR1, TR2, TR3>(Expression<Func<TExternal, TR1>> var1,
        Expression<Func<TExternal, TR2>> var2, Func<TR1, TR2, TR3, TR3> valueFunc,
        Expression<Func<TDomain, TR3>> update)
    {
        if (var1.Body is not MemberExpression fromExpression1)
            throw new ArgumentException($"The from expression must be a member expression {var1.Body}");

        if (var2.Body is not MemberExpression fromExpression2)
            throw new ArgumentException($"The from expression must be a member expression {var2.Body}");

        if (update.Body is not MemberExpression toExpression)
            throw new ArgumentException($"The from expression must be a member expression {update.Body}");

        // Runs when either source field is selected; both sources and the target's current value
        // are then read, and valueFunc's result replaces that current value.
        if (fromColumn.Contains(fromExpression1.Member.Name) || fromColumn.Contains(fromExpression2.Member.Name))
        {
            var f1 = var1.Compile();
            var f2 = var2.Compile();
            var f3 = update.Compile();

            var f1Value = f1.Invoke(from);
            var f2Value = f2.Invoke(from);
            var f3Value = f3.Invoke(to);
            var updateExpression = update.ToSetter();
            columns.Add(toExpression.Member.Name);
            updateExpression.Invoke(to, valueFunc.Invoke(f1Value, f2Value, f3Value));
        }

        return this;
    }
}
