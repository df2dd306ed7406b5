/*
 * A result contract that exposes a mutable list of warnings.
 */
#pragma warning disable CA2225

namespace Zalbelia.DataStructure;

public interface IResultHasWarning<out T> : IResultMonad<T>
{
    public List<BaseMessage> Warnings { get; }
}
