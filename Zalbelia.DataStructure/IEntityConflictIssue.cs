/*
 * A check outcome holding issues grouped by field identifier, plus warnings. Add and Combine
 * return an IEntityConflictIssue so calls can chain, and Combine accepts any result and
 * checked-value types that share TAction.
 */
namespace Zalbelia.DataStructure;

public interface IEntityConflictIssue<out T, out TCheckingType, TAction> : IEntityConflict<T, TCheckingType, TAction>
    where TAction : IAction
{
    Dictionary<string, ConflictIssues<TAction>> Issues { get; }
    List<BaseMessage> Warnings { get; }

    IEntityConflictIssue<T, TCheckingType, TAction> Add(CheckValueInfo checkValueInfo, IConflict<TAction> issue);

    IEntityConflictIssue<T, TCheckingType, TAction> Combine<T2, TCheckingType2>(
        IEntityConflictIssue<T2, TCheckingType2, TAction> other);

    bool IsFatal(string fieldIdentifier);
}
