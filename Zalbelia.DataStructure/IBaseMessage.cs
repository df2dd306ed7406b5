/*
 * A message contract with a type, text and a dictionary of named variable values.
 */
namespace Zalbelia.DataStructure;

public interface IBaseMessage
{
    string Type { get; }
    string Message { get; }
    Dictionary<string, object> MessageVariables { get; }
}
