/*
 * Defines the handler that turns scanner lines into scanner jobs, along with the states of the TCP
 * scanner state machine. The transitions are: Initialized.Connect opens the connection, and
 * Connected.Disconnect closes it, which leads to Terminated through the connection's terminated
 * event. Disconnected.Disconnect moves straight to Terminated. Terminated.Connect goes back to
 * Initialized and connects from there. Connect while Connected, and Disconnect while Initialized
 * or Terminated, do nothing. All states share one TcpScannerSharedState for the connection and the
 * context.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.DataStructure.StateMachine;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public class TcpMessageHandler : ITcpMessageHandler
{
    private readonly ScannerJobApiService ScannerJobApiService;
    public TcpMessageHandler(ScannerJobApiService scannerJobApiService)
    {
        ScannerJobApiService = scannerJobApiService;
    }

    public Task Handle(TcpMessage message)
    {
        // Each line the scanner sends becomes one job, added for the scanner that sent it.
        return ScannerJobApiService.AddJob(message.Payload, message.ScannerId);
    }
}

public class TcpMessage
{
    public readonly Guid ScannerId;
    public readonly string Payload;

    public TcpMessage(Guid scannerId, string payload)
    {
        ScannerId = scannerId;
        Payload = payload;
    }
}

public class TcpScannerConnectedState : ITcpScannerState
{
    private readonly TcpScannerSharedState SharedState;

    public TcpScannerConnectedState(TcpScannerSharedState sharedState)
    {
        SharedState = sharedState;
        Ctx = SharedState.Ctx;
    }

    public StateMachineLockCtx<ITcpScannerState> Ctx { get; set; }

    public Task Connect(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        // The connection raises a terminated disconnect, and the context then moves to Terminated.
        return SharedState.Connection.Disconnect(cancellationToken);
    }
}

public class TcpScannerDisconnectedState : ITcpScannerState
{
    private readonly TcpScannerSharedState SharedState;

    public TcpScannerDisconnectedState(TcpScannerSharedState sharedState)
    {
        SharedState = sharedState;
        Ctx = SharedState.Ctx;
    }

    public StateMachineLockCtx<ITcpScannerState> Ctx { get; set; }

    public Task Connect(CancellationToken cancellationToken)
    {
        return SharedState.Connection.Connect(cancellationToken);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        // The read loop has already ended in this state, so no connection call is needed before
        // Terminated.
        return Ctx.Run(_ => new StateChanged<ITcpScannerState>(new TcpScannerTerminatedState(SharedState)));
    }
}

public class TcpScannerInitializedState : ITcpScannerState
{
    private readonly TcpScannerSharedState SharedState;

    public TcpScannerInitializedState(TcpScannerSharedState sharedState)
    {
        SharedState = sharedState;
    }

    public StateMachineLockCtx<ITcpScannerState> Ctx { get; set; }

    public Task Connect(CancellationToken cancellationToken)
    {
        return SharedState.Connection.Connect(cancellationToken);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}

/// <summary>
/// Created before the state machine. Its Ctx is assigned afterwards and is copied by every state
/// constructed later.
/// </summary>
public class TcpScannerSharedState
{
    public readonly ITcpConnection Connection;

    public TcpScannerSharedState(ITcpConnection connection)
    {
        Connection = connection;
    }

    public StateMachineLockCtx<ITcpScannerState> Ctx { get; set; }
}

public class TcpScannerTerminatedState : ITcpScannerState
{
    private readonly TcpScannerSharedState SharedState;

    public TcpScannerTerminatedState(TcpScannerSharedState sharedState)
    {
        SharedState = sharedState;
        Ctx = sharedState.Ctx;
    }

    public StateMachineLockCtx<ITcpScannerState> Ctx { get; set; }

    public async Task Connect(CancellationToken cancellationToken)
    {
        // The Connect call runs on the Initialized state just set, and that state opens the
        // connection.
        await Ctx.Run(_ => new StateChanged<ITcpScannerState>(new TcpScannerInitializedState(SharedState)));
        await Ctx.Execute(state => state.Connect(cancellationToken));
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
