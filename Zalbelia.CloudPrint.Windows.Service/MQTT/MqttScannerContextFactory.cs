/*
 * Builds an MqttScannerContext for each scanner, giving each one its own logger typed for
 * IMqttScannerState from the injected factory.
 */
using Microsoft.Extensions.Logging;
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScannerContextFactory(ILoggerFactory loggerFactory)
{
    public MqttScannerContext Create(Scanner scanner, IMqttConnection connection, IMqttMessageHandler messageHandler)
    {
        return new(scanner, connection, messageHandler, loggerFactory.CreateLogger<IMqttScannerState>());
    }
}
