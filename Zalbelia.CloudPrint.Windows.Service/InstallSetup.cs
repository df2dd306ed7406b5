using Zalbelia.CloudPrint.Api;
using Zalbelia.CloudPrint.Interface;

namespace Zalbelia.CloudPrint.Windows.Service;

/// <summary>
/// This is hopefully a temporary class used to start the setup http listener that registers cloud print with the cloud print orchestrator system.
/// </summary>
public class InstallSetup
{
    private readonly RegisterHttpListener registerHttpListener;
    private readonly IMachinePrinterService machinePrinterService;

    public InstallSetup(RegisterHttpListener registerHttpListener, IMachinePrinterService machinePrinterService)
    {
        this.registerHttpListener = registerHttpListener;
        this.machinePrinterService = machinePrinterService;
    }
    
    public void Start()
    {
        registerHttpListener.Start(8085);
    }
}
