using Microsoft.Extensions.Logging.Abstractions;
using Zalbelia.DataStructure.StateMachine;

namespace Zalbelia.CloudPrint.Tests;

public class StateMachineTests
{
    /// <summary>
    /// State for the lock context; Enter logs whether Ctx is already set, so the log proves the
    /// context is assigned before Enter runs.
    /// </summary>
    private class LockState(string name, List<string> log) : IState<LockState>, IDisposable
    {
        public readonly string Name = name;
        public StateMachineLockCtx<LockState> Ctx { get; set; } = null!;
        public void Enter() => log.Add($"enter {Name} with ctx {Ctx is not null}");
        public void Exit() => log.Add($"exit {Name}");
        public void Dispose() => log.Add($"dispose {Name}");
    }

    /// <summary>
    /// State for the concurrent context; Rejected is logged when a change made against this state
    /// is refused.
    /// </summary>
    private class FreeState(string name, List<string> log) : IConcurrentState<FreeState>, IDisposable
    {
        public readonly string Name = name;
        public ConcurrentStateMachineCtx<FreeState> Ctx { get; set; } = null!;
        public void Enter() => log.Add($"enter {Name}");
        public void Exit() => log.Add($"exit {Name}");
        public void Rejected() => log.Add($"rejected {Name}");
        public void Dispose() => log.Add($"dispose {Name}");
    }

    [Fact]
    public async Task LockContextAppliesOnlyStateChangedInOrderAndRunsOneCallAtATime()
    {
        var log = new List<string>();
        using var ctx = new StateMachineLockCtx<LockState>(new LockState("A", log), NullLogger<LockState>.Instance);

        // Ignored and DoAction results must leave the log empty, because only StateChanged moves
        // to a new state.
        await ctx.Run(_ => new Ignored<LockState>());
        await ctx.Run(_ => new DoAction<LockState>());
        // The gate keeps this Run unfinished, so the Action below has to queue behind it.
        var gate = new TaskCompletionSource();
        var slow = ctx.Run(async _ =>
        {
            await gate.Task;
            return (IStateMachineResult<LockState>)new StateChanged<LockState>(new LockState("B", log));
        });
        var waiting = ctx.Action(state => (IActionResult<string>)new ActionResultValue<string>(state.Name));
        // The Action cannot finish while the slow Run still holds the context.
        Assert.False(waiting.IsCompleted);
        gate.SetResult();
        await slow;

        Assert.Equal("B", ((IActionResultValue<string>)await waiting).Result);
        // The old state exits and is disposed before the new one enters, and Ctx is already set
        // when B enters.
        Assert.Equal(["exit A", "dispose A", "enter B with ctx True"], log);
    }

    [Fact]
    public void ConcurrentContextRejectsAChangeMadeAgainstAReplacedState()
    {
        var log = new List<string>();
        var ctx = new ConcurrentStateMachineCtx<FreeState>(new FreeState("A", log), NullLogger<FreeState>.Instance);

        // The inner Run changes A to B while the outer call is still working against A, so the
        // outer's C is stale.
        ctx.Run(_ =>
        {
            ctx.Run(_ => new StateChanged<FreeState>(new FreeState("B", log)));
            return new StateChanged<FreeState>(new FreeState("C", log));
        });
        ctx.Run(_ => new Ignored<FreeState>());

        var current = ctx.Action(state => (IActionResult<string>)new ActionResultValue<string>(state.Name));
        Assert.Equal("B", ((IActionResultValue<string>)current).Result);
        // B stays current, and C gets only Rejected, so it is never entered.
        Assert.Equal(["exit A", "dispose A", "enter B", "rejected C"], log);
    }
}
