using MQTTnet.Protocol;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public class MqttConnectionConnectedEventArgs : EventArgs
{
    public readonly CancellationToken CancellationToken;

    public MqttConnectionConnectedEventArgs(CancellationToken cancellationToken)
    {
        CancellationToken = cancellationToken;
    }
}

public class MqttConnectionDisconnectedEventArgs : EventArgs
{
    public readonly CancellationToken CancellationToken;
    public readonly bool Terminated;

    public MqttConnectionDisconnectedEventArgs(bool terminated, CancellationToken cancellationToken)
    {
        Terminated = terminated;
        CancellationToken = cancellationToken;
    }
}

public class MqttConnectionMessageReceivedEventArgs : EventArgs
{
    public readonly string Payload;
    public readonly string Topic;

    public MqttConnectionMessageReceivedEventArgs(string topic, string payload)
    {
        Topic = topic;
        Payload = payload;
    }
}
