/*
 * Base of all entity conflict outcomes: the checked value, a type tag, projection of the checked
 * value through SelectOriginal, and conversion to IResultMonad.
 */
#pragma warning disable CA2225
namespace Zalbelia.DataStructure;

public interface IEntityConflict<out T, out TCheckingType, in TAction> where TAction : IAction
{
    TCheckingType CheckedValue { get; }
    EntityConflictType Type { get; }

    IEntityConflict<T, TNewCheckingType, TAction> SelectOriginal<TNewCheckingType>(Func<TCheckingType, TNewCheckingType> select);

    IResultMonad<T> ToResult();
    IResultMonad<T> ToResultApi();
}
