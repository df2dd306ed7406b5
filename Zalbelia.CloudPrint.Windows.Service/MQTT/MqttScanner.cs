/*
 * Connection settings for one MQTT scanner, built by MqttScannerAdapter: the client id, the topic,
 * and the broker address and port, all fixed once the object is constructed.
 */
namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttScanner(string clientId, string topic, string brokerIp, int brokerPort)
{
    public readonly string ClientId = clientId;
    public readonly string Topic = topic;
    public readonly string BrokerIP = brokerIp;
    public readonly int BrokerPort = brokerPort;
}
