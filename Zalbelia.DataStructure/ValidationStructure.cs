/*
 * Concrete validation conflicts, each reporting its ConflictType: a warning holding an action and
 * its messages, a fatal conflict holding only errors, a suggestion pairing an action with a
 * proposed value, and a required action.
 */
using System.Collections.Generic;

namespace Zalbelia.DataStructure;

public class Warning<TAction>(TAction action, IReadOnlyList<BaseMessage> messages) : IConflict<TAction>, IWarning where TAction : IAction
{
    public TAction Action { get; } = action;

    public IReadOnlyList<BaseMessage> Messages { get; } = messages;

    public ConflictType Type => ConflictType.Warning;
}

/// <summary>
/// Unlike the other conflicts here, this one carries no action, only the errors.
/// </summary>
public class ConflictFatal<TAction>(IReadOnlyList<BaseMessage> errors) : IConflict<TAction>, IConflictFatal where TAction : IAction
{
    public IReadOnlyList<BaseMessage> Errors { get; } = errors;

    public ConflictType Type => ConflictType.Fatal;
}

public class SuggestAction<TAction, TValue>(TAction action, TValue suggestion, string title = null) : ISuggestAction<TAction>, IConflict<TAction>, ISuggestion where TAction : IAction
{
    public TAction Action { get; } = action;
    public TValue Suggestion { get; } = suggestion;

    public ConflictType Type => ConflictType.Suggestion;
}

public class ActionRequired<TAction>(TAction action) : IConflict<TAction> where TAction : IAction
{
    public TAction Action { get; } = action;

    public ConflictType Type => ConflictType.ActionRequired;
}
