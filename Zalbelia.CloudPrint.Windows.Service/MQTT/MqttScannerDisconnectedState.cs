/*
 * State after a non-terminal drop: Connect retries the shared connection, and Disconnect moves
 * straight to Terminated without calling the connection.
 */
using Zalbelia.DataStructure.StateMachine;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerDisconnectedState(MqttScannerSharedState sharedState) : IMqttScannerState
{
    private readonly MqttScannerSharedState SharedState = sharedState;

    /// <summary>
    /// Copies SharedState.Ctx when constructed, so that must already be set.
    /// </summary>
    public StateMachineLockCtx<IMqttScannerState> Ctx { get; set; } = sharedState.Ctx!;

    public Task Connect(CancellationToken cancellationToken)
    {
        return SharedState.Connection.Connect(cancellationToken);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Ctx.Run((_) => new StateChanged<IMqttScannerState>(new MqttScannerTerminatedState(SharedState)));
    }
}
