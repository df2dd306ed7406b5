/*
 * A successful check outcome that exposes the produced Result of type T.
 */
#pragma warning disable CA2225
namespace Zalbelia.DataStructure;

public interface IEntityConflictSuccess<out T, out TCheckingType, TAction> : IEntityConflict<T, TCheckingType, TAction>
    where TAction : IAction
{
    T Result { get; }
}
