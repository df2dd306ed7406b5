/*
 * Runs an MQTT server on the given port that accepts a client only when its ClientId has been
 * whitelisted. The constructor builds the listen options, the stop options and the server, and
 * hooks the server's events to the settable On* delegates. Callers whitelist ClientIds, call
 * Start, and later Stop and Dispose. The whitelist is checked only while a client connects, so
 * removing an id does not drop a client that is already connected.
 */
using System.Collections.Concurrent;
using System.Net;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Zalbelia.CloudPrint.Windows.Service;

public class MqttBroker : IMqttBroker
{
    /// <summary>
    /// Used as a concurrent set of ClientIds: only the keys matter, and the byte value is always 0.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> ClientIdWhiteList = new();
    private readonly MqttServer Server;
    private readonly MqttServerStopOptions ServerStopOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="MqttBroker" /> class.
    /// </summary>
    /// <param name="port">The port the broker will listen to.</param>
    public MqttBroker(int port)
    {
        var serverOptions = CreateServerOptions(port);
        ServerStopOptions = CreateStopOptions();
        Server = CreateServer(serverOptions);
    }

    /// <summary>
    /// Each callback defaults to a completed no-op, so server events can fire before any handler is
    /// set.
    /// </summary>
    public Func<EventArgs, Task> OnStarted { get; set; } = _ => Task.CompletedTask;
    public Func<EventArgs, Task> OnStopped { get; set; } = _ => Task.CompletedTask;
    public Func<MqttBrokerClientConnectedEventArgs, Task> OnClientConnected { get; set; } = _ => Task.CompletedTask;
    public Func<MqttBrokerClientDisconnectedEventArgs, Task> OnClientDisconnected { get; set; } = _ => Task.CompletedTask;

    /// <summary>
    ///     Disposes the server.
    /// </summary>
    public void Dispose()
    {
        Server.Dispose();
    }

    /// <summary>
    ///     Adds a client to the ClientId white list.
    /// </summary>
    /// <param name="clientId">the clients ClientId</param>
    public void WhiteList(string clientId)
    {
        // A ClientId that is already listed is left as it is, and removing an unlisted one does
        // nothing.
        ClientIdWhiteList.TryAdd(clientId, 0);
    }

    /// <summary>
    ///     Removes a client from the ClientId white list.
    /// </summary>
    /// <param name="clientId">the clients ClientId</param>
    public void UnWhiteList(string clientId)
    {
        ClientIdWhiteList.TryRemove(clientId, out _);
    }

    /// <summary>
    ///     Starts the server.
    /// </summary>
    /// <returns></returns>
    public Task Start()
    {
        return Server.StartAsync();
    }

    /// <summary>
    ///     Stops the server.
    /// </summary>
    /// <returns></returns>
    public Task Stop()
    {
        // Connected clients are sent the AdministrativeAction disconnect reason built by
        // CreateDisconnectOptions.
        return Server.StopAsync(ServerStopOptions);
    }

    private static MqttServerOptions CreateServerOptions(int port)
    {
        // Listens on every IPv4 interface and lets up to 100 pending connections queue.
        return new MqttServerOptionsBuilder()
            .WithDefaultEndpoint()
            .WithDefaultEndpointPort(port)
            .WithDefaultEndpointBoundIPAddress(IPAddress.Any)
            .WithConnectionBacklog(100)
            .Build();
    }

    private MqttServer CreateServer(MqttServerOptions serverOptions)
    {
        var server = new MqttServerFactory().CreateMqttServer(serverOptions);
        server.ValidatingConnectionAsync += ValidateConnection;
        // The lambdas read the property each time an event fires, so a handler assigned after
        // construction still receives events.
        server.StartedAsync += args => OnStarted.Invoke(args);
        server.StoppedAsync += args => OnStopped.Invoke(args);
        server.ClientConnectedAsync += args => OnClientConnected(new MqttBrokerClientConnectedEventArgs(args.ClientId));
        server.ClientDisconnectedAsync += args => OnClientDisconnected(new MqttBrokerClientDisconnectedEventArgs(args.ClientId, args.ReasonString));
        return server;
    }

    private Task ValidateConnection(ValidatingConnectionEventArgs args)
    {
        // Example: after WhiteList("a"), a client with ClientId "a" gets Success and one with "b"
        // gets NotAuthorized.
        args.ReasonCode = ClientIdWhiteList.ContainsKey(args.ClientId)
            ? MqttConnectReasonCode.Success
            : MqttConnectReasonCode.NotAuthorized;
        return Task.CompletedTask;
    }

    private static MqttServerStopOptions CreateStopOptions()
    {
        return new MqttServerStopOptionsBuilder()
            .WithDefaultClientDisconnectOptions(CreateDisconnectOptions())
            .Build();
    }

    private static MqttServerClientDisconnectOptions CreateDisconnectOptions()
    {
        return new MqttServerClientDisconnectOptionsBuilder()
            .WithReasonCode(MqttDisconnectReasonCode.AdministrativeAction)
            .Build();
    }
}
