/*
 * Receives each message from an MQTT scanner connection, already tagged with the scanner's id.
 */
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public interface IMqttMessageHandler
{
    Task Handle(MqttMessage message);
}
