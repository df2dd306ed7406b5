/*
 * State contract for StateMachineLockCtx. Rejected, Enter and Exit default to doing nothing.
 */
namespace Zalbelia.DataStructure.StateMachine;

public interface IState<T> where T : class, IState<T>
{
    StateMachineLockCtx<T> Ctx { get; set; }

    void Rejected()
    {
    }

    void Enter()
    {
    }

    void Exit()
    {
    }
}
