/*
 * Ends the running process on purpose. CrashServiceForRestart throws an unhandled exception on a
 * new thread, which in .NET terminates the process.
 */
using Microsoft.Extensions.Hosting;

namespace Zalbelia.CloudPrint.Windows.Service;

public class RestartWindowsService
{
    private ILogger<RestartWindowsService> logger;
    private IHostApplicationLifetime hostApplicationLifetime;

    public RestartWindowsService(ILogger<RestartWindowsService> logger, IHostApplicationLifetime hostApplicationLifetime)
    {
        this.logger = logger;
        this.hostApplicationLifetime = hostApplicationLifetime;
    }
    
    public virtual void CrashServiceForRestart()
    {
        // A separate thread lets the caller return at once, and nothing on that thread catches the
        // exception.
        var thread = new Thread(() =>
        {
            throw new Exception("Force restart...");
        });
        thread.Start();
    }
}
