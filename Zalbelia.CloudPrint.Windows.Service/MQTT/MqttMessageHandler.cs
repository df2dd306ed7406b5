/*
 * Turns each MQTT message into a scanner job by passing its payload and scanner id to the job API;
 * the topic is not used.
 */
using Zalbelia.CloudPrint.Api;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttMessageHandler : IMqttMessageHandler
{
    private readonly ScannerJobApiService ScannerJobApiService;

    public MqttMessageHandler(ScannerJobApiService scannerJobApiService)
    {
        ScannerJobApiService = scannerJobApiService;
    }

    public Task Handle(MqttMessage message)
    {
        // The task is returned without an await, so a failed AddJob shows up for whoever awaits
        // Handle.
        return ScannerJobApiService.AddJob(message.Payload, message.ScannerId);
    }
}
