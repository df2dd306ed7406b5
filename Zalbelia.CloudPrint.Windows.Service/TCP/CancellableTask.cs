/*
 * Wraps a task factory so that the task starts at most once and can be cancelled and awaited
 * together, with the cancellation exception swallowed.
 */
namespace Zalbelia.CloudPrint.Windows.Service.TCP;

internal class CancellableTask : IDisposable
{
    /// <summary>
    /// A shared placeholder that is never started, so calling Cancel on it returns at once.
    /// </summary>
    public static readonly CancellableTask CompletedTask = new(_ => Task.CompletedTask);
    private readonly CancellationTokenSource CancellationTokenSource = new();
    private readonly Func<CancellationToken, Task> CreateTask;
    private bool Cancelled;
    private Task RunningTask = Task.CompletedTask;

    private bool Started;

    public CancellableTask(Func<CancellationToken, Task> createTask)
    {
        CreateTask = createTask;
    }

    public void Dispose()
    {
        CancellationTokenSource.Dispose();
    }

    public void Start()
    {
        if (Started) return;

        RunningTask = CreateTask(CancellationTokenSource.Token);
        Started = true;
    }

    public async Task Cancel()
    {
        // Cancel does nothing before Start, and nothing after a cancel has completed.
        if (!Started || Cancelled) return;

        await CancellationTokenSource.CancelAsync();
        try
        {
            // A fault other than cancellation propagates from here and leaves Cancelled false.
            await RunningTask;
        }
        catch (OperationCanceledException)
        {
            // the task ended through the cancellation asked for here
        }
        Cancelled = true;
    }
}
