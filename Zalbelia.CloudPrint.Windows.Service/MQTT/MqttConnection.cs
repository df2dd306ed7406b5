/*
 * Wraps one MQTTnet client per scanner, connecting to the scanner's broker address and port under
 * its client id with a clean session. Each time the client connects, it subscribes to the scanner
 * topic at least-once and then calls OnConnected. Each disconnect calls OnDisconnected, and each
 * incoming message reaches OnMessageReceived as its topic and UTF-8 text. The tokens given to
 * Connect and Disconnect are kept in fields and passed on by those event handlers, so the handlers
 * see the token of the latest Connect or Disconnect call.
 */
using MQTTnet;
using MQTTnet.Adapter;
using MQTTnet.Diagnostics.Logger;
using MQTTnet.Implementations;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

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
    /// <summary>
    /// True only when the disconnect reason is AdministrativeAction, the same reason Disconnect
    /// passes in its options.
    /// </summary>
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

public class MqttConnection : IMqttConnection
{
    private readonly MqttClient Client;
    private readonly MqttClientOptions ClientConnectOptions;
    private readonly MqttClientDisconnectOptions ClientDisconnectOptions;
    private readonly MqttTopicFilter TopicFilter;
    private readonly MqttScanner Scanner;

    private CancellationToken ConnectCancellationToken;
    /// <summary>
    /// Stays default when the connection drops without a Disconnect call, so OnDisconnected then
    /// gets a token that never cancels.
    /// </summary>
    private CancellationToken DisconnectCancellationToken;

    /// <summary>
    /// These default to completed no-op handlers so the events need no null check, and setting one
    /// to null makes its event throw.
    /// </summary>
    public Func<MqttConnectionConnectedEventArgs, Task> OnConnected { get; set; } = (_) => Task.CompletedTask;
    public Func<MqttConnectionDisconnectedEventArgs, Task> OnDisconnected { get; set; } = (_) => Task.CompletedTask;
    public Func<MqttConnectionMessageReceivedEventArgs, Task> OnMessageReceived { get; set; } = (_) => Task.CompletedTask;

    public MqttConnection(MqttScanner scanner)
    {
        Scanner = scanner;
        TopicFilter = CreateTopicFilter(scanner);
        Client = CreateClient(scanner);
        ClientConnectOptions = CreateClientConnectOptions(scanner);
        ClientDisconnectOptions = CreateClientDisconnectOptions();
    }

    private static MqttTopicFilter CreateTopicFilter(MqttScanner scanner)
    {
        return new MqttTopicFilter
        {
            Topic = scanner.Topic,
            QualityOfServiceLevel = MqttQualityOfServiceLevel.AtLeastOnce
        };
    }

    private MqttClient CreateClient(MqttScanner scanner)
    {
        // MqttNetNullLogger discards the client's internal logging.
        MqttClient client = new(new MqttClientAdapterFactory(), new MqttNetNullLogger());

        client.ConnectedAsync += async (_) =>
        {
            // This runs on every connect, reconnects included: with a clean session the broker
            // drops subscriptions when the connection ends, so they have to be renewed.
            await client.SubscribeAsync(TopicFilter, ConnectCancellationToken);
            await OnConnected.Invoke(new(ConnectCancellationToken));
        };

        client.DisconnectedAsync += async (args) =>
        {
            if (client.IsConnected)
                await client.UnsubscribeAsync(scanner.Topic, ConnectCancellationToken);
            await OnDisconnected.Invoke(new(args.Reason == MqttClientDisconnectReason.AdministrativeAction, DisconnectCancellationToken));
        };

        // Payload bytes are decoded as UTF-8, so invalid sequences become replacement characters
        // rather than raising an error, and an empty payload gives an empty string.
        client.ApplicationMessageReceivedAsync += (args) => OnMessageReceived.Invoke(new(args.ApplicationMessage.Topic, Encoding.UTF8.GetString(args.ApplicationMessage.Payload)));

        return client;
    }

    private static MqttClientOptions CreateClientConnectOptions(MqttScanner scanner)
    {
        return new MqttClientOptionsBuilder()
            .WithClientId(scanner.ClientId)
            .WithTcpServer(scanner.BrokerIP, scanner.BrokerPort, AddressFamily.Unspecified)
            .WithCleanSession()
            .Build();
    }

    private static MqttClientDisconnectOptions CreateClientDisconnectOptions()
    {
        return new MqttClientDisconnectOptionsBuilder()
            .WithReason(MqttClientDisconnectOptionsReason.AdministrativeAction)
            .Build();
    }

    public Task Connect(CancellationToken cancellationToken)
    {
        ConnectCancellationToken = cancellationToken;
        return Client.ConnectAsync(ClientConnectOptions, cancellationToken);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        DisconnectCancellationToken = cancellationToken;
        return Client.DisconnectAsync(ClientDisconnectOptions, cancellationToken);
    }

    public Task Publish(string message, CancellationToken cancellationToken)
    {
        // Publishes to the same topic the connection subscribes to, at least once and not
        // retained, so the broker keeps no copy for later subscribers.
        return Client.PublishStringAsync(Scanner.Topic, message, MqttQualityOfServiceLevel.AtLeastOnce, false, cancellationToken);
    }
}
