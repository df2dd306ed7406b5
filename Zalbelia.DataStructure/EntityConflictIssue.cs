/*
 * Collects per-field issues found while checking an entity. Issues maps a field key to a
 * ConflictIssues, and every Add or Combine merges into an existing entry for that key instead of
 * replacing it; both change this instance and return it for chaining. EntityConflictIssue holds no
 * result and always converts to a fatal result. EntityConflictIssuePartialSuccess also holds a
 * result and converts to success unless action-required or fatal entries exist. To and
 * SelectOriginal build new instances over the same dictionary and warning list, so later changes
 * made through one show in the other.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalbelia.DataStructure;

public abstract class BaseEntityConflictIssue<T, TCheckingType, TAction> : BaseEntityConflict<T, TCheckingType, TAction>,
    IEntityConflictIssue<T, TCheckingType, TAction>
    where TAction : IAction
{
    public Dictionary<string, ConflictIssues<TAction>> Issues { get; }
    public List<BaseMessage> Warnings { get; }

    public BaseEntityConflictIssue(TCheckingType value, List<BaseMessage> warnings)
    {
        CheckedValue = value;
        Issues = new Dictionary<string, ConflictIssues<TAction>>(4);
        // A null warnings list becomes an empty one, so Combine can always append to it.
        if (warnings == null)
        {
            Warnings = new List<BaseMessage>(0);
        }
        else
        {
            Warnings = warnings;
        }
    }

    /// <summary>
    /// Takes the dictionary and list as given, without null checks, so the new instance shares them
    /// with its source.
    /// </summary>
    protected BaseEntityConflictIssue(TCheckingType value, List<BaseMessage> warnings,
        Dictionary<string, ConflictIssues<TAction>> issues)
    {
        Issues = issues;
        CheckedValue = value;
        Warnings = warnings;
    }

    /// <summary>
    /// Only suggestions and action-required items become errors, each through ToBaseError with its
    /// field key. Union drops duplicates, and the entries' own warnings and fatal conflicts are not
    /// included.
    /// </summary>
    public override IResultMonad<T> ToResult() => Zalbelia.DataStructure.Result.Fatal<T>(
        Issues.SelectMany(val =>
                val.Value.Suggestions.Select(v => v.Action.ToBaseError(val.Key))
                    .Union(
                        val.Value.ActionRequired.Select(v => v.Action.ToBaseError(val.Key))))
            .ToList(),
        Warnings);

    /// <summary>
    /// Builds messages from ShowText instead. For key name and text Required, the second argument
    /// becomes "name: Required", and the parameter dictionary is always empty.
    /// </summary>
    public override IResultMonad<T> ToResultApi() => Zalbelia.DataStructure.Result.Fatal<T>(
        Issues.SelectMany(pair =>
                pair.Value.Suggestions.Select(v =>
                        new BaseMessage(v.Action.ShowText, $"{pair.Key}: {v.Action.ShowText}",
                            new Dictionary<string, object>(0)))
                    .Union(
                        pair.Value.ActionRequired.Select(v => new BaseMessage(v.Action.ShowText,
                            $"{pair.Key}: {v.Action.ShowText}", new Dictionary<string, object>(0)))))
            .ToList(),
        Warnings);

    public IEntityConflictIssue<T, TCheckingType, TAction> Add(string key, ConflictIssues<TAction> conflict)
    {
        // On a duplicate key, the existing entry is merged with the new one, existing first, so
        // nothing already recorded is lost.
        if (Issues.TryGetValue(key, out var existConflict))
        {
            conflict = existConflict.Combine(conflict);
        }

        Issues[key] = conflict;
        return this;
    }

    /// <summary>
    /// Merges another collector's issues key by key and appends its warnings; other may differ in
    /// result and checked types, and is only read.
    /// </summary>
    public IEntityConflictIssue<T, TCheckingType, TAction> Combine<T2, TCheckingType2>(
        IEntityConflictIssue<T2, TCheckingType2, TAction> other)
    {
        foreach (var pair in other.Issues)
        {
            ConflictIssues<TAction> val = pair.Value;
            if (Issues.TryGetValue(pair.Key, out var foundExist))
            {
                val = foundExist.Combine(pair.Value);
            }

            Issues[pair.Key] = val;
        }

        Warnings.AddRange(other.Warnings);
        return this;
    }

    /// <summary>
    /// Returns false for a field with no entry, and true only when its entry holds at least one
    /// fatal conflict.
    /// </summary>
    public bool IsFatal(string fieldIdentifier) => Issues.TryGetValue(fieldIdentifier, out var issue) && issue.IsFatal;

    public IEntityConflictIssue<T, TCheckingType, TAction> Add(CheckValueInfo checkValueInfo,
        IConflict<TAction> issue)
    {
        // A conflict that ToIssue cannot turn into an entry, such as Success, adds nothing.
        if (ToIssue(checkValueInfo, issue, out var conflictIssues))
        {
            return Add(checkValueInfo.Key, conflictIssues);
        }
        return this;
    }

    /// <summary>
    /// Wraps a single conflict into a ConflictIssues for the field, named by ShowName and its
    /// parameters, with the conflict in the one matching list and the others empty. An Issue
    /// already is a ConflictIssues and is used as is. Each cast throws InvalidCastException if the
    /// object's class does not match its Type.
    /// </summary>
    private bool ToIssue(CheckValueInfo checkValueInfo, IConflict<TAction> issue,
        out ConflictIssues<TAction> conflictIssues)
    {
        switch (issue.Type)
        {
            case ConflictType.Issue:
                conflictIssues = (ConflictIssues<TAction>)issue;
                return true;
            case ConflictType.Suggestion:
                conflictIssues = new ConflictIssues<TAction>(checkValueInfo.ShowName,
                    checkValueInfo.ShowNameParameters, Array.Empty<ActionRequired<TAction>>(),
                    Array.Empty<Warning<TAction>>(),
                    new[] { (ISuggestAction<TAction>)issue }, Array.Empty<IConflictFatal>());
                return true;
            case ConflictType.Warning:
                conflictIssues = new ConflictIssues<TAction>(checkValueInfo.ShowName,
                    checkValueInfo.ShowNameParameters, Array.Empty<ActionRequired<TAction>>(),
                    new[] { (Warning<TAction>)issue }, Array.Empty<ISuggestAction<TAction>>(),
                    Array.Empty<IConflictFatal>());
                return true;
            case ConflictType.ActionRequired:
                conflictIssues = new ConflictIssues<TAction>(checkValueInfo.ShowName,
                    checkValueInfo.ShowNameParameters, new[] { (ActionRequired<TAction>)issue },
                    Array.Empty<Warning<TAction>>(), Array.Empty<ISuggestAction<TAction>>(),
                    Array.Empty<IConflictFatal>());
                return true;
            case ConflictType.Fatal:
                conflictIssues = new ConflictIssues<TAction>(checkValueInfo.ShowName,
                    checkValueInfo.ShowNameParameters, Array.Empty<ActionRequired<TAction>>(),
                    Array.Empty<Warning<TAction>>(), Array.Empty<ISuggestAction<TAction>>(),
                    new[] { (IConflictFatal)issue });
                return true;
            default:
                conflictIssues = null;
                return false;
        }
    }
}

public class EntityConflictIssue<T, TCheckingType, TAction> : BaseEntityConflictIssue<T, TCheckingType, TAction>,
    IEntityConflictIssueFatal<T, TCheckingType, TAction>
    where TAction : IAction
{
    public EntityConflictIssue(TCheckingType value, List<BaseMessage> warnings,
        Dictionary<string, ConflictIssues<TAction>> issues) : base(value, warnings, issues)
    {
    }

    public EntityConflictIssue(TCheckingType value, List<BaseMessage> warnings) : base(value, warnings)
    {
    }

    /// <summary>
    /// Re-types the result while keeping the checked value, the warnings and the same issue
    /// dictionary.
    /// </summary>
    public IEntityConflictIssue<TR, TCheckingType, TAction> To<TR>() =>
        new EntityConflictIssue<TR, TCheckingType, TAction>(CheckedValue, Warnings, Issues);

    public override IEntityConflict<T, TNewCheckedType, TAction> SelectOriginal<TNewCheckedType>(
        Func<TCheckingType, TNewCheckedType> func) =>
        new EntityConflictIssue<T, TNewCheckedType, TAction>(func(CheckedValue), Warnings, Issues);

    public override EntityConflictType Type => EntityConflictType.Issue;
}

/// <summary>
/// Holds a result alongside the collected issues; which kinds of issue were added decides whether
/// that result survives ToResult.
/// </summary>
public class
    EntityConflictIssuePartialSuccess<T, TCheckingType, TAction> : BaseEntityConflictIssue<T, TCheckingType, TAction>,
        IEntityConflictPartialSuccess<T, TCheckingType, TAction>
    where TAction : IAction
{
    public EntityConflictIssuePartialSuccess(T result, TCheckingType value, List<BaseMessage> warnings)
        : base(value, warnings)
    {
        Result = result;
    }

    public EntityConflictIssuePartialSuccess(T result, TCheckingType value, List<BaseMessage> warnings,
        Dictionary<string, ConflictIssues<TAction>> issues) : base(value, warnings, issues)
    {
        Result = result;
    }

    public override IEntityConflict<T, TNewCheckingType, TAction> SelectOriginal<TNewCheckingType>(
        Func<TCheckingType, TNewCheckingType> select) =>
        new EntityConflictIssuePartialSuccess<T, TNewCheckingType, TAction>(Result, select(CheckedValue), Warnings,
            Issues);

    public T Result { get; }

    public override IResultMonad<T> ToResult()
    {
        // Built from the ActionRequired lists; suggestions and entry warnings never block the
        // result here.
        var errorsFromActionRequired = Issues.SelectMany(val =>
            val.Value.ActionRequired.Select(v => v.Action.ToBaseError(val.Key)));
        var errorsFromConflictFatal = Issues.Values.SelectMany(val =>
            val.ConflictFatals.SelectMany(v => v.Errors));
        var totalErrors = errorsFromConflictFatal.Union(errorsFromActionRequired).ToList();

        // Example: one entry with one action-required item gives one error and a fatal result.
        // Entries holding only suggestions return Of(Result), and the collected warnings are
        // dropped.
        if (totalErrors.Any())
        {
            // These are lazy queries, enumerated again here. Union removes duplicates, so the list
            // holds the same errors with the action-required ones first.
            return Zalbelia.DataStructure.Result.Fatal<T>(
                errorsFromActionRequired.Union(totalErrors).ToList(), Warnings);
        }

        return Zalbelia.DataStructure.Result.Of(Result);
    }

    public override EntityConflictType Type => EntityConflictType.IssuePartialSuccess;
}
