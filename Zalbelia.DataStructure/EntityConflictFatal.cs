/*
 * Outcome where the check failed with errors and holds no result. SelectOriginal and To carry the
 * errors and warnings through unchanged, and ToResult copies both lists into a fatal result.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalbelia.DataStructure;

public class EntityConflictFatal<T, TCheckingType, TAction> : BaseEntityConflict<T, TCheckingType, TAction>,
    IEntityConflictFatal<T, TCheckingType, TAction>
    where TAction : IAction
{
    public EntityConflictFatal(TCheckingType value, IReadOnlyList<BaseMessage> errors,
        IReadOnlyList<BaseMessage> warnings)
    {
        CheckedValue = value;
        Errors = errors;
        Warnings = warnings;
    }

    public IReadOnlyList<BaseMessage> Errors { get; }
    public IReadOnlyList<BaseMessage> Warnings { get; }
    public override EntityConflictType Type => EntityConflictType.Fatal;

    public override IEntityConflict<T, TNewCheckingType, TAction> SelectOriginal<TNewCheckingType>(
        Func<TCheckingType, TNewCheckingType> select) =>
        new EntityConflictFatal<T, TNewCheckingType, TAction>(select(CheckedValue), Errors, Warnings);

    public override IResultMonad<T> ToResult() => Result.Fatal<T>(Errors.ToList(), Warnings.ToList());

    /// <summary>
    /// Changes only the result type, which is possible because a fatal outcome holds no value of T.
    /// </summary>
    public IEntityConflict<TR, TCheckingType, TAction> To<TR>() =>
        new EntityConflictFatal<TR, TCheckingType, TAction>(CheckedValue, Errors, Warnings);
}
