/*
 * Contract for a broker the service can start and stop, with an allow list of client ids and
 * callbacks for broker and client lifecycle events.
 */
using System;
using System.Threading.Tasks;

namespace Zalbelia.CloudPrint.Windows.Service;

public interface IMqttBroker : IDisposable
{
    Task Start();
    Task Stop();

    void WhiteList(string clientId);

    void UnWhiteList(string clientId);

    /// <summary>
    /// The callbacks are set-only, so each event takes one handler by assignment rather than a +=
    /// subscription, and callers cannot read it back.
    /// </summary>
    public Func<EventArgs, Task> OnStarted { set; }
    public Func<EventArgs, Task> OnStopped { set; }

    public Func<MqttBrokerClientConnectedEventArgs, Task> OnClientConnected { set; }
    public Func<MqttBrokerClientDisconnectedEventArgs, Task> OnClientDisconnected { set; }
}
