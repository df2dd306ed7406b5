/*
 * Base result contract tagged with a ResultType. The attribute routes Newtonsoft.Json
 * serialization through ResultJsonConverter.
 */
using Newtonsoft.Json;

namespace Zalbelia.DataStructure;

public enum ResultType
{
    Success = 0,
    Error = 1,
    Warning = 2,
    Forbidden = 3,
    NotFound = 4,
    Unauthorized = 5,
    Busy = 7
}

#pragma warning disable CA2225

[JsonConverter(typeof(ResultJsonConverter))]
public interface IResultMonad<out T>
{
    ResultType Type { get; }
}
