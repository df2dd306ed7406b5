/*
 * Waits in five-second steps for configuration, then retries starting the broker every
 * UpdateInterval until one starts. The whitelist callbacks are attached before the first scanner
 * update, and every later update runs on the same interval, with a failed update logged and
 * retried. On stop, the loop is cancelled first, then the scanners are disconnected, and the
 * broker is stopped last.
 */
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.CloudPrint.Windows.Service.MQTT;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Windows.Service;

/// <summary>
/// Once the service is configured, runs the MQTT broker on the cloud's port and keeps the cloud's scanners
/// connected: the scanner list is handed to a <see cref="ScannerContextCollection"/> at start and every
/// <see cref="UpdateInterval"/>, and the MQTT scanners' client ids are whitelisted on the broker while they are listed.
/// </summary>
public class ScannerWorkerService(
    ScannerContextCollectionFactory scannerContextCollectionFactory,
    ScannersStorageService scannersStorageService,
    PrintMachineStorageService printMachineStorageService,
    CloudPrintRegistrationService cloudPrintRegistrationService,
    ILogger<ScannerWorkerService> logger) : BackgroundService
{
    /// <summary>
    /// Set only once Start has succeeded, and before any callback that uses it is attached.
    /// </summary>
    private IMqttBroker? mqttBroker;
    private ScannerContextCollection? scannerContextCollection;

    public TimeSpan UpdateInterval { get; set; } = TimeSpan.FromMinutes(1);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!cloudPrintRegistrationService.HasBeenConfigured() && !stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
        }

        while (mqttBroker is null)
        {
            try
            {
                // The port is read again on every attempt, so a failed read is retried too.
                var broker = new MqttBroker(await printMachineStorageService.GetMqttBrokerPort().Unwrap());
                await broker.Start();
                mqttBroker = broker;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Unable to start the MQTT broker");
                // On stop this delay throws OperationCanceledException, which ends ExecuteAsync,
                // since the loop condition does not check the token.
                await Task.Delay(UpdateInterval, stoppingToken);
            }
        }

        scannerContextCollection = scannerContextCollectionFactory.Create();
        scannerContextCollection.OnScannerAdded = added =>
        {
            if (added.Scanner.TryGetMqttScanner(out var mqttScanner)) mqttBroker.WhiteList(mqttScanner.ClientId);
        };
        scannerContextCollection.OnScannerRemoved = removed =>
        {
            if (removed.Scanner.TryGetMqttScanner(out var mqttScanner)) mqttBroker.UnWhiteList(mqttScanner.ClientId);
        };

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Unwrap throws on an error result, so a failed fetch skips Update and leaves the
                // collection as it was until the next round.
                scannerContextCollection.Update(await scannersStorageService.GetScannersFromService().Unwrap(), stoppingToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Unable to update the scanners");
            }

            await Task.Delay(UpdateInterval, stoppingToken);
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        // base.StopAsync cancels stoppingToken and waits for ExecuteAsync to end, so no update
        // runs while the scanners disconnect.
        await base.StopAsync(cancellationToken);
        if (scannerContextCollection is not null)
        {
            await scannerContextCollection.Disconnect(cancellationToken);
        }

        if (mqttBroker is not null)
        {
            await mqttBroker.Stop();
        }
    }
}
