/*
 * Opens a URL through the operating system shell so its default handler, usually a browser,
 * receives it; a failure to start is logged instead of thrown.
 */
using System.Diagnostics;

namespace Zalbelia.CloudPrint.Api;

public class BrowserOpenService
{
    private readonly CloudPrintLogApi apiLogger;
    
    public BrowserOpenService(CloudPrintLogApi logger)
    {
        this.apiLogger = logger;
    }
    
    public void OpenBrowser(string url)
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }catch (Exception e)
        {
            // The caller is passed explicitly so that url fills the params token arguments, and
            // the uploaded token reads "[Zalbelia.CloudPrint.Api.BrowserOpenService] Error opening
            // url {}".
            apiLogger.LogError("Error opening url {}", e, typeof(BrowserOpenService).FullName!, url);
        }
    }
}
