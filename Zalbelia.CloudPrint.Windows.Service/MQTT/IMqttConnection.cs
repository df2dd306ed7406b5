/*
 * A connection to one MQTT endpoint that reports connects, disconnects and incoming messages
 * through set-only callbacks, all three of which MqttScannerContext assigns in its constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.MQTT;

public interface IMqttConnection
{
    public Func<MqttConnectionConnectedEventArgs, Task> OnConnected { set; }
    public Func<MqttConnectionDisconnectedEventArgs, Task> OnDisconnected { set; }
    public Func<MqttConnectionMessageReceivedEventArgs, Task> OnMessageReceived { set; }

    Task Connect(CancellationToken cancellationToken);
    Task Disconnect(CancellationToken cancellationToken);
    /// <summary>
    /// Sends a plain string; the topic is not a parameter here.
    /// </summary>
    Task Publish(string message, CancellationToken cancellationToken);
}
