/*
 * A failed check carrying errors and warnings. Because it exposes no result, To<TR> can re-type it
 * for another result type.
 */
#pragma warning disable CA2225

namespace Zalbelia.DataStructure;

public interface IEntityConflictFatal<out T, out TCheckingType, TAction> : IEntityConflict<T, TCheckingType, TAction>
    where TAction : IAction
{
    IReadOnlyList<BaseMessage> Errors { get; }
    IReadOnlyList<BaseMessage> Warnings { get; }

    IEntityConflict<TR, TCheckingType, TAction> To<TR>();
}
