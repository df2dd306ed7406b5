/*
 * State contract for ConcurrentStateMachineCtx. Rejected, Enter and Exit default to doing nothing.
 */
namespace Zalbelia.DataStructure.StateMachine;

public interface IConcurrentState<T> where T : class, IConcurrentState<T>
{
    ConcurrentStateMachineCtx<T> Ctx { get; set; }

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
