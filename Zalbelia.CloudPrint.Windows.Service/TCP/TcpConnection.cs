/*
 * Keeps a TCP connection to a scanner open and turns each line the scanner sends into a message
 * event. Connect opens the socket, raises OnConnected, and only then starts the background read
 * loop. A failure at any step raises OnDisconnected with Terminated false. When the scanner closes
 * the stream, the loop swaps in a fresh TcpClient and raises a non-terminated disconnect under the
 * token that Connect received. Disconnect stops the loop, closes the client and raises a
 * terminated disconnect.
 */
using System.Net.Sockets;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public class TcpConnectionConnectedEventArgs : EventArgs
{
    public readonly CancellationToken CancellationToken;

    public TcpConnectionConnectedEventArgs(CancellationToken cancellationToken)
    {
        CancellationToken = cancellationToken;
    }
}

public class TcpConnectionDisconnectedEventArgs : EventArgs
{
    public readonly CancellationToken CancellationToken;
    public readonly bool Terminated;

    public TcpConnectionDisconnectedEventArgs(bool terminated, CancellationToken cancellationToken)
    {
        Terminated = terminated;
        CancellationToken = cancellationToken;
    }
}

public class TcpConnectionMessageReceivedEventArgs : EventArgs
{
    public readonly string Payload;

    public TcpConnectionMessageReceivedEventArgs(string payload)
    {
        Payload = payload;
    }
}

public class TcpConnection : ITcpConnection
{
    private TcpClient Client;
    private readonly TcpScanner Scanner;
    /// <summary>
    /// Starts as the never-started placeholder, so the catch in Connect can cancel it safely even
    /// when no loop has started.
    /// </summary>
    private CancellableTask ListeningTask = CancellableTask.CompletedTask;
    /// <summary>
    /// Kept so that a disconnect raised later from the read loop carries the token that Connect
    /// received.
    /// </summary>
    private CancellationToken ConnectCancellationToken;

    public TcpConnection(TcpScanner scanner)
    {
        Scanner = scanner;
        Client = new TcpClient();
    }

    public Func<TcpConnectionConnectedEventArgs, Task> OnConnected { get; set; } = _ => Task.CompletedTask;
    public Func<TcpConnectionDisconnectedEventArgs, Task> OnDisconnected { get; set; } = _ => Task.CompletedTask;

    public Func<TcpConnectionMessageReceivedEventArgs, Task> OnMessageReceived { get; set; } = _ => Task.CompletedTask;

    public async Task Connect(CancellationToken cancellationToken)
    {
        ConnectCancellationToken = cancellationToken;
        try
        {
            await Client.ConnectAsync(Scanner.HostName, Scanner.Port, cancellationToken);
            await OnConnected(new TcpConnectionConnectedEventArgs(cancellationToken));
            // The loop starts only after OnConnected has run, so no line is dispatched before the
            // connected handler finishes.
            ListeningTask = new CancellableTask(GetListeningTask);
            ListeningTask.Start();
        }
        catch
        {
            await ListeningTask.Cancel();
            await OnDisconnected(new TcpConnectionDisconnectedEventArgs(false, cancellationToken));
        }
    }

    private async Task GetListeningTask(CancellationToken cancellationToken)
    {
        await using var networkStream = Client.GetStream();
        await using var bufferedStream = new BufferedStream(networkStream);
        using var streamReader = new StreamReader(bufferedStream);
        while (!cancellationToken.IsCancellationRequested)
            try
            {
                // ReadLineAsync returns null when the scanner ends the stream, and the loop then
                // exits to the reconnect path.
                if (await streamReader.ReadLineAsync(cancellationToken) is not { } line) break;
                await OnMessageReceived(new TcpConnectionMessageReceivedEventArgs(line));
            }
            catch
            {
                // A failed read or a failed handler pauses for 10 seconds before the next read.
                // Cancellation during the pause throws, and that ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(10), cancellationToken);
            }

        // The scanner closed the connection (no Disconnect asked for it): the context reconnects
        // with a new client, as a client that has been connected cannot connect again.
        if (!cancellationToken.IsCancellationRequested)
        {
            Client = new TcpClient();
            await OnDisconnected(new TcpConnectionDisconnectedEventArgs(false, ConnectCancellationToken));
        }
    }

    public async Task Disconnect(CancellationToken cancellationToken)
    {
        // The loop is cancelled first, so it does not see the closed socket and report a second,
        // non-terminated disconnect.
        await ListeningTask.Cancel();
        Client.Close();
        await OnDisconnected(new TcpConnectionDisconnectedEventArgs(true, cancellationToken));
    }
}
