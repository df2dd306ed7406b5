/*
 * Receives each message from a TCP scanner connection, mirroring IMqttMessageHandler.
 */
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public interface ITcpMessageHandler
{
    Task Handle(TcpMessage message);
}
