/*
 * One state of the MQTT scanner state machine; MqttScannerContext passes Connect and Disconnect to
 * whichever state is current.
 */
using Zalbelia.DataStructure.StateMachine;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public interface IMqttScannerState : IState<IMqttScannerState>
{
    Task Connect(CancellationToken cancellationToken);
    Task Disconnect(CancellationToken cancellationToken);
}
