/*
 * A result holding a Value, with Handle overloads that pass it on to a next step, sync or async.
 * That step returns either a plain value or a further result.
 */
using Newtonsoft.Json;

namespace Zalbelia.DataStructure;

#pragma warning disable CA2225

[JsonConverter(typeof(ResultJsonConverter))]
public interface IResultValue<out T> : IResultMonad<T>
{
    T Value { get; }
    
    IResultMonad<TR> Handle<TR>(Func<T, IResultMonad<TR>> func);

    IResultMonad<TR> Handle<TR>(Func<T, TR> func);
    
    Task<IResultMonad<TR>> Handle<TR>(Func<T, Task<TR>> func);
    
    Task<IResultMonad<TR>> Handle<TR>(Func<T, Task<IResultMonad<TR>>> func);
}
