/*
 * Turns each new list of configured scanners into live connections. Update first lets
 * ScannerCollection diff the list against its cache. It then creates and connects a TCP or MQTT
 * context for each added scanner, disconnects and drops the context of each removed one, and
 * rebuilds the context of each changed one. Contexts are kept by UniversalId, and OnScannerAdded
 * and OnScannerRemoved are raised as contexts come and go.
 */
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Windows.Service.MQTT;
using Zalbelia.CloudPrint.Windows.Service.TCP;

namespace Zalbelia.CloudPrint.Windows.Service;

public class ScannerContextCollection
{
    private readonly MqttScannerContextFactory MqttScannerContextFactory;
    private readonly TcpScannerContextFactory TcpScannerContextFactory;
    private readonly MqttMessageHandler MqttMessageHandler;
    private readonly TcpMessageHandler TcpMessageHandler;

    /// <summary>
    /// Both start as no-op delegates, so Invoke needs no null check unless a caller assigns null.
    /// </summary>
    public Action<ScannerAddedEvent> OnScannerAdded = _ => { };
    public Action<ScannerRemovedEvent> OnScannerRemoved = _ => { };

    /// <summary>
    /// This cache decides what counts as added, removed or changed, apart from which scanners
    /// actually have a context.
    /// </summary>
    private readonly ScannerCollection ScannerCollection = new();
    private readonly Dictionary<Guid, IScannerContext> ScannerContextLookup = new();

    

    public ScannerContextCollection(MqttScannerContextFactory mqttScannerContextFactory, TcpScannerContextFactory tcpScannerContextFactory, MqttMessageHandler mqttMessageHandler, TcpMessageHandler tcpMessageHandler)
    {
        MqttScannerContextFactory = mqttScannerContextFactory;
        TcpScannerContextFactory = tcpScannerContextFactory;
        MqttMessageHandler = mqttMessageHandler;
        TcpMessageHandler = tcpMessageHandler;

    }

    public void Update(IReadOnlyList<Model.Scanner> scanners, CancellationToken cancellationToken)
    {
        ScannerCollection.Update(scanners,
            out var addedScanners,
            out var removedScanners,
            out var changedScanners);

        // Added and removed ids are disjoint, so the order of these two calls does not matter;
        // changed ids are always ones already cached.
        Add(addedScanners, cancellationToken);
        Remove(removedScanners, cancellationToken);
        Change(changedScanners, cancellationToken);
    }

    private void Add(IReadOnlyList<Model.Scanner> scanners, CancellationToken cancellationToken)
    {

        foreach (var scanner in scanners)
        {
            Add(scanner, cancellationToken);
        }
    }

    private void Add(Model.Scanner scanner, CancellationToken cancellationToken)
    {
        if (!TryCreateScannerContext(scanner, out var scannerContext))
        {
            return;
        }

       // Dictionary.Add throws if the id already has a context.
       ScannerContextLookup.Add(scanner.UniversalId, scannerContext);
       // The event is raised before Connect is called on the new context.
       OnScannerAdded.Invoke(new ScannerAddedEvent(scanner));
       scannerContext.Connect(cancellationToken);
    }

    private bool TryCreateScannerContext(Model.Scanner scanner, out IScannerContext scannerContext)
    {
        // Any other protocol gives null, so that scanner stays cached but gets no context and
        // raises no OnScannerAdded.
        IScannerContext? result = scanner.Protocol switch
        {
            ScannerProtocol.TCP => CreateTCPScannerContext(scanner),
            ScannerProtocol.MQTT => CreateMqttScannerContext(scanner),
            _ => null
        };
        
        scannerContext = result!;
        return scannerContext is not null;
    }

    private IScannerContext CreateMqttScannerContext(Model.Scanner scanner)
    {
        var mqttScanner = MqttScannerAdapter.ToMqttScanner(scanner);
        // Each context gets its own new connection, so a rebuilt scanner does not reuse the old
        // one.
        var mqttConnection = new MqttConnection(mqttScanner);

        return MqttScannerContextFactory.Create(scanner, mqttConnection, MqttMessageHandler);
    }

    private IScannerContext CreateTCPScannerContext(Model.Scanner scanner)
    {
        var tcpScanner = TcpScannerAdapter.ToTcpScanner(scanner);
        var tcpConnection = new TcpConnection(tcpScanner);

        return TcpScannerContextFactory.Create(scanner, tcpConnection, TcpMessageHandler);
    }

    private void Remove(IReadOnlyList<Model.Scanner> scanners, CancellationToken cancellationToken)
    {
        foreach (var scanner in scanners)
        {
            Remove(scanner, cancellationToken);
        }
    }

    private void Remove(Model.Scanner scanner, CancellationToken cancellationToken)
    {
        // A scanner without a context, such as one with an unsupported protocol, is skipped and
        // raises no event.
        if (!ScannerContextLookup.Remove(scanner.UniversalId, out var scannerContext))
        {
            return;
        }
        scannerContext.Disconnect(cancellationToken);
        OnScannerRemoved.Invoke(new ScannerRemovedEvent(scanner));
    }

    private void Change(IReadOnlyList<Model.Scanner> scanners, CancellationToken cancellationToken)
    {
        foreach (var scanner in scanners)
        {
            Change(scanner, cancellationToken);
        }
    }

    private void Change(Model.Scanner scanner, CancellationToken cancellationToken)
    {
        // Changes to scanners without a context are ignored. Otherwise the old context is
        // disconnected and a new one is built from the new settings, so listeners see
        // OnScannerRemoved and then OnScannerAdded for the same scanner.
        if (!ScannerContextLookup.ContainsKey(scanner.UniversalId))
        {
            return;
        }
        Remove(scanner, cancellationToken);
        Add(scanner, cancellationToken);
    }

    public Task Disconnect(CancellationToken cancellationToken)
    {
        // Disconnects all contexts concurrently and completes once all have finished; the contexts
        // stay in ScannerContextLookup.
        return Task.WhenAll(ScannerContextLookup.Values.Select(scannerContext => scannerContext.Disconnect(cancellationToken)));
    }

}
