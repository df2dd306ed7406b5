/*
 * Common base for the outcomes of checking an entity. Each keeps the checked value, reports its
 * kind, can map the checked value through SelectOriginal, and converts to a result; ToResultApi
 * falls back to ToResult unless overridden.
 */
namespace Zalbelia.DataStructure;

public abstract class BaseEntityConflict<T, TCheckingType, TAction> : IEntityConflict<T, TCheckingType, TAction>
    where TAction : IAction
{
    public TCheckingType CheckedValue { get; protected set; } = default;
    public abstract EntityConflictType Type { get; }

    public abstract IEntityConflict<T, TNewCheckingType, TAction> SelectOriginal<TNewCheckingType>(
        Func<TCheckingType, TNewCheckingType> select);

    public virtual IResultMonad<T> ToResultApi() => ToResult();
    public abstract IResultMonad<T> ToResult();
}
