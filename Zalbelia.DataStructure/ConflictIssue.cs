/*
 * Contracts for validation findings: an action that turns itself into a per-field BaseMessage, the
 * kinds of conflict, and conflicts that carry a suggested action or a list of errors.
 */
namespace Zalbelia.DataStructure;

public interface IAction
{
    string Type { get; }
    string ShowText { get; }

    BaseMessage ToBaseError(string field);
}

public enum ConflictType
{
    Success,
    Issue,
    Fatal,
    Suggestion,
    ActionRequired,
    Warning,
}

public interface ISuggestAction<out TAction> : IConflict<TAction> where TAction : IAction
{
    TAction Action { get; }
}

public interface IConflictFatal
{
    IReadOnlyList<BaseMessage> Errors { get; }
}

public interface IConflict<out TAction> where TAction : IAction
{
    ConflictType Type { get; }
}

public interface IConflictIssue;

public interface ISuccess;

public interface IWarning;

public interface ISuggestion;
