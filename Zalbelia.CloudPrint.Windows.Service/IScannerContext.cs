/*
 * Connection lifecycle for one scanner; MqttScannerContext implements it by passing both calls to
 * its current state.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service;

public interface IScannerContext
{
    Task Connect(CancellationToken cancellationToken);
    Task Disconnect(CancellationToken cancellationToken);
}
