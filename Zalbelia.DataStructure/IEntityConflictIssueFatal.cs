/*
 * An issue outcome that is also fatal; To<TR> re-types it for another result type.
 */
namespace Zalbelia.DataStructure;

public interface
    IEntityConflictIssueFatal<out T, out TCheckingType, TAction> : IEntityConflictIssue<T, TCheckingType, TAction>,
    IEntityConflict<T, TCheckingType, TAction> where TAction : IAction
{
    IEntityConflictIssue<TR, TCheckingType, TAction> To<TR>();
}
