/*
 * Runs a localhost HTTP endpoint that a page on the registration domain calls to register or
 * reinstall this machine, to find or check the Acrobat location, and to send heartbeats. Start
 * opens the listener, runs the request loop on a background task and opens the browser at the
 * install link. Each request must carry an Origin whose host matches the registration domain. Its
 * URL is then parsed into a request kind and dispatched. The loop and a one-second timer share the
 * stopwatch and heartbeat count under a lock on the stopwatch. The timer ends the process when
 * heartbeats stop, and a successful register or reinstall also ends it.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Model;
using Newtonsoft.Json;
using Zalbelia.DataStructure;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace Zalbelia.CloudPrint.Api;

public class RegisterHttpListener : IDisposable
{
    /// <summary>
    /// Created on the first Start and reused on later calls.
    /// </summary>
    private HttpListener? httpListener = null;
    private const string ORIGINS = "*";
    /// <summary>
    /// Sent as Access-Control-Allow-Methods with every response written by UpdateRequest.
    /// </summary>
    private static readonly string CORS_METHODS = string.Join(", ", ["POST", "GET", "OPTIONS"]);

    private readonly IAppData appData;
    private readonly CloudPrintLogApi logger;
    private readonly CloudPrintRegistrationService cloudPrintRegistrationService;
    private readonly BrowserOpenService browserOpenService;
    private readonly IMachinePrinterService machinePrinterService;

    /// <summary>
    /// Kept in a field so that Dispose can stop the timeout checks.
    /// </summary>
    private readonly Timer heartBeatCheck;

    /// <summary>
    /// Largest allowed gap between heartbeats once at least one has arrived.
    /// </summary>
    private readonly TimeSpan timeout = new(0, 0, 5);
    /// <summary>
    /// Grace period before the first heartbeat, counted from construction because the stopwatch
    /// starts in the constructor.
    /// </summary>
    private readonly TimeSpan initialTimeout = new(0, 2, 0);
    private readonly Stopwatch stopwatch = new();
    /// <summary>
    /// Zero selects the two-minute initial window, and any higher value selects the five-second
    /// window.
    /// </summary>
    private int heartbeatCount;

    public RegisterHttpListener(
        IAppData appData,
        CloudPrintLogApi logger,
        CloudPrintRegistrationService cloudPrintRegistrationService,
        BrowserOpenService browserOpenService,
        IMachinePrinterService machinePrinterService)
    {
        this.appData = appData;
        this.logger = logger;
        this.cloudPrintRegistrationService = cloudPrintRegistrationService;
        this.browserOpenService = browserOpenService;
        this.machinePrinterService = machinePrinterService;
        // First check after one second, then one every second.
        heartBeatCheck = new Timer(
            HeartbeatCheck,
            null,
            new TimeSpan(0, 0, 1),
            new TimeSpan(0, 0, 1));
        stopwatch.Start();
    }

    public void Start(int port)
    {
        if (httpListener == null)
        {
            httpListener = new HttpListener();
            // Binds only the localhost prefix, so requests reach it only from this machine.
            httpListener.Prefixes.Add($"http://localhost:{port}/");
        }

        httpListener.Start();
        // Fire-and-forget, so Start returns as soon as the browser has been asked to open.
        Task.Run(async () => await MainEventLoop());
        browserOpenService.OpenBrowser(appData.InstallLink);
    }

    private void HeartbeatCheck(object? s)
    {
        lock (stopwatch)
        {
            // && binds tighter than ||. For example, after three heartbeats a six-second silence
            // exceeds 5 s and exits with -1, while with no heartbeat yet the process waits just
            // over two minutes.
            if (heartbeatCount > 0 && stopwatch.Elapsed > timeout ||
                heartbeatCount == 0 && stopwatch.Elapsed > initialTimeout)
            {
                // Timeout, client no longer there
                Environment.Exit(-1);
            }
        }
    }

    private async Task MainEventLoop()
    {
        while (true)
        {
            HttpListenerContext? context = null;
            try
            {
                if (httpListener != null)
                {
                    // Requests are handled one at a time, because the next context is not awaited
                    // until the current handler finishes.
                    context = await httpListener.GetContextAsync();
                    var req = context.Request;

                    // A request without an Origin header makes the Uri constructor throw, and the
                    // catch below then aborts the response.
                    var from = new Uri(req.Headers["Origin"]!);

                    var requestUrl = req.Url!;
                    if (requestUrl != null && from != null)
                    {
                        // Only the host is compared, so the scheme and port of the origin are not
                        // checked.
                        if (from.Host == appData.RegistrationDomain)
                        {
                            var parsed = ParseRegisterUri.Parse(requestUrl);
                            switch (parsed.ParseRegisterUriType)
                            {
                                case ParseRegisterUriType.Register:
                                    // A true result means the listener was already stopped, so the
                                    // process exits with 0.
                                    if (await RegisterService(parsed, context))
                                    {
                                        Environment.Exit(0);
                                    }

                                    break;
                                case ParseRegisterUriType.Reinstall:
                                    if (await ReinstallService(parsed, context))
                                    {
                                        Environment.Exit(0);
                                    }

                                    break;

                                case ParseRegisterUriType.Heartbeat:
                                    // Shares the timer's lock, so a check never sees a restarted
                                    // stopwatch alongside an outdated count.
                                    lock (stopwatch)
                                    {
                                        UpdateRequest(context, "success");
                                        stopwatch.Restart();
                                        heartbeatCount++;
                                    }
                                    break;
                                case ParseRegisterUriType.AcrobatLocation:
                                    await GetAdobeLocation(parsed, context);
                                    break;
                                case ParseRegisterUriType.CheckAcrobatLocation:
                                    await CheckAdobeLocation(parsed, context);
                                    break;
                                // Unknown, or any kind without a case, gets a 404 with no body.
                                default:
                                    context.Response.StatusCode = 404;
                                    context.Response.Close();
                                    break;
                            }
                        }
                        else
                        {
                            // Origins from any other host get a 403 with no body.
                            logger.LogWarn("Invalid host name {}", null, typeof(RegisterHttpListener).FullName, from.Host);
                            context.Response.StatusCode = 403;
                            context.Response.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the exception and keeps looping, and aborts the response only if a context
                // had been received.
                logger.LogError("Error occurred in listener loop!", e);
                context?.Response.Abort();
            }
        }
    }

    /// <summary>
    /// Replies with the found path wrapped in a result, or with a fatal AdobeNotFound result; both
    /// go out as HTTP 200.
    /// </summary>
    private async Task GetAdobeLocation(ParseRegisterUri parseRegisterUri, HttpListenerContext context)
    {
        if (machinePrinterService.FindAcrobatLocation(out var location))
        {
            UpdateRequest(
                context, 
                Result.Of(new AdobeLocation()
                {
                    Location = location
                }));
        }
        else
        {
            UpdateRequest(context, Result.Fatal<AdobeLocation>("AdobeNotFound", "AdobeNotFound"));
        }
    }
    
    
    private async Task CheckAdobeLocation(ParseRegisterUri parseRegisterUri, HttpListenerContext context)
    {
        // The body is expected to be an AdobeLocation JSON object, and malformed JSON throws into
        // the loop's catch.
        using var reader = new StreamReader(context.Request.InputStream);
        var bodyJson = await reader.ReadToEndAsync();
        var adobeLocation = JsonConvert.DeserializeObject<AdobeLocation>(bodyJson);
        // Replies true only when the body parses and IsAcrobat accepts the path it names;
        // otherwise it sends a fatal InvalidLocation.
        if (adobeLocation != null  && machinePrinterService.IsAcrobat(adobeLocation.Location))
        {
            UpdateRequest(
                context, 
                Result.Of(
                    SingleResponse<bool>.From(true)));
        }
        else
        {
            UpdateRequest(context, Result.Fatal<SingleResponse<bool>>("InvalidLocation", "InvalidLocation."));
        }

    }

    /// <summary>
    /// Deserializes the body as InstallInfo and passes it to the registration service. The Select
    /// callback sends the success response, and the WhenFatal callback sends the errors and
    /// warnings. A body that deserializes to null gets InvalidBody.
    /// </summary>
    private async Task<bool> RegisterService(ParseRegisterUri parsedUri, HttpListenerContext context)
    {
        var success = false;
        using var reader = new StreamReader(context.Request.InputStream);
        var bodyJson = await reader.ReadToEndAsync();
        var installInfo = JsonConvert.DeserializeObject<InstallInfo>(bodyJson);

        if (installInfo != null)
        {
            await cloudPrintRegistrationService.Register(installInfo)
                .Select(result =>
                {
                    success = true;
                    UpdateRequest(context, Result.Of(new RegisterSuccessResponse()));
                    return result;
                })
                .WhenFatal((warning, errors) =>
                {
                    UpdateRequest(
                        context,
                        Result.Fatal<RegisterSuccessResponse>(
                            errors.ToList(),
                            warning.ToList()));

                    return Task.FromResult(0);
                });

            // success is set only inside the Select callback, so it shows which branch answered
            // the request.
            if (success)
            {
                // The listener is stopped before returning true, because the caller then exits the
                // process.
                logger.LogInfo("Service registered!");
                // Close 
                httpListener?.Stop();
                return true;
            }
        }
        else
        {
            logger.LogInfo("Body empty!");
            UpdateRequest(context, Result.Fatal<CpRegistrationRsp>("InvalidBody", "InvalidBody"));
        }

        return false;
    }

    /// <summary>
    /// Follows the same steps as RegisterService but calls Reinstall, and logs the same message on
    /// success.
    /// </summary>
    private async Task<bool> ReinstallService(ParseRegisterUri parsedUri, HttpListenerContext context)
    {
        var success = false;
        using var reader = new StreamReader(context.Request.InputStream);
        var bodyJson = await reader.ReadToEndAsync();
        var installInfo = JsonConvert.DeserializeObject<InstallInfo>(bodyJson);

        if (installInfo != null)
        {
            await cloudPrintRegistrationService.Reinstall(installInfo)
                .Select(result =>
                {
                    success = true;
                    UpdateRequest(context, Result.Of(new RegisterSuccessResponse()));
                    return result;
                })
                .WhenFatal((warning, errors) =>
                {
                    UpdateRequest(
                        context,
                        Result.Fatal<RegisterSuccessResponse>(
                            errors.ToList(),
                            warning.ToList()));

                    return Task.FromResult(0);
                });

            if (success)
            {
                logger.LogInfo("Service registered!");
                // Close 
                httpListener?.Stop();
                return true;
            }
        }
        else
        {
            logger.LogInfo("Body empty!");
            UpdateRequest(context, Result.Fatal<CpRegistrationRsp>("InvalidBody", "InvalidBody"));
        }

        return false;
    }

    /// <summary>
    /// Every reply uses status 200, so failures show up only in the serialized result body. Closing
    /// the output stream completes the response.
    /// </summary>
    private static void UpdateRequest<T>(HttpListenerContext context, T body)
    {
        var response = context.Response;
        var headers = response.Headers;
        response.StatusCode = 200;
        headers.Add("Access-Control-Allow-Origin", ORIGINS);
        headers.Add("Access-Control-Allow-Methods", CORS_METHODS);
        response.ContentEncoding = Encoding.UTF8;
        response.ContentType = "application/json";
        response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
        response.OutputStream.Close();
    }

    /// <summary>
    /// Disposes the heartbeat timer so that no further timeout check can end the process.
    /// </summary>
    public void Dispose()
    {
        heartBeatCheck.Dispose();
    }
}
