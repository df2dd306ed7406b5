/*
 * Wraps a single column name, fixed at construction, as an IColumnValue.
 */
namespace Zalbelia.Utils.ColumnTracker
{
    public class ColumnSingle : IColumnValue
    {
        public string Name { get; }

        public ColumnSingle(string name)
        {
            // Stored as given, with no null or empty check.
            Name = name;
        }
    }
}
