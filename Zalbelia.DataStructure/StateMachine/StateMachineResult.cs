/*
 * Outcomes a state function returns. Only StateChanged, which carries the next state, makes either
 * context switch states.
 */
namespace Zalbelia.DataStructure.StateMachine;

public class Ignored<TState> : IStateMachineResult<TState>
{
}

public class StateChanged<TState>(TState newState) : IStateMachineResult<TState>
{
    public TState NewState { get; } = newState;
}

public class DoAction<TState> : IStateMachineResult<TState>;

public interface IStateMachineResult<TState>;
