/*
 * Provides fixed-answer column selections: the True variants report every field as selected and
 * the False variants report none, so a caller can descend into an unrestricted or absent subtree
 * and keep querying. The generic variants add the expression-based queries and keep the same
 * answer when descending into children.
 */
using System.Linq.Expressions;

namespace Zalbelia.Utils.ColumnTracker;

public class EmptyColumnObjectTrue : IColumnObject
{
    public bool Contains(string field)
    {
        return true;
    }

    public bool HasColumn()
    {
        return true;
    }

    public IColumnObject WithChild(string fieldName)
    {
        // Descending returns the same instance, so the all-true answer holds at every depth.
        return this;
    }

    public IColumnArray WithChildren(string fieldName)
    {
        // The untyped list form reports a count of 100 through ColumnArrayEmptyTrue.
        return new ColumnArrayEmptyTrue();
    }
}

public class EmptyColumnObjectFalse : IColumnObject
{
    public bool Contains(string field)
    {
        return false;
    }

    public bool HasColumn()
    {
        return false;
    }

    public IColumnObject WithChild(string fieldName)
    {
        return this;
    }

    public IColumnArray WithChildren(string fieldName)
    {
        return new ColumnArrayEmptyFalse();
    }
}

public class EmptyColumnObjectTrueGeneric<T> : EmptyColumnObjectTrue, IColumnObjectGeneric<T>
{
    public void RemoveColumn<TR>(Expression<Func<T, TR>> column)
    {
    }

    public bool Contains<TR>(Expression<Func<T, TR>> field)
    {
        return true;
    }

    public bool Any<TR>(params Expression<Func<T, TR>>[] fields)
    {
        return true;
    }

    public IColumnObjectGeneric<TR> WithChild<TR>(Expression<Func<T, TR>> field) where TR : class
    {
        return new EmptyColumnObjectTrueGeneric<TR>();
    }

    public IColumnArrayGeneric<TR> WithChildren<TR>(Expression<Func<T, IEnumerable<TR>>> field)
    {
        // Every element of the list is fully selected, as the untyped form reports through
        // ColumnArrayEmptyTrue.
        return new ColumnArrayTrue<TR>();
    }

    public IColumnObjectGeneric<T> WhenColumn<TR>(Expression<Func<T, TR>> field, Action myAction)
    {
        // The action always runs, because every column counts as selected.
        myAction();
        return this;
    }
}

public class EmptyColumnObjectFalseGeneric<T> : EmptyColumnObjectFalse, IColumnObjectGeneric<T>
{
    public void RemoveColumn<TR>(Expression<Func<T, TR>> column)
    {
    }

    public bool Contains<TR>(Expression<Func<T, TR>> field)
    {
        return false;
    }

    public bool Any<TR>(params Expression<Func<T, TR>>[] fields)
    {
        return false;
    }

    public IColumnObjectGeneric<TR> WithChild<TR>(Expression<Func<T, TR>> field) where TR : class
    {
        return new EmptyColumnObjectFalseGeneric<TR>();
    }

    public IColumnArrayGeneric<TR> WithChildren<TR>(Expression<Func<T, IEnumerable<TR>>> field)
    {
        return new ColumnArray<TR>(Array.Empty<ColumnObject<TR>>());
    }

    public IColumnObjectGeneric<T> WhenColumn<TR>(Expression<Func<T, TR>> field, Action myAction)
    {
        // The action never runs.
        return this;
    }
}
