/*
 * Outcome where the check produced a result but raised warnings. SelectOriginal maps the checked
 * value and keeps the result and warnings, and ToResult yields a warning result that carries both.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalbelia.DataStructure;

public class EntityConflictWarning<T, TCheckingType, TAction> : BaseEntityConflict<T, TCheckingType, TAction>,
    IEntityConflictWarning<T, TCheckingType, TAction>
    where TAction : IAction
{
    public EntityConflictWarning(TCheckingType value, T newResult, IReadOnlyList<BaseMessage> warnings)
    {
        CheckedValue = value;
        Result = newResult;
        Warnings = warnings;
    }

    public IReadOnlyList<BaseMessage> Warnings { get; }
    public override EntityConflictType Type => EntityConflictType.Warning;
    public T Result { get; }

    public override IEntityConflict<T, TNewCheckingType, TAction> SelectOriginal<TNewCheckingType>(
        Func<TCheckingType, TNewCheckingType> select) =>
        new EntityConflictWarning<T, TNewCheckingType, TAction>(select(CheckedValue), Result, Warnings);


    public override IResultMonad<T> ToResult() => Zalbelia.DataStructure.Result.Warning(Result, Warnings.ToList());
}
