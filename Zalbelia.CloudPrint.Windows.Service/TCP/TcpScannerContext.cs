/*
 * Drives one TCP scanner through a lock-guarded state machine. Its states are Initialized,
 * Connected, Disconnected and Terminated. Public calls run on the current state through
 * Ctx.Execute. Connection events report transitions through Ctx.Run. After a non-terminated
 * disconnect, the context waits for the retry interval and calls Connect on the current state.
 * Each failed attempt raises another disconnect, so attempts repeat until one succeeds or the
 * token is cancelled. Each received line is passed to the message handler with the scanner's
 * UniversalId.
 */
using Zalbelia.DataStructure;
using Zalbelia.DataStructure.StateMachine;
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public class TcpScannerContext : IScannerContext
{
    private readonly StateMachineLockCtx<ITcpScannerState> Ctx;
    private readonly IRetryStrategy ReconnectRetryStrategy = new RandomIntervalRetry(TimeSpan.FromSeconds(30));
    private readonly ITcpMessageHandler MessageHandler;
    private readonly Scanner Scanner;
    private readonly TcpScannerSharedState SharedState;

    /// <summary>
    ///     Initializes a new instance of the <see cref="TcpScannerContext" /> class.
    /// </summary>
    /// <param name="scanner">The scanner being monitored.</param>
    /// <param name="connection">The tcp connection used to communicate with the scanner.</param>
    /// <param name="messageHandler">The object used for translating messages.</param>
    /// <param name="logger">The logger.</param>
    public TcpScannerContext(Scanner scanner, ITcpConnection connection, ITcpMessageHandler messageHandler, ILogger<ITcpScannerState> logger)
    {
        Scanner = scanner;
        MessageHandler = messageHandler;
        SharedState = new TcpScannerSharedState(connection);
        var initialState = new TcpScannerInitializedState(SharedState);
        Ctx = new StateMachineLockCtx<ITcpScannerState>(initialState, logger);
        // Ctx is assigned here because the initial state was created before Ctx existed. The other
        // state constructors copy SharedState.Ctx, so it must be set before any transition
        // happens.
        initialState.Ctx = Ctx;
        SharedState.Ctx = Ctx;
        SubscribeToConnection(connection);
    }

    /// <summary>
    ///     Gets the current scanner state of the context.
    /// </summary>
    /// <returns>The current state.</returns>
    public async Task<ITcpScannerState> GetState()
    {
        // The lambda captures the current state so it can be returned once Execute completes.
        ITcpScannerState state = null;
        await Ctx.Execute(_state => state = _state);
        return state;
    }
    /// <inheritdoc />
    public Task Connect(CancellationToken cancellationToken)
    {
        return Ctx.Execute(state => state.Connect(cancellationToken));
    }

    /// <inheritdoc />
    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Ctx.Execute(state => state.Disconnect(cancellationToken));
    }

    /// <summary>
    ///     Frees resources used by the context.
    /// </summary>
    public void Dispose()
    {
        Ctx.Dispose();
    }

    private void SubscribeToConnection(ITcpConnection connection)
    {
        // Plain assignment replaces any earlier callbacks, so this context is the connection's
        // only subscriber.
        connection.OnConnected = OnConnected;
        connection.OnDisconnected = OnDisconnected;
        connection.OnMessageReceived = OnMessageReceived;
    }

    private Task OnConnected(TcpConnectionConnectedEventArgs args)
    {
        return Ctx.Run(_ => new StateChanged<ITcpScannerState>(new TcpScannerConnectedState(SharedState)));
    }

    private async Task OnDisconnected(TcpConnectionDisconnectedEventArgs args)
    {
        if (args.Terminated)
        {
            await Ctx.Run(_ => new StateChanged<ITcpScannerState>(new TcpScannerTerminatedState(SharedState)));
            return;
        }

        await Ctx.Run(state =>
        {
            // A repeated disconnect while already in Disconnected changes no state, but the
            // reconnect below still runs.
            if (state is TcpScannerDisconnectedState)
                return new Ignored<ITcpScannerState>();

            return new StateChanged<ITcpScannerState>(new TcpScannerDisconnectedState(SharedState));
        });

        // reconnect
        await Task.Delay(ReconnectRetryStrategy.CalculateTimeout(0), args.CancellationToken);
        await Ctx.Execute(state => state.Connect(args.CancellationToken));
    }
    
    private async Task OnMessageReceived(TcpConnectionMessageReceivedEventArgs args)
    {
        var message = new TcpMessage(Scanner.UniversalId, args.Payload);
        await MessageHandler.Handle(message);
    }
}
