/*
 * Event payloads for an MQTT broker client connecting and disconnecting: the client id, plus the
 * reason text on disconnect, both fixed at construction.
 */
namespace Zalbelia.CloudPrint.Windows.Service;

public class MqttBrokerClientConnectedEventArgs : EventArgs
{
    public readonly string ClientId;

    public MqttBrokerClientConnectedEventArgs(string clientId)
    {
        ClientId = clientId;
    }
}

public class MqttBrokerClientDisconnectedEventArgs : EventArgs
{
    public readonly string ClientId;
    public readonly string Reason;

    public MqttBrokerClientDisconnectedEventArgs(string clientId, string reason)
    {
        ClientId = clientId;
        Reason = reason;
    }
}
