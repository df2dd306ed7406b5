/*
 * Writes log entries to the local logger and, in the background, to the cloud print service's log
 * endpoint. Each public Log method logs locally right away and then starts a discarded task. That
 * task builds a CloudPrintLog from the caller-tagged token, the arguments, a JSON message with the
 * machine name and this service's universal ID, and the stack trace, then posts it through the
 * Cognito API. The registration config that supplies the universal ID is read through an
 * ExpiringValue.
 */
using Zalbelia.CloudPrint.Model;
using Zalbelia.DataStructure;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace Zalbelia.CloudPrint.Api;
public class CloudPrintLogApi
{
    private readonly CloudPrintCognitoApi cloudPrintCognitoApi;
    private readonly ILogger<CloudPrintLogApi> logger;
    private readonly CloudPrintRegistrationService registrationService;
    private readonly ExpiringValue<CloudPrintConfig?> cloudPrintConfig;

    public CloudPrintLogApi(CloudPrintCognitoApi cloudPrintCognitoApi, CloudPrintRegistrationService registrationService, ILogger<CloudPrintLogApi> logger)
    {
        this.cloudPrintCognitoApi = cloudPrintCognitoApi;
        this.logger = logger;
        this.registrationService = registrationService;
        cloudPrintConfig = new ExpiringValue<CloudPrintConfig?>(LoadConfig, LoadConfigExceptionHandle, new RetryIntervalExponentialBackoff(TimeSpan.FromMinutes(2)), TimeSpan.FromHours(1));
    }

    public void LogError(string token, Exception? exception = null, [CallerMemberName] string caller = "",
        params object[] tokenArgs)
    {
        logger.LogError(exception, token, tokenArgs);
        // The upload runs on the thread pool and its task is discarded, so callers never wait on
        // the network and upload errors never reach them.
        _=Task.Run(() => Log(CloudPrintLogType.ErrorLog, token, exception, caller, tokenArgs));
    }


    public void LogWarn(string token, Exception exception, [CallerMemberName] string caller = "",
        params object[] tokenArgs)
    {
        logger.LogWarning(exception, token, tokenArgs);
        _=Task.Run(() => Log(CloudPrintLogType.WarnLog, token, exception, caller, tokenArgs));
    }

    public void LogInfo(string token, Exception? exception = null, [CallerMemberName] string caller = "",
        params object[] tokenArgs)
    {
        logger.LogInformation(exception, token, tokenArgs);
        _=Task.Run(() => Log(CloudPrintLogType.InfoLog, token, exception, caller, tokenArgs));
    }

    private async Task<IResultMonad<bool>> Log(string logType, string token, Exception? exception, string callMemberName,
        params object[] tokenArgs)
    {
        var log = new CloudPrintLog
        {
            Type = logType,
            Token = GetLogToken(token,callMemberName),
            TokenData = tokenArgs,
            Message = await GetLogMessage(exception),
            StackTrace = exception?.StackTrace
        };
        
        try
        {
            // Reduces the SingleResponse wrapper to its boolean value; exceptions from the
            // request, including a failed login while the header is added, end up in the catch
            // below.
            return Result.Select(await cloudPrintCognitoApi.Post<CloudPrintLog, SingleResponse<bool>>("log", log),
                s => s.Value);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Failed to upload print service log");
            return new ResultError<bool>(new List<BaseMessage>(),new List<BaseMessage>());
        }
    }
    
    private string GetLogToken(string token, string callMemberName)
    {
        // For example, caller "OpenBrowser" and token "Printed {}" give "[OpenBrowser] Printed
        // {}".
        return $"[{callMemberName ?? "UNKNOWN"}] {token}";
    }

    private async Task<string> GetLogMessage(Exception? exception)
    {
        var cloudPrintConfig = await this.cloudPrintConfig.Get();
        
        // When no config is available, the universal ID is sent as Guid.Empty, and null properties
        // are left out of the JSON.
        return JsonConvert.SerializeObject(new CloudPrintLogMessage
        {
            PrintMachineService = new PrintMachineService
            {
                UniversalId = cloudPrintConfig?.UniversalId ?? Guid.Empty,
                MachineName = Environment.MachineName
            },
            ExceptionMessage = exception?.Message ?? string.Empty,
        }, Formatting.None, new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        });
        
    }

    private async Task<(CloudPrintConfig? config, DateTime expires)> LoadConfig()
    {
        return (registrationService.LoadConfig().Unwrap(), DateTime.Now);
    }
    
    private void LoadConfigExceptionHandle(Exception exception)
    {
        logger.LogError(exception, "ErrorLoadingConfig");
    }
}
