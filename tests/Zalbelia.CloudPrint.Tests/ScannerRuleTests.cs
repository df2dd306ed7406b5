/*
 * Tests scanner rules without devices. Two fakes each implement both a connection and a message
 * handler, and each is passed to a context in both roles. A test can then raise the connection
 * callbacks the context has set and read the messages the context handed on. This walks the TCP
 * and MQTT state machines through connect, lost connection, disconnect and reconnect. The
 * remaining tests cover ScannerCollection diffing, the MQTT broker's client whitelist and the
 * conversion of a Scanner into MQTT settings.
 */
using Microsoft.Extensions.Logging.Abstractions;
using MQTTnet;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Windows.Service;
using Zalbelia.CloudPrint.Windows.Service.MQTT;
using Zalbelia.CloudPrint.Windows.Service.TCP;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class ScannerRuleTests
{
    /// <summary>
    /// Connect only counts calls, Handle records messages, and Disconnect raises OnDisconnected
    /// with true, whereas the tests raise false themselves for a lost connection.
    /// </summary>
    private class FakeTcpConnection : ITcpConnection, ITcpMessageHandler
    {
        public Func<TcpConnectionConnectedEventArgs, Task> OnConnected { get; set; } = _ => Task.CompletedTask;
        public Func<TcpConnectionDisconnectedEventArgs, Task> OnDisconnected { get; set; } = _ => Task.CompletedTask;
        public Func<TcpConnectionMessageReceivedEventArgs, Task> OnMessageReceived { get; set; } = _ => Task.CompletedTask;
        public int Connects;
        public readonly List<TcpMessage> Messages = [];

        public Task Connect(CancellationToken cancellationToken) => Task.FromResult(++Connects);

        public Task Disconnect(CancellationToken cancellationToken) => OnDisconnected(new(true, cancellationToken));

        public Task Handle(TcpMessage message)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }
    }

    private class FakeMqttConnection : IMqttConnection, IMqttMessageHandler
    {
        public Func<MqttConnectionConnectedEventArgs, Task> OnConnected { get; set; } = _ => Task.CompletedTask;
        public Func<MqttConnectionDisconnectedEventArgs, Task> OnDisconnected { get; set; } = _ => Task.CompletedTask;
        public Func<MqttConnectionMessageReceivedEventArgs, Task> OnMessageReceived { get; set; } = _ => Task.CompletedTask;
        public int Connects;
        public readonly List<MqttMessage> Messages = [];

        public Task Connect(CancellationToken cancellationToken) => Task.FromResult(++Connects);

        public Task Disconnect(CancellationToken cancellationToken) => OnDisconnected(new(true, cancellationToken));

        public Task Publish(string message, CancellationToken cancellationToken) => Task.CompletedTask;

        public Task Handle(MqttMessage message)
        {
            Messages.Add(message);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Polls the context's state until it is of type T, passing 5 to Eventually.
    /// </summary>
    private static void WaitForState<T>(Func<Task<object>> state) =>
        Eventually(() => state().Result is T, typeof(T).Name, 5);

    [Fact]
    public async Task TcpStateMachineFollowsConnectDisconnectAndALostConnection()
    {
        var connection = new FakeTcpConnection();
        var scanner = new Scanner { UniversalId = Guid.NewGuid() };
        // The fake is passed twice, as the connection and as the message handler.
        var context = new TcpScannerContext(scanner, connection, connection, NullLogger<ITcpScannerState>.Instance);
        Func<Task<object>> state = async () => await context.GetState();

        await context.Connect(CancellationToken.None);
        Assert.Equal(1, connection.Connects);
        // After Connect the state stays Initialized until the connection reports it is connected.
        Assert.IsType<TcpScannerInitializedState>(await context.GetState());
        await connection.OnConnected(new(CancellationToken.None));
        Assert.IsType<TcpScannerConnectedState>(await context.GetState());
        await connection.OnMessageReceived(new("CODE"));
        // The received payload is handed on tagged with the scanner's id.
        Assert.Equal((scanner.UniversalId, "CODE"), (connection.Messages[0].ScannerId, connection.Messages[0].Payload));

        // Not awaited, so the state change is checked by polling.
        _ = connection.OnDisconnected(new(false, CancellationToken.None));
        WaitForState<TcpScannerDisconnectedState>(state);
        // From Disconnected, Disconnect leads to Terminated, and Connect from Terminated connects
        // again and returns to Initialized.
        await context.Disconnect(CancellationToken.None);
        WaitForState<TcpScannerTerminatedState>(state);
        await context.Connect(CancellationToken.None);
        Eventually(() => connection.Connects == 2, "a new connect from the terminated state", 5);
        Assert.IsType<TcpScannerInitializedState>(await context.GetState());
    }

    [Fact]
    public async Task MqttStateMachineFollowsConnectDisconnectAndALostConnection()
    {
        var connection = new FakeMqttConnection();
        var scanner = new Scanner { UniversalId = Guid.NewGuid() };
        var context = new MqttScannerContext(scanner, connection, connection, NullLogger<IMqttScannerState>.Instance);
        Func<Task<object>> state = async () => await context.GetState();

        await context.Connect(CancellationToken.None);
        Assert.Equal(1, connection.Connects);
        await connection.OnConnected(new(CancellationToken.None));
        Assert.IsType<MqttScannerConnectedState>(await context.GetState());
        await connection.OnMessageReceived(new("scan/a", "CODE"));
        Assert.Equal((scanner.UniversalId, "scan/a", "CODE"),
            (connection.Messages[0].ScannerId, connection.Messages[0].Topic, connection.Messages[0].Payload));

        // Here the disconnect comes from Connected; after the reconnect, a lost connection leads
        // to Disconnected.
        await context.Disconnect(CancellationToken.None);
        WaitForState<MqttScannerTerminatedState>(state);
        await context.Connect(CancellationToken.None);
        Eventually(() => connection.Connects == 2, "a new connect from the terminated state", 5);
        _ = connection.OnDisconnected(new(false, CancellationToken.None));
        WaitForState<MqttScannerDisconnectedState>(state);
    }

    [Fact]
    public void ScannerCollectionFindsAddedRemovedAndChangedScanners()
    {
        var collection = new ScannerCollection();
        Scanner Make(Guid id, int port, string name = "s") => new() { UniversalId = id, Port = port, Name = name };
        var (a, b, c) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

        // The first update reports both scanners as added.
        collection.Update([Make(a, 1), Make(b, 1)], out var added, out var removed, out var changed);
        Assert.Equal([a, b], added.Select(s => s.UniversalId));
        Assert.Empty(removed);
        Assert.Empty(changed);

        // Only a, whose port changed, counts as changed; b's new name does not, and c is new.
        collection.Update([Make(a, 2), Make(b, 1, "renamed"), Make(c, 1)], out added, out removed, out changed);
        Assert.Equal([c], added.Select(s => s.UniversalId));
        Assert.Empty(removed);
        Assert.Equal([a], changed.Select(s => s.UniversalId));

        collection.Update([Make(c, 1)], out added, out removed, out changed);
        // The order of removed scanners is not fixed, so both sides are sorted.
        Assert.Equal(new[] { a, b }.Order(), removed.Select(s => s.UniversalId).Order());
        Assert.Empty(added);
        Assert.Empty(changed);
    }

    [Fact]
    public async Task MqttBrokerAdmitsOnlyWhitelistedClients()
    {
        var port = FreePort();
        using var broker = new MqttBroker(port);
        await broker.Start();
        var factory = new MqttClientFactory();
        async Task<MqttClientConnectResultCode> Connect(string clientId)
        {
            using var client = factory.CreateMqttClient();
            var result = await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId(clientId).Build());
            return result.ResultCode;
        }

        // Only a whitelisted client id may connect, and removing it from the list refuses it
        // again.
        broker.WhiteList("scanner-1");
        Assert.Equal(MqttClientConnectResultCode.Success, await Connect("scanner-1"));
        Assert.Equal(MqttClientConnectResultCode.NotAuthorized, await Connect("scanner-2"));
        broker.UnWhiteList("scanner-1");
        Assert.Equal(MqttClientConnectResultCode.NotAuthorized, await Connect("scanner-1"));
        await broker.Stop();
    }

    [Fact]
    public void MqttScannerAdapterDropsTheLeadingSlashAndTakesOnlyMqttScanners()
    {
        // APIKey becomes the topic without its leading slash, and IPAddress and Port become the
        // broker address.
        var scanner = new Scanner { Protocol = ScannerProtocol.MQTT, APIKey = "/site/door", ClientId = "c", IPAddress = "10.0.0.5", Port = 1883 };

        Assert.True(scanner.TryGetMqttScanner(out var mqtt));
        Assert.Equal(("c", "site/door", "10.0.0.5", 1883), (mqtt.ClientId, mqtt.Topic, mqtt.BrokerIP, mqtt.BrokerPort));
        // Without an APIKey the topic is empty.
        Assert.Equal("", new Scanner { Protocol = ScannerProtocol.MQTT }.ToMqttScanner().Topic);
        // Only MQTT scanners convert.
        Assert.False(new Scanner { Protocol = ScannerProtocol.TCP }.TryGetMqttScanner(out _));
    }
}
