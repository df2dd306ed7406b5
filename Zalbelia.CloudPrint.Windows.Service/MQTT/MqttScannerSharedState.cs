/*
 * Holds the connection and the state-machine context shared by every MQTT scanner state; Ctx stays
 * null until MqttScannerContext sets it.
 */
using Zalbelia.DataStructure.StateMachine;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerSharedState(IMqttConnection connection)
{
    public readonly IMqttConnection Connection = connection;
    public StateMachineLockCtx<IMqttScannerState>? Ctx { get; set; }
}
