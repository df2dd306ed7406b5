/*
 * End state after a terminal disconnect, or after Disconnect from the disconnected state.
 * Disconnect does nothing here, and Connect starts over from Initialized.
 */
using Zalbelia.DataStructure.StateMachine;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerTerminatedState(MqttScannerSharedState sharedState) : IMqttScannerState
{
    private readonly MqttScannerSharedState SharedState = sharedState;

    public StateMachineLockCtx<IMqttScannerState> Ctx { get; set; } = sharedState.Ctx!;

    public async Task Connect(CancellationToken cancellationToken)
    {
        await Ctx.Run((_) => new StateChanged<IMqttScannerState>(new MqttScannerInitializedState(SharedState)));
        // Runs Connect on the Initialized state just set, which opens the connection.
        await Ctx.Execute((state) => state.Connect(cancellationToken));
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
