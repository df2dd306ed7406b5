/*
 * Client side of a two-step named-pipe handshake. A background loop connects to the shared pipe,
 * reads a 16-byte GUID, opens a client stream on a pipe named by that GUID's string form, hands it
 * to the INamedPipeClientHandler, and repeats. currentState moves from IDLE to RUNNING in Start
 * and from RUNNING to STOPPING in Stop, each by compare-exchange, and the loop runs only while it
 * reads RUNNING. currentPipe holds the handshake pipe so that Stop and the dispose methods can
 * break a pending connect or read.
 */
using System;
using System.IO.Pipes;
using Microsoft.Extensions.Logging;

namespace Zalbelia.Utils;

public class NamedPipeMultipleClient : IDisposable, IAsyncDisposable
{
    const int IDLE = 0;
    const int RUNNING = 1;
    const int STOPPING = 2;
    int currentState = IDLE;

    private readonly string namedPipe;
    private NamedPipeClientStream? currentPipe;
    private INamedPipeClientHandler namedPipeClientHandler;
    private ILogger<NamedPipeMultipleClient> logger;

    public NamedPipeMultipleClient(string namedPipe, INamedPipeClientHandler namedPipeClientHandler, ILogger<NamedPipeMultipleClient> logger)
    {
        this.namedPipe = namedPipe;
        this.namedPipeClientHandler = namedPipeClientHandler;
        this.logger = logger;
    }

    public void Start()
    {
        // Only a Start from IDLE launches the loop. Nothing shown moves the state back to IDLE, so
        // Start after Stop does nothing.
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
            try
            {
                // just dispose of the current pipe so we come out of whatever blocking call.
                Volatile.Read(ref currentPipe)?.Dispose();
            }
            catch (Exception)
            {
                // just ignore
            }
        }
    }

    private async Task MainLoop()
    {
        // Sixteen bytes, the size of a GUID.
        var buffer = new byte[4 * 4];
        while (Volatile.Read(ref currentState) == RUNNING)
        {
            try
            {
                await using var initialPipe = new NamedPipeClientStream(".", namedPipe, PipeDirection.InOut, PipeOptions.Asynchronous);
                Volatile.Write(ref currentPipe, initialPipe);
                await initialPipe.ConnectAsync();
                var readGuidBytes = await initialPipe.ReadAsync(buffer);
                // A short read skips the connection, and the loop reconnects from scratch.
                if (readGuidBytes == buffer.Length)
                {
                    var connectionId = new Guid(buffer);
                    // The stream is created unconnected; the handler must connect it before any
                    // I/O.
                    var namedPipeClientStream = new NamedPipeClientStream(".", connectionId.ToString(), PipeDirection.InOut, PipeOptions.Asynchronous);
                    await using (namedPipeClientStream)
                    {
                        // The handshake pipe stays open until the handler returns. Stop disposes
                        // only that pipe, so a running handler is not interrupted.
                        await namedPipeClientHandler.Run(namedPipeClientStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, including the one caused by Stop disposing the pipe, and
                // the loop re-checks the state at once with no delay.
                logger.LogError(ex, ex.Message);
            }
        }
    }

    public void Dispose()
    {
        try
        {
            // just dispose of the current pipe so we come out of whatever blocking call.
            Volatile.Read(ref currentPipe)?.Dispose();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
        }
    }

    public async ValueTask DisposeAsync()
    {
        var pipe = Volatile.Read(ref currentPipe);
        if (pipe != null)
        {
            try
            {
                // just dispose of the current pipe so we come out of whatever blocking call.
                await pipe.DisposeAsync();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
            }
        }
    }
}
