/*
 * Lock-free state machine. Each call reads the current state and runs the caller's function on it.
 * Only a StateChanged result is applied, by a compare-and-swap against the state that was read. If
 * another call changed the state in the meantime, the swap fails and the proposed state is told it
 * was rejected. Action and Execute run against the current state without changing it.
 */
using Microsoft.Extensions.Logging;
using Zalbelia.DataStructure.Concurrent;

namespace Zalbelia.DataStructure.StateMachine;

public class ConcurrentStateMachineCtx<TState>(TState initialState, ILogger<TState> logger) : IDisposable
    where TState : class, IConcurrentState<TState>
{
    private TState currentState = initialState;
    public ILogger<TState> Logger = logger;

    public void Run(Func<TState, IStateMachineResult<TState>> func)
    {
        var oldState = Volatile.Read(ref currentState);

        var stateMachineResult = func.Invoke(oldState);

        HandleStateResult(stateMachineResult, oldState);
    }

    public async Task Run(Func<TState, Task<IStateMachineResult<TState>>> func)
    {
        var oldState = Volatile.Read(ref currentState);

        var stateMachineResult = await func.Invoke(oldState);

        HandleStateResult(stateMachineResult, oldState);
    }

    public async Task<IActionResult<TR>> Action<TR>(Func<TState, Task<IActionResult<TR>>> func)
    {
        var oldState = Volatile.Read(ref currentState);

        return await func.Invoke(oldState);
    }

    public IActionResult<TR> Action<TR>(Func<TState, IActionResult<TR>> func)
    {
        var oldState = Volatile.Read(ref currentState);

        return func.Invoke(oldState);
    }

    public void Execute(Action<TState> func)
    {
        var oldState = Volatile.Read(ref currentState);

        func.Invoke(oldState);
    }

    private void HandleStateResult(IStateMachineResult<TState> result, TState oldState)
    {
        if (result is StateChanged<TState> changed)
        {
            // The swap succeeds only if oldState is still current. The function may have run
            // against a state that has since been replaced, but then its result is not applied.
            if (InterlockedNew.CompareExchange(ref currentState, changed.NewState, oldState))
            {
                oldState.Exit();
                if (oldState is IDisposable disposable)
                {
                    // The old state is disposed after its Exit runs, and the new state receives
                    // Ctx before its Enter runs.
                    disposable.Dispose();
                }

                changed.NewState.Ctx = this;
                changed.NewState.Enter();
                Logger.LogDebug("Entering state: {}", changed.NewState.GetType());
            }
            else
            {
                changed.NewState.Rejected();
            }
        }
    }

    public void Dispose()
    {
        // Exit runs on disposal only when the current state is IDisposable.
        if (currentState is IDisposable disposable)
        {
            currentState.Exit();
            disposable.Dispose();
        }
    }
}
