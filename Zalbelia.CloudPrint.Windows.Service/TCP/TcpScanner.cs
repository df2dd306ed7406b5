/*
 * Holds the host name and port of a scanner reached over TCP. It also converts a model scanner,
 * using an empty host and port 0 when those values are null.
 */
using Zalbelia.CloudPrint.Model;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public class TcpScanner
{
    public readonly string HostName;
    public readonly int Port;

    public TcpScanner(string hostName, int port)
    {
        HostName = hostName;
        Port = port;
    }
}

public static class TcpScannerAdapter
{
    public static TcpScanner ToTcpScanner(this Scanner scanner)
    {
        return new TcpScanner(scanner.IPAddress ?? string.Empty, scanner.Port ?? 0);
    }
}
