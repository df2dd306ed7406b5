/*
 * Conflict that marks a passed check; because its type is Success, ToIssue records nothing for it.
 */
namespace Zalbelia.DataStructure;

public class Success<TAction> : IConflict<TAction>, ISuccess
    where TAction : IAction
{
    public ConflictType Type => ConflictType.Success;
}
