/*
 * Groups everything raised for one field: action-required items, warnings, suggestions and fatal
 * conflicts, plus a display name with its parameters. Combine and each Add build a new instance
 * from the current lists rather than changing this one. IsFatal depends only on the fatal list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalbelia.DataStructure;

public class ConflictIssues<TAction> : IConflict<TAction>, IConflictIssue
    where TAction : IAction
{
    public string ShowName { get; }
    /// <summary>
    /// The constructor always overwrites this initial empty dictionary with its argument.
    /// </summary>
    public Dictionary<string, object> ShowNameParameters { get; } = new(0);
    public IReadOnlyList<ActionRequired<TAction>> ActionRequired { get; }
    public IReadOnlyList<Warning<TAction>> Warnings { get; }
    public IReadOnlyList<ISuggestAction<TAction>> Suggestions { get; }
    public IReadOnlyList<IConflictFatal> ConflictFatals { get; }

    public bool IsFatal => ConflictFatals.Any();

    public ConflictIssues(string showName, Dictionary<string, object> showNameParameters,
        IReadOnlyList<ActionRequired<TAction>> actionRequired, IReadOnlyList<Warning<TAction>> warnings,
        IReadOnlyList<ISuggestAction<TAction>> suggestions, IReadOnlyList<IConflictFatal> conflictFatals)
    {
        ShowName = showName;
        ShowNameParameters = showNameParameters;
        ActionRequired = actionRequired;
        Warnings = warnings;
        Suggestions = suggestions;
        ConflictFatals = conflictFatals;
    }

    /// <summary>
    /// The merged entry keeps this instance's ShowName and parameters and drops those of actions,
    /// so the first entry recorded for a key names it.
    /// </summary>
    public ConflictIssues<TAction> Combine(ConflictIssues<TAction> actions) =>
        new(ShowName, ShowNameParameters,
            ActionRequired.SafeCombine(actions.ActionRequired),
            Warnings.SafeCombine(actions.Warnings), Suggestions.SafeCombine(actions.Suggestions),
            ConflictFatals.SafeCombine(actions.ConflictFatals));

    public ConflictIssues<TAction> Add(ActionRequired<TAction> action) =>
        new(ShowName, ShowNameParameters,
            ActionRequired.AddSafe(action),
            Warnings, Suggestions,
            ConflictFatals);

    public ConflictIssues<TAction> Add(Warning<TAction> action) =>
        new(ShowName, ShowNameParameters, ActionRequired,
            Warnings.AddSafe(action), Suggestions,
            ConflictFatals);

    public ConflictIssues<TAction> Add(ISuggestAction<TAction> action) =>
        new(ShowName, ShowNameParameters, ActionRequired,
            Warnings, Suggestions.AddSafe(action),
            ConflictFatals);

    public ConflictIssues<TAction> Add(IConflictFatal action) =>
        new(ShowName, ShowNameParameters, ActionRequired,
            Warnings, Suggestions,
            ConflictFatals.AddSafe(action));

    /// <summary>
    /// Always Issue, which is what lets ToIssue cast such a conflict straight back to
    /// ConflictIssues.
    /// </summary>
    public ConflictType Type => ConflictType.Issue;
}
