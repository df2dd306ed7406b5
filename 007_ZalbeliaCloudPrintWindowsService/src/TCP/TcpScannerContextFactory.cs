using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public class TcpScannerContextFactory
{
    private readonly ILoggerFactory LoggerFactor;

    public TcpScannerContextFactory(ILoggerFactory loggerFactor)
    {
        LoggerFactor = loggerFactor;
    }

    public TcpScannerContext Create(Scanner scanner, ITcpConnection connection,
        ITcpMessageHandler messageHandler)
    {
        var logger = LoggerFactor.CreateLogger<ITcpScannerState>();
        return new TcpScannerContext(scanner, connection, messageHandler, logger);
    }
}
