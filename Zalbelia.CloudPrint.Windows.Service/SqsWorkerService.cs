/*
 * Long-running worker that pulls print messages from an SQS queue once the machine is registered.
 * ExecuteAsync polls until registration is configured, then starts two timers: a pong every five
 * minutes and a printer refresh every hour. It runs each once at start, then loops: get a client,
 * receive, route each non-blank body through the deserializer and MessageRouter, and delete the
 * batch. Errors in the loop expire the stored credentials and wait an exponential backoff before
 * the next try; StopAsync disposes the timers.
 */
using Amazon.SQS.Model;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Messaging;
using Zalbelia.CloudPrint.Model;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.DataStructure;

namespace Zalbelia.CloudPrint.Windows.Service;

public class SqsWorkerService :  BackgroundService
{
    private readonly SqsConnectionService sqsConnectionService;
    private readonly ILogger<SqsWorkerService> logger;
    private readonly IRetryIntervalCalculate retryIntervalCalculate;
    private readonly CloudPrintCredentialStore cloudPrintCredentialStore;

    private readonly MessageRouter messageRouter;
    private readonly MessageDeserializerService messageDeserializerService;
    private readonly PrinterStorageService printerStorageService;
    private readonly CloudPrintRegistrationService cloudPrintRegistrationService;

    private Timer? timer;
    private Timer? updatePrinterTimer;

    public SqsWorkerService(SqsConnectionService sqsConnectionService, ILogger<SqsWorkerService> logger, CloudPrintCredentialStore cloudPrintCredentialStore,
         MessageRouter messageRouter,
        MessageDeserializerService messageDeserializerService, PrinterStorageService printerStorageService,
        CloudPrintRegistrationService cloudPrintRegistrationService)
    {
        this.sqsConnectionService = sqsConnectionService;
        this.logger = logger;
        this.cloudPrintCredentialStore = cloudPrintCredentialStore;
        this.messageRouter = messageRouter;
        // The backoff is built here, not injected; the loop feeds it the running count of
        // consecutive failures.
        this.retryIntervalCalculate = new RetryIntervalExponentialBackoff(TimeSpan.FromMinutes(2));
        this.messageDeserializerService = messageDeserializerService;
        this.printerStorageService = printerStorageService;
        this.cloudPrintRegistrationService = cloudPrintRegistrationService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Checked every five seconds. Cancelling the token makes Task.Delay throw, which ends
        // ExecuteAsync before any timer exists.
        while (!cloudPrintRegistrationService.HasBeenConfigured() && !stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(5), stoppingToken);
        }

        var retryCount = 0;
        this.timer = new Timer(Pong, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
        this.updatePrinterTimer = new Timer(UpdatePrinters, null, TimeSpan.FromHours(1), TimeSpan.FromHours(1));
        // Both timers first fire after a full period, so these direct calls give an immediate pong
        // and printer update at start.
        Pong(null);
        UpdatePrinters(null);
        this.logger.LogInformation("Sqs Worker Service starting...");
        while (!stoppingToken.IsCancellationRequested)
        {
            logger.LogDebug("Start of main loop");
            try
            {
                // A client is requested on every pass rather than kept, so each pass goes through
                // CreateClient again after a credential expiry.
                var sqsQueue = await sqsConnectionService.CreateClient().Unwrap();
                var messages = await sqsQueue.Receive(stoppingToken);
                foreach (var message in messages)
                {
                    logger.LogDebug("Message received");
                    try
                    {
                        var messageString = message.Body;
                        // Blank bodies are skipped but are still deleted with the batch below.
                        if (!string.IsNullOrWhiteSpace(messageString))
                        {
                            var printApiMessage = messageDeserializerService.Message(messageString);
                            await messageRouter.Route(printApiMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one message is logged and the rest of the batch still runs;
                        // that message is deleted with the others.
                        logger.LogError(ex, "Error handling message.");
                    }

                }

                try
                {
                    // The whole received batch is deleted after every message in it was handled,
                    // including messages whose routing failed.
                    await sqsQueue.Delete(stoppingToken, messages);
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, "Deleting messages failed.");
                }

                // Reset after any pass that received, even one with zero messages or a failed
                // delete.
                retryCount = 0;
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                // The filter lets exceptions raised after cancellation leave the loop and end the
                // service instead of being retried. Other failures expire credentials and wait for
                // Next(1), Next(2) and so on for consecutive failures.
                logger.LogError(ex, "Error occurred in main event loop.");
                this.cloudPrintCredentialStore.Expire();
                var interval = retryIntervalCalculate.Next(++retryCount);
                await Task.Delay(interval, stoppingToken);
            }
        }
    }


    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // The timers are stopped before the base stop cancels ExecuteAsync; a callback already
        // queued may still run once.
        this.timer?.Dispose();
        this.timer = null;
        this.updatePrinterTimer?.Dispose();
        this.updatePrinterTimer = null;
        return base.StopAsync(cancellationToken);
    }

    /// <summary>
    /// The object parameter exists only to match TimerCallback. The work is fire-and-forget, so the
    /// timer thread is not held while the pong is sent.
    /// </summary>
    private void Pong(object? _obj)
    {
        _ = Task.Run(async () =>
            {
                try
                {
                    await printerStorageService.Pong();
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, "unable to send pong to the server");
                }
            }
        );
    }

    private void UpdatePrinters(object? _obj)
    {
        // Same pattern as Pong: failures are logged with the exception's own message, and the next
        // hourly tick tries again.
        _ = Task.Run(async () =>
            {
                try
                {
                    await printerStorageService.UpdatePrinters();
                }
                catch (Exception e)
                {
                    this.logger.LogError(e, e.Message);
                }
            }
        );
    }
}
