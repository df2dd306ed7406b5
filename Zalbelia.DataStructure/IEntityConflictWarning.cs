/*
 * A success that also carries warnings, plus EntityConflictType, the tag every entity conflict
 * reports through its Type property.
 */
namespace Zalbelia.DataStructure;

public interface IEntityConflictWarning<out T, out TCheckingType, TAction>
    : IEntityConflictSuccess<T, TCheckingType, TAction>, IEntityConflict<T, TCheckingType, TAction>
    where TAction : IAction
{
    IReadOnlyList<BaseMessage> Warnings { get; }
}

public enum EntityConflictType
{
    Success,
    Issue,
    Fatal,
    Warning,
    IssuePartialSuccess
}
