/*
 * Starting state: Connect opens the shared connection and Disconnect does nothing; the move to
 * Connected comes later from the connection's connect callback.
 */
using Zalbelia.DataStructure.StateMachine;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerInitializedState(MqttScannerSharedState sharedState) : IMqttScannerState
{
    private readonly MqttScannerSharedState SharedState = sharedState;

    /// <summary>
    /// Unlike the other states, this one does not read Ctx from SharedState; MqttScannerContext
    /// assigns it right after creating the context.
    /// </summary>
    public StateMachineLockCtx<IMqttScannerState> Ctx { get; set; } = default!;

    public Task Connect(CancellationToken cancellationToken)
    {
        return SharedState.Connection.Connect(cancellationToken);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
