/*
 * State once the connection reports it is up: Connect does nothing, and Disconnect asks the
 * connection to close, leaving the state change to the context's disconnect callback.
 */
using Zalbelia.DataStructure.StateMachine;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerConnectedState(MqttScannerSharedState sharedState) : IMqttScannerState
{
    private readonly MqttScannerSharedState SharedState = sharedState;

    public StateMachineLockCtx<IMqttScannerState> Ctx { get; set; } = sharedState.Ctx!;

    public Task Connect(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return SharedState.Connection.Disconnect(cancellationToken);
    }
}
