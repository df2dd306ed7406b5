/*
 * Creates a TcpScannerContext for a scanner, connection and message handler. Each context gets its
 * own logger, categorized under ITcpScannerState.
 */
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public class TcpScannerContextFactory
{
    private readonly ILoggerFactory LoggerFactory;

    public TcpScannerContextFactory(ILoggerFactory loggerFactory)
    {
        LoggerFactory = loggerFactory;
    }

    public TcpScannerContext Create(Scanner scanner, ITcpConnection connection,
        ITcpMessageHandler messageHandler)
    {
        var logger = LoggerFactory.CreateLogger<ITcpScannerState>();
        return new TcpScannerContext(scanner, connection, messageHandler, logger);
    }
}
