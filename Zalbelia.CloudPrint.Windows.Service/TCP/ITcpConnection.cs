/*
 * TCP counterpart of IMqttConnection: set-only callbacks for connects, disconnects and incoming
 * messages, plus Connect and Disconnect but no Publish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service.TCP;

public interface ITcpConnection
{
    public Func<TcpConnectionConnectedEventArgs, Task> OnConnected { set; }
    public Func<TcpConnectionDisconnectedEventArgs, Task> OnDisconnected { set; }
    public Func<TcpConnectionMessageReceivedEventArgs, Task> OnMessageReceived { set; }

    Task Connect(CancellationToken cancellationToken);
    Task Disconnect(CancellationToken cancellationToken);
}
