/*
 * Hosts the Windows service: the first argument without a -- prefix picks the environment and
 * --register turns on registration, both kept in one shared AppData. Three background workers are
 * added, and handlers are registered on the built provider before Run.
 */
using Zalbelia.CloudPrint.Interface;
using Zalbelia.CloudPrint.Windows.Service;
using Zalbelia.CloudPrint.Windows.Service.Services;

// Usage: Zalbelia.CloudPrint.Windows.Service [env] [--register]; an empty env means prod.
var env = args.FirstOrDefault(arg => !arg.StartsWith("--")) ?? string.Empty;
var register = args.Contains("--register");

var builder = Host.CreateApplicationBuilder();
builder.Services.AddWindowsService(options => options.ServiceName = "ZalbeliaCloudPrint");
builder.Services.AddSingleton<IAppData>(new AppData(env, register));
SetupCommonServices.Setup(builder.Services);
builder.Services.AddHostedService<SqsWorkerService>();
builder.Services.AddHostedService<ScannerWorkerService>();
builder.Services.AddHostedService<FilePushWorkerService>();

var host = builder.Build();
host.Services.RegisterHandlers();
host.Run();
