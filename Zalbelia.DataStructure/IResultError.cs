/*
 * A result with errors and warnings. Because it exposes no Value, To<TNew> can re-type it.
 */
#pragma warning disable CA2225

namespace Zalbelia.DataStructure;

public interface IResultError<out T> : IResultHasWarning<T>, IResultMonad<T>
{
    public List<BaseMessage> Errors { get; }

    IResultError<TNew> To<TNew>();
}
