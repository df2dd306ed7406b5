/*
 * State machine that lets only one call run at a time, using a one-slot semaphore. The caller's
 * function runs against the current state while no other call can run. A StateChanged result
 * replaces the state before the semaphore is released. Action returns a value and Execute runs
 * code, and neither changes the state. Ignored and DoAction results leave the state as it is.
 */
using Microsoft.Extensions.Logging;

namespace Zalbelia.DataStructure.StateMachine;

public class StateMachineLockCtx<TState>(TState initialState, ILogger<TState> logger) : IDisposable
    where TState : class, IState<TState>
{
    private TState currentState = initialState;
    /// <summary>
    /// Not reentrant: a function that calls back into the same context waits for the slot it
    /// already holds and never completes.
    /// </summary>
    private readonly SemaphoreSlim semaphoreSlim = new(1, 1);
    public readonly ILogger<TState> Logger = logger;

    public async Task Run(Func<TState, IStateMachineResult<TState>> func)
    {
        try
        {
            await semaphoreSlim.WaitAsync();
            var oldState = currentState;

            var stateMachineResult = func.Invoke(oldState);

            HandleStateResult(stateMachineResult, oldState);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public async Task Run(Func<TState, Task<IStateMachineResult<TState>>> func)
    {
        try
        {
            await semaphoreSlim.WaitAsync();
            var oldState = currentState;

            // The slot stays held across this await, so no other transition can happen between
            // reading oldState and applying the result.
            var stateMachineResult = await func.Invoke(oldState);

            HandleStateResult(stateMachineResult, oldState);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public async Task<IActionResult<TR>> Action<TR>(Func<TState, Task<IActionResult<TR>>> func)
    {
        try
        {
            await semaphoreSlim.WaitAsync();
            var oldState = currentState;

            return await func.Invoke(oldState);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public async Task<IActionResult<TR>> Action<TR>(Func<TState, IActionResult<TR>> func)
    {
        try
        {
            await semaphoreSlim.WaitAsync();
            var oldState = currentState;

            return func.Invoke(oldState);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    public async Task Execute(Action<TState> func)
    {
        try
        {
            await semaphoreSlim.WaitAsync();
            var oldState = currentState;

            func.Invoke(oldState);
        }
        finally
        {
            semaphoreSlim.Release();
        }
    }

    private void HandleStateResult(IStateMachineResult<TState> result, TState oldState)
    {
        if (result is StateChanged<TState> changed)
        {
            // The state is assigned before the old state is exited and disposed, so the new state
            // is already current while those run. No compare is needed because the semaphore is
            // held.
            currentState = changed.NewState;
            oldState.Exit();
            if (oldState is IDisposable disposable)
            {
                disposable.Dispose();
            }

            changed.NewState.Ctx = this;
            changed.NewState.Enter();
            Logger.LogDebug("Entering state: {}", changed.NewState.GetType());
        }
    }

    public void Dispose()
    {
        // Exit runs on disposal only when the current state is IDisposable. The semaphore is not
        // taken here.
        if (currentState is IDisposable disposable)
        {
            currentState.Exit();
            disposable.Dispose();
        }
    }
}
