/*
 * Provides list-shaped column selections in three kinds: fixed all-false and all-true variants,
 * each with and without an element type, and ColumnArray<T>, which wraps real per-element
 * ColumnObject<T> selections. ColumnArrayExt builds a ColumnArray for an element type known only
 * at run time. It fills a List of ColumnObject<type> and calls the matching constructor through a
 * compiled expression.
 */
using System.Linq.Expressions;

namespace Zalbelia.Utils.ColumnTracker;

public class ColumnArrayEmptyFalse: IColumnArray
{
    public int Count => 0;
}

public class ColumnArrayEmptyTrue : IColumnArray
{
    /// <summary>
    /// Reports a count of 100 although it holds no elements.
    /// </summary>
    public int Count => 100;
}

public class ColumnArrayFalse<T>: IColumnArrayGeneric<T>
{
    public IColumnObjectGeneric<T> Get(int idx)
    {
        return new EmptyColumnObjectFalseGeneric<T>();
    }

    public int Count => 0;
    public IEnumerator<IColumnObjectGeneric<T>> GetEnumerator()
    {
        yield break;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public class ColumnArrayTrue<T>: IColumnArrayGeneric<T>
{
    public IColumnObjectGeneric<T> Get(int idx)
    {
        // Every index yields an all-true element selection, while enumeration yields nothing.
        return new EmptyColumnObjectTrueGeneric<T>();
    }

    public int Count => 100;
    public IEnumerator<IColumnObjectGeneric<T>> GetEnumerator()
    {
        yield break;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public class ColumnArray<T>: IColumnArrayGeneric<T>
{
    public IReadOnlyList<IColumnObjectGeneric<T>> Children { get; }
    
    /// <summary>
    /// The list of concrete ColumnObject&lt;T&gt; is stored as a read-only list of the interface
    /// through covariance, and it is kept by reference.
    /// </summary>
    public ColumnArray(IReadOnlyList<ColumnObject<T>> children)
    {
        Children = children;
    }

    public IColumnObjectGeneric<T> Get(int idx)
    {
        // An index at or past Count returns an all-false selection instead of throwing; for
        // example, Get(3) on two children selects nothing.
        if (idx < Count)
        {
            return Children[idx];
        }
        return new EmptyColumnObjectFalseGeneric<T>();
    }

    public int Count => Children.Count;
    public IEnumerator<IColumnObjectGeneric<T>> GetEnumerator()
    {
        return Children.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}

public static class ColumnArrayExt
{
    public static IColumnValue Create(Type type, IReadOnlyList<IColumnValue> values)
    {
        var genericType = typeof(ColumnObject<>).MakeGenericType(type);
        var list = CreateGenericList(genericType);
        foreach (var value in values)
        {
            // IList.Add on a List of ColumnObject<type> throws for any other kind of IColumnValue,
            // so every value must be a ColumnObject of exactly that element type.
            list.Add(value);
        }
       
        return Create(type, genericType).Invoke(list);
    }
    
    private static Func<System.Collections.IList, IColumnValue> Create(Type type, Type objectType)
    {
        var genericType = typeof(ColumnArray<>).MakeGenericType(type);
        
        var listType = typeof (IReadOnlyList<>).MakeGenericType(objectType);
        
        var listReflection = typeof(System.Collections.IList);
        
        var constructor = genericType.GetConstructor(new[]
        {
            listType
        });
        
        if (constructor == null)
        {
            throw new ArgumentException($"Does not have a valid default constructor {type}", nameof(type));
        }
            
        var list = Expression.Parameter(listReflection, "columnObjects");
            
        var genericObject = Expression.Variable(listType, "genericObject");

        // Compiles a lambda that casts the untyped list to IReadOnlyList<ColumnObject<type>> and
        // passes it to the ColumnArray<type> constructor; the delegate is rebuilt on every Create
        // call and is not cached.
        return Expression.Lambda<Func<System.Collections.IList, IColumnValue>>(
        Expression.Block(
            new[] { genericObject },
            Expression.Assign(genericObject, Expression.Convert(list, listType)),
            Expression.New(constructor, genericObject)
            )
        , list).Compile();

    }

    private static System.Collections.IList CreateGenericList(Type type)
    {
        var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type))!;
        if (list is null)
        {
            throw new ArgumentException($"Does not have a valid default constructor {type}", nameof(type));
        }

        return list;
    }
}
