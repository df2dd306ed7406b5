/*
 * An issue outcome that nevertheless exposes a Result value.
 */
namespace Zalbelia.DataStructure;

public interface
    IEntityConflictPartialSuccess<out T, out TCheckingType, TAction> : IEntityConflictIssue<T, TCheckingType, TAction>,
    IEntityConflict<T, TCheckingType, TAction> where TAction : IAction
{
    T Result { get; }
}
