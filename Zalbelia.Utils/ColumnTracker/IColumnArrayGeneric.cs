/*
 * Contracts for a tracked list of per-element column selections.
 */
namespace Zalbelia.Utils.ColumnTracker;

public interface IColumnArray: IColumnValue
{
    int Count { get; }
}

public interface IColumnArrayGeneric<T>: IColumnArray, IEnumerable<IColumnObjectGeneric<T>>
{
    IColumnObjectGeneric<T> Get(int idx);
}
