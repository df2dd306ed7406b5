/*
 * Runs one MQTT scanner through a state machine of initialized, connected, disconnected and
 * terminated states, which all share one connection and one context through
 * MqttScannerSharedState. Public Connect and Disconnect are passed to the current state, while the
 * connection's callbacks move it between states. A connect reports Connected, a terminated
 * disconnect reports Terminated, and any other disconnect reports Disconnected and then tries to
 * reconnect after a delay. Incoming messages are tagged with the scanner's UniversalId and handed
 * to the message handler.
 */
using Microsoft.Extensions.Logging;
using Zalbelia.DataStructure;
using Zalbelia.DataStructure.StateMachine;
using Zalbelia.CloudPrint.Model;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerContext : IScannerContext, IDisposable
{
    private readonly StateMachineLockCtx<IMqttScannerState> Ctx;
    private readonly IMqttMessageHandler MessageHandler;

    private readonly Scanner Scanner;
    private readonly MqttScannerSharedState SharedState;

    private readonly IRetryStrategy ReconnectRetryStrategy = new RandomIntervalRetry(TimeSpan.FromSeconds(30));

    public MqttScannerContext(Scanner scanner, IMqttConnection connection, IMqttMessageHandler messageHandler, ILogger<IMqttScannerState> logger)
    {
        Scanner = scanner;
        MessageHandler = messageHandler;
        SharedState = new(connection);

        // The first state is built before Ctx exists, so its Ctx is set afterwards.
        // SharedState.Ctx must also be set before any later state is created, because those states
        // copy it in their initializers.
        MqttScannerInitializedState state = new(SharedState);
        Ctx = new(state, logger);
        state.Ctx = Ctx;
        SharedState.Ctx = Ctx;

        // The callbacks are assigned last, so none of them can be called before Ctx is ready.
        SubscribeToConnection(connection);
    }

    public async Task<IMqttScannerState> GetState()
    {
        IMqttScannerState? state = null;
        // Reads the current state through the context instead of keeping a separate copy.
        await Ctx.Execute(_state => state = _state);
        return state!;
    }

    private void SubscribeToConnection(IMqttConnection connection)
    {
        connection.OnConnected = OnConnected;
        connection.OnDisconnected = OnDisconnected;
        connection.OnMessageReceived = OnMessageReceived;
    }

    private Task OnConnected(MqttConnectionConnectedEventArgs args)
    {
        return Ctx.Run((_) => new StateChanged<IMqttScannerState>(new MqttScannerConnectedState(SharedState)));
    }

    private async Task OnDisconnected(MqttConnectionDisconnectedEventArgs args)
    {
        if (args.Terminated)
        {
            await Ctx.Run((_) => new StateChanged<IMqttScannerState>(new MqttScannerTerminatedState(SharedState)));
            return;
        }

        await Ctx.Run((state) =>
        {
            // Repeated disconnect reports keep the existing Disconnected state instead of
            // replacing it.
            if (state is MqttScannerDisconnectedState)
                return new Ignored<IMqttScannerState>();

            return new StateChanged<IMqttScannerState>(new MqttScannerDisconnectedState(SharedState));
        });

        // The attempt number is always 0, so the wait does not grow across repeated drops. A
        // cancelled token makes Task.Delay throw, which skips the reconnect.
        await Task.Delay(ReconnectRetryStrategy.CalculateTimeout(0), args.CancellationToken);
        // The reconnect goes through whichever state is current by now: Disconnected reconnects,
        // Connected does nothing, and Terminated re-initializes first.
        await Ctx.Execute(state => state.Connect(args.CancellationToken));
    }

    private async Task OnMessageReceived(MqttConnectionMessageReceivedEventArgs args)
    {
        MqttMessage message = new(Scanner.UniversalId, args.Topic, args.Payload);
        await MessageHandler.Handle(message);
    }

    public Task Connect(CancellationToken cancellationToken)
    {
        return Ctx.Execute((state) => state.Connect(cancellationToken));
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Ctx.Execute((state) => state.Disconnect(cancellationToken));
    }

    public void Dispose()
    {
        // Only the context is disposed; the connection passed in is not.
        Ctx.Dispose();
    }
}
