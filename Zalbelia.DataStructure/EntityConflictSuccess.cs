/*
 * Outcome where the check passed and produced Result; SelectOriginal maps only the checked value
 * and keeps Result, and ToResult wraps Result as a plain success.
 */
namespace Zalbelia.DataStructure;

public class EntityConflictSuccess<T, TCheckingType, TAction> : BaseEntityConflict<T, TCheckingType, TAction>,
    IEntityConflictSuccess<T, TCheckingType, TAction>
    where TAction : IAction
{
    public EntityConflictSuccess(TCheckingType value, T result) 
    {
        CheckedValue = value;
        Result = result;
    }

    public override EntityConflictType Type => EntityConflictType.Success;

    public T Result { get; }

    public override IEntityConflict<T, TNewCheckingType, TAction> SelectOriginal<TNewCheckingType>(
        Func<TCheckingType, TNewCheckingType> select) =>
        new EntityConflictSuccess<T, TNewCheckingType, TAction>(select(CheckedValue), Result);

    /// <summary>
    /// The full namespace is needed because the Result property hides the Result type inside this
    /// class.
    /// </summary>
    public override IResultMonad<T> ToResult() => Zalbelia.DataStructure.Result.Of(Result);
}
