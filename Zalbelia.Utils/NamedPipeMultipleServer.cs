/*
 * Server side of the handshake. A background loop owns a single-instance message-mode pipe under
 * pipeName, and handles each client in turn. It creates a GUID, writes its bytes, and starts a
 * task that serves a new pipe named by that GUID. It then waits until the client has read the id
 * and disconnects to accept the next client. Per-connection pipes sit in the pipes dictionary from
 * creation until their handler ends, and Pipes exposes them. State moves from IDLE to RUNNING to
 * STOPPING by compare-exchange, and currentPipe lets Stop break a pending wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using Microsoft.Extensions.Logging;

namespace Zalbelia.Utils;

public class NamedPipeMultipleServer : IDisposable
{
    const int IDLE = 0;
    const int RUNNING = 1;
    const int STOPPING = 2;
    int currentState = IDLE;

    private string pipeName;
    private readonly INamedPipeServerHandler namedPipeServerHandler;
    /// <summary>
    /// Concurrency level 2 and initial capacity 16. Entries are keyed by connection id so each
    /// handler task can remove its own.
    /// </summary>
    private ConcurrentDictionary<Guid, NamedPipeServerStream> pipes = new ConcurrentDictionary<Guid, NamedPipeServerStream>(2, 16);
    private NamedPipeServerStream? currentPipe = null;
    private readonly ILogger<NamedPipeMultipleServer> logger;

    public NamedPipeMultipleServer(string pipeName, INamedPipeServerHandler namedPipeServerHandler, ILogger<NamedPipeMultipleServer> logger)
    {
        this.pipeName = pipeName;
        this.namedPipeServerHandler = namedPipeServerHandler;
        this.logger = logger;
    }

    public void Start()
    {
        var prevState = Interlocked.CompareExchange(ref currentState, RUNNING, IDLE);
        if (prevState == IDLE)
        {
            Task.Run(async () => { await MainLoop(); });
        }
    }

    public void Stop()
    {
        var prevState = Interlocked.CompareExchange(ref currentState, STOPPING, RUNNING);
        if (prevState == RUNNING)
        {
            Volatile.Read(ref currentPipe)?.Dispose();
        }
    }

    public IEnumerable<NamedPipeServerStream> Pipes => pipes.Values;

    private async Task MainLoop()
    {
        while (Volatile.Read(ref currentState) == RUNNING)
        {
            try
            {
                logger.LogInformation("Starting named pipe loop");
                // Only one instance may exist under this name, so handshakes are served one at a
                // time.
                var initialPipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumberOfServerInstances: 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                await using (initialPipe)
                {
                    Volatile.Write(ref currentPipe, initialPipe);
                    while (Volatile.Read(ref currentState) == RUNNING)
                    {
                        await initialPipe.WaitForConnectionAsync();
                        var connectionId = Guid.NewGuid();
                        await initialPipe.WriteAsync(connectionId.ToByteArray());
                        HandleNewConnection(connectionId);
                        // The client reads its connection id before the handshake pipe is freed for the next one.
                        initialPipe.WaitForPipeDrain();
                        initialPipe.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                // After any failure the handshake pipe is rebuilt five seconds later. When Stop
                // disposes it the wait also ends here, so the loop exits only after that delay.
                await Task.Delay(TimeSpan.FromSeconds(5));
            }
        }
    }

    private void HandleNewConnection(Guid connectionId)
    {
        Task.Run(async () =>
        {
            var pipe = new NamedPipeServerStream(connectionId.ToString(), PipeDirection.InOut, maxNumberOfServerInstances: 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
            await using (pipe)
            {
                // TryAdd fails only for an id already present; in that case the pipe is disposed
                // without being served.
                if (pipes.TryAdd(connectionId, pipe))
                {
                    try
                    {
                        await pipe.WaitForConnectionAsync();
                        await namedPipeServerHandler.Run(connectionId, pipe);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, ex.Message);
                    }
                    finally
                    {
                        // Runs whether the handler completes or throws, so Pipes lists only
                        // connections still being served.
                        pipes.TryRemove(connectionId, out _);
                    }
                }
            }
        });
    }

    public void Dispose()
    {
        // Stops first so no new handshake is accepted. Disposing each tracked pipe then breaks its
        // handler's I/O, and each handler's finally removes its entry.
        Stop();

        foreach (var p in pipes.Values)
        {
            try
            {
                p.Dispose();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
            }
        }
    }
}
