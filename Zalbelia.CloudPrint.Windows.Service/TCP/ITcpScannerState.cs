/*
 * One state of a TCP scanner state machine, offering Connect and Disconnect like
 * IMqttScannerState.
 */
using Zalbelia.DataStructure.StateMachine;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public interface ITcpScannerState : IState<ITcpScannerState>
{
    Task Connect(CancellationToken cancellationToken);
    Task Disconnect(CancellationToken cancellationToken);
}
