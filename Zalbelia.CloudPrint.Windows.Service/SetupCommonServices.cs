/*
 * Registers the service's classes as singletons and then, once a provider exists, wires the
 * message handlers into the router and starts either the install flow or the updater. Setup must
 * run on the collection before the provider is built, and RegisterHandlers runs on the built
 * provider. Because every type is a singleton, the handler instances given to the router are the
 * same instances that any other consumer resolves. RegisterHandlers also keeps the provider in a
 * static field.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Messaging;
using Zalbelia.CloudPrint.Model.Messaging;
using Zalbelia.CloudPrint.Printers;
using Zalbelia.CloudPrint.Printers.Windows;
using Zalbelia.CloudPrint.Windows.Service.MQTT;
using Zalbelia.CloudPrint.Windows.Service.TCP;

namespace Zalbelia.CloudPrint.Windows.Service;

public static class SetupCommonServices
{
    private static IServiceProvider serviceProvider;

    /// <summary>
    ///     Setup service collection.
    /// </summary>
    /// <param name="collection"></param>
    public static void Setup(IServiceCollection collection)
    {
        // Each type is registered as a singleton: the container creates it once, on first request,
        // and then shares it. IAppData and the loggers are not added here.
        collection.AddSingleton<CloudPrintPublicApi>()
            .AddSingleton<IMachinePrinterService, WindowsPrinterService>()
            .AddSingleton<CloudPrintRegistrationService>()
            .AddSingleton<CognitoAuthService>()
            .AddSingleton<CloudPrintCognitoApi>()
            .AddSingleton<FilePushJobApiService>()
            .AddSingleton<CloudPrintCredentialStore>()
            .AddSingleton<PrinterStorageService>()
            .AddSingleton<FilePushDirectoryMapsStorageService>()
            .AddSingleton<SqsConnectionService>()
            .AddSingleton<S3ConnectionService>()
            .AddSingleton<MessageDeserializerService>()
            .AddSingleton<MessageRouter>()
            .AddSingleton<PingMessageHandler>()
            .AddSingleton<RefreshPrintersHandler>()
            .AddSingleton<RegisterHttpListener>()
            .AddSingleton<InstallSetup>()
            .AddSingleton<BrowserOpenService>()
            .AddSingleton<PrintJobHandler>()
            .AddSingleton<S3Downloader>()
            .AddSingleton<PrintJobStorageService>()
            .AddSingleton<CloudPrintLogApi>()
            .AddSingleton<CloudPrintUpdater>()
            .AddSingleton<RestartWindowsService>()
            .AddSingleton<RpcService>()
            .AddSingleton<ScannerContextCollectionFactory>()
            .AddSingleton<MqttScannerContextFactory>()
            .AddSingleton<TcpScannerContextFactory>()
            .AddSingleton<MqttMessageHandler>()
            .AddSingleton<TcpMessageHandler>()
            .AddSingleton<ScannerJobApiService>()
            .AddSingleton<ScannersStorageService>()
            .AddSingleton<PrintMachineStorageService>()
            .AddSingleton<FilePushJobChangeHandler>();
    }

    /// <summary>
    /// Ping, refresh-printers, file-push-job-change and print-job requests each get their handler,
    /// and every handler is registered under its message type.
    /// </summary>
    public static void RegisterHandlers(this IServiceProvider serviceProvider)
    {
        SetupCommonServices.serviceProvider = serviceProvider;
        var messageRouter = serviceProvider.GetService<MessageRouter>();
        serviceProvider.Register<PingMessageHandler, PingReq>(messageRouter)
            .Register<RefreshPrintersHandler, RefreshPrintersReq>(messageRouter)
            .Register<FilePushJobChangeHandler, FilePushJobChangeReq>(messageRouter)
            .Register<PrintJobHandler, PrinterJobReq>(messageRouter);
        var appData = serviceProvider.GetService<IAppData>()!;
        // When appData.Register is true, the install setup starts and the updater is not resolved
        // here.
        if (appData.Register)
        {
            var installSetup = serviceProvider.GetService<InstallSetup>();
            installSetup!.Start();
        }
        else
        {
            // The result is discarded. The call only makes the container construct the
            // CloudPrintUpdater singleton.
            serviceProvider.GetService<CloudPrintUpdater>();
        }
    }

    /// <summary>
    /// Resolves the handler singleton, registers it with the router for TMessage, and returns the
    /// provider so that calls can be chained. The constraint makes the handler type match the
    /// message it is registered for.
    /// </summary>
    private static IServiceProvider Register<TService, TMessage>(this IServiceProvider provider,
        MessageRouter messageRouter) where TService : IMessageHandler<TMessage> where TMessage : IPrintCloudMessage
    {
        var handler = provider.GetService<TService>()!;
        messageRouter.RegisterHandler<TMessage>(handler);
        return provider;
    }
}
