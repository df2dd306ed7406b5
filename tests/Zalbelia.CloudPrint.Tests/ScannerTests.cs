/*
 * Tests scanners against real sockets. A TcpListener acts as the scanner device, and MQTT clients
 * publish to the service's broker. Scanner settings are written with EditData before the host is
 * built, and jobs are found in the recorded print-service/scanner-job calls. The worker runs with
 * a one-second update interval so config changes are picked up quickly. Other tests drive
 * ScannerContextCollection and TcpScannerContext directly to check adding, changing, removing,
 * reconnecting and retrying.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json.Linq;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Windows.Service;
using Zalbelia.CloudPrint.Windows.Service.TCP;
using static Zalbelia.CloudPrint.Tests.StandIns;

namespace Zalbelia.CloudPrint.Tests;

public class ScannerTests
{
    /// <summary>
    /// The TCP scanner shape written to the data; port is the device listener's port.
    /// </summary>
    private static object TcpScanner(Guid id, int port) =>
        new { universalId = id, name = "tcp", protocol = "TCP", ipAddress = "127.0.0.1", port };

    /// <summary>
    /// For MQTT, apiKey holds the topic and port is the broker's port.
    /// </summary>
    private static object MqttScanner(Guid id, int port, string topic, string clientId) =>
        new { universalId = id, name = "mqtt", protocol = "MQTT", ipAddress = "127.0.0.1", port, apiKey = topic, clientId };

    /// <summary>
    /// Sets the broker port and replaces the whole scanner list.
    /// </summary>
    private static void UseScanners(int brokerPort, params object[] scanners) => EditData(data =>
    {
        data["mqttBrokerPort"] = brokerPort;
        data["scanners"] = JArray.FromObject(scanners);
    });

    private static async Task<ScannerWorkerService> StartWorker(IServiceProvider services)
    {
        var worker = ActivatorUtilities.CreateInstance<ScannerWorkerService>(services);
        // Set before StartAsync so the first update cycle already uses one second.
        worker.UpdateInterval = TimeSpan.FromSeconds(1);
        await worker.StartAsync(CancellationToken.None);
        return worker;
    }

    /// <summary>
    /// True once a scanner-job call carries both this scanner id and this payload.
    /// </summary>
    private static bool Job(Guid scanner, string payload) =>
        Calls("print-service/scanner-job").Any(call => (Guid)call["scanner"]! == scanner && (string)call["payload"]! == payload);

    [Fact]
    public async Task TcpScannerLinesBecomeScannerJobs()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        using var scannerDevice = new TcpListener(IPAddress.Loopback, 0);
        scannerDevice.Start();
        var id = Guid.NewGuid();
        UseScanners(FreePort(), TcpScanner(id, ((IPEndPoint)scannerDevice.LocalEndpoint).Port));
        using var host = Host();
        var worker = await StartWorker(host.Services);
        try
        {
            // The service connects to the device; the wait is limited to 20 s.
            using var connection = await scannerDevice.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(20));
            // Two newline-terminated lines must become two separate jobs.
            await connection.GetStream().WriteAsync("CODE-1\nCODE-2\n"u8.ToArray());

            Eventually(() => Job(id, "CODE-1") && Job(id, "CODE-2"), "two scanner jobs");
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task MqttScannerMessagesBecomeScannerJobsAndUnknownClientsAreRefused()
    {
        var port = FreePort();
        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());
        var topic = $"scan/{a}";
        // Scanner a's topic is configured with a leading slash that is dropped, so publishing on
        // the bare topic reaches it; b's client id is whitelisted and is used below to publish.
        UseScanners(port, MqttScanner(a, port, "/" + topic, $"client-{a}"), MqttScanner(b, port, "scan/b", $"client-{b}"));
        using var host = Host();
        var worker = await StartWorker(host.Services);
        try
        {
            var factory = new MqttClientFactory();
            using var stranger = factory.CreateMqttClient();
            // The service subscribes once its scanner connection is up: publish until the job arrives.
            for (var attempt = 0; attempt < 30 && !Job(a, "MQTT-1"); attempt++)
            {
                using var publisher = factory.CreateMqttClient();
                try
                {
                    // Connecting as scanner b's client, because the broker refuses ids it does not
                    // know.
                    await publisher.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId($"client-{b}").Build());
                    await publisher.PublishStringAsync(topic, "MQTT-1", MqttQualityOfServiceLevel.AtLeastOnce);
                }
                catch (Exception)
                {
                    // the broker is not up yet
                }

                await Task.Delay(1000);
            }

            // The loop ends after 30 attempts even without a job, so this assertion decides.
            Assert.True(Job(a, "MQTT-1"));
            // A client id that belongs to no scanner is refused.
            var refused = await stranger.ConnectAsync(
                new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId("stranger").Build());
            Assert.Equal(MqttClientConnectResultCode.NotAuthorized, refused.ResultCode);
        }
        finally
        {
            await worker.StopAsync(CancellationToken.None);
        }
    }

    private static Scanner Tcp(Guid id, TcpListener device) => new()
    {
        UniversalId = id, Protocol = ScannerProtocol.TCP, IPAddress = "127.0.0.1", Port = ((IPEndPoint)device.LocalEndpoint).Port
    };

    /// <summary>
    /// A read of 0 bytes means the service closed its end; after 10 s the read is cancelled and
    /// throws.
    /// </summary>
    private static async Task<bool> Closed(TcpClient connection)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        return await connection.GetStream().ReadAsync(new byte[1], timeout.Token) == 0;
    }

    [Fact]
    public async Task ScannerChangesConnectDisconnectAndReconnect()
    {
        using var first = new TcpListener(IPAddress.Loopback, 0);
        using var second = new TcpListener(IPAddress.Loopback, 0);
        first.Start();
        second.Start();
        using var host = Host();
        var scanners = host.Services.GetRequiredService<ScannerContextCollectionFactory>().Create();
        var (added, removed) = (new List<Guid>(), new List<Guid>());
        scanners.OnScannerAdded = e => added.Add(e.Scanner.UniversalId);
        scanners.OnScannerRemoved = e => removed.Add(e.Scanner.UniversalId);
        var id = Guid.NewGuid();

        // The same id moves from the first listener's port to the second, so the service must drop
        // the first connection and open a new one.
        scanners.Update([Tcp(id, first)], CancellationToken.None);
        using var firstConnection = await first.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
        await Task.Delay(1000); // the next update comes once the connection is up
        scanners.Update([Tcp(id, second)], CancellationToken.None);
        using var secondConnection = await second.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(await Closed(firstConnection));
        await Task.Delay(1000);
        // An empty list removes the scanner and closes its connection.
        scanners.Update([], CancellationToken.None);
        Assert.True(await Closed(secondConnection));

        // Each move and each removal fires both events for the one id: added twice and removed
        // twice.
        Assert.Equal([id, id], added);
        Assert.Equal([id, id], removed);
    }

    [Fact]
    public async Task TcpScannerThatClosesItsConnectionIsReconnectedAndEndsTerminatedOnDisconnect()
    {
        using var device = new TcpListener(IPAddress.Loopback, 0);
        device.Start();
        using var host = Host();
        var id = Guid.NewGuid();
        var scanner = Tcp(id, device);
        var context = host.Services.GetRequiredService<TcpScannerContextFactory>()
            .Create(scanner, new TcpConnection(scanner.ToTcpScanner()), host.Services.GetRequiredService<TcpMessageHandler>());

        await context.Connect(CancellationToken.None);
        (await device.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10))).Dispose();
        using var again = await device.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(40));
        await again.GetStream().WriteAsync("CODE-3\n"u8.ToArray());
        Eventually(() => Job(id, "CODE-3"), "the scanner job after the reconnect");

        // Disconnect closes the socket and leaves the context in Terminated.
        await context.Disconnect(CancellationToken.None);
        Assert.True(await Closed(again));
        Eventually(() => context.GetState().Result is TcpScannerTerminatedState, "the terminated state");
    }

    [Fact]
    public async Task UnreachableScannerIsRetriedUntilItAnswers()
    {
        var port = FreePort();
        using var host = Host();
        var scanners = host.Services.GetRequiredService<ScannerContextCollectionFactory>().Create();

        scanners.Update([new Scanner { UniversalId = Guid.NewGuid(), Protocol = ScannerProtocol.TCP, IPAddress = "127.0.0.1", Port = port }],
            CancellationToken.None);
        // The listener opens only after the context has tried the free port with nothing
        // listening, so the connection below proves it retried.
        await Task.Delay(500);
        using var device = new TcpListener(IPAddress.Loopback, port);
        device.Start();

        using var connection = await device.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(40));
        Assert.True(connection.Connected);
        // Disconnecting every scanner stops the retries before the host is disposed.
        await scanners.Disconnect(CancellationToken.None);
    }
}
