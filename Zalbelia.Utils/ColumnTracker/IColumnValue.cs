/*
 * Common type of every node in a column tree: ColumnSingle leaves, column objects and column
 * arrays.
 */
namespace Zalbelia.Utils.ColumnTracker;

public interface IColumnValue;
