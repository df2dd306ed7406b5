/*
 * Builds ScannerContextCollection instances that share the two context factories and two message
 * handlers injected here once. Each Create call returns a new collection with its own empty
 * scanner cache and context lookup, so collections never see each other's scanners.
 */
using Zalbelia.CloudPrint.Windows.Service.MQTT;
using Zalbelia.CloudPrint.Windows.Service.TCP;

namespace Zalbelia.CloudPrint.Windows.Service;

public class ScannerContextCollectionFactory
{
    private readonly MqttScannerContextFactory MqttScannerContextFactory;
    private readonly TcpScannerContextFactory TcpScannerContextFactory;
    private readonly MqttMessageHandler MqttMessageHandler;
    private readonly TcpMessageHandler TcpMessageHandler;

    public ScannerContextCollectionFactory(MqttScannerContextFactory mqttScannerContextFactory, TcpScannerContextFactory tcpScannerContextFactory, MqttMessageHandler mqttMessageHandler, TcpMessageHandler tcpMessageHandler)
    {
        MqttScannerContextFactory = mqttScannerContextFactory;
        TcpScannerContextFactory = tcpScannerContextFactory;
        MqttMessageHandler = mqttMessageHandler;
        TcpMessageHandler = tcpMessageHandler;
    }

    public ScannerContextCollection Create()
    {
        return new ScannerContextCollection(MqttScannerContextFactory, TcpScannerContextFactory, MqttMessageHandler, TcpMessageHandler);
    }
}
