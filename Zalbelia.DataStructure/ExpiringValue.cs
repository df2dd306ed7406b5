/*
 * Lazily loads a value through the supplied loader and caches it until the expiry time the loader
 * returns, then reloads it in the background while still serving the old value. All transitions
 * run through HandleEvent and swap an immutable state object with a compare-and-exchange, so a
 * thread that loses the race re-dispatches its event against the new state. Timers drive the
 * time-based events: a loaded value fires Expired at its expiry, a failed first load retries after
 * an interval, and a failed reload retries until one succeeds. Get never blocks; its task
 * completes at once or when the pending load finishes.
 */
#nullable enable
namespace Zalbelia.DataStructure;

public partial class ExpiringValue<T> {
    private IState currentState = new PendingState();

    private readonly Func<Task<(T, DateTime)>> loadable;
    private readonly Action<Exception> errorHandler;
    private readonly IRetryIntervalCalculate retryIntervalCalculate;
    /// <summary>
    /// Minimum age a loaded value must reach before an Expired event may start a reload; earlier
    /// expirations are ignored.
    /// </summary>
    private readonly TimeSpan refreshBackPressure;
    
    public ExpiringValue(Func<Task<(T,DateTime)>> loadable, Action<Exception> errorHandler, IRetryIntervalCalculate retryIntervalCalculate, TimeSpan refreshBackPressure) {
        this.loadable = loadable;
        this.errorHandler = errorHandler;
        this.retryIntervalCalculate = retryIntervalCalculate;
        this.refreshBackPressure = refreshBackPressure;
    }
    
    /// <summary>
    /// Each call gets its own task completion source, completed by whichever state handles the
    /// request.
    /// </summary>
    public Task<T> Get() {
        var request = new Request();
        HandleEvent(request);
        return request.TaskCompletionSource.Task;
    }

    public void Expire() {
        HandleEvent(new Expired());
    }
    
    /// <summary>
    /// Single dispatch point; handlers call it recursively to retry an event after losing a state
    /// race.
    /// </summary>
    private void HandleEvent(IEvent @event)
    {
        switch (@event) {
            case Load load:
                HandleLoad(load);
                break;
            case LoadSuccess success:
                HandleSuccess(success);
                break;
            case LoadFailed failed:
                HandleError(failed);
                break;
            case Expired expired:
                HandleExpired(expired);
                break;
            case ReloadFailed reloadFailed:
                HandleReloadFailed(reloadFailed);
                break;
            case RetryTimeout timeout:
                HandleRetryReload(timeout);
                break;
            case Request request:
                HandleRequest(request);
                break;
            default:
                throw new Exception($"Unknown event passed {@event.GetType()}");
        }
    }

    /// <summary>
    /// Only PendingState moves to LoadingState, and only the thread whose swap succeeds starts the
    /// loader task, so concurrent loads for one instance are avoided. Any other state drops the
    /// event.
    /// </summary>
    private void HandleLoad(Load @event) {
        var state = Volatile.Read(ref currentState);

        if (state is PendingState) {
            var newState = new LoadingState();
            if (SetState(newState, state)) {
                _ = Task.Run(async () => {
                    try {
                        var (value,expires) = await loadable();
                        HandleEvent(new LoadSuccess(value, expires));
                    } catch (Exception e) {
                        errorHandler(e);
                        HandleError(new LoadFailed(e));
                    }
                });
            } else {
                // Lost the race: re-dispatch, and the next pass sees LoadingState and does
                // nothing.
                HandleEvent(@event);
            }
        }
    }

    private bool SetState(IState newState, IState expectedCurrentState) {
        return Interlocked.CompareExchange(ref currentState, newState, expectedCurrentState) == expectedCurrentState;
    }

    private void FireExpiredEvent(object? _) {
        HandleEvent(new Expired());
    }
    
    private void HandleSuccess(LoadSuccess success) {
        var state = Volatile.Read(ref currentState);

        if (state is LoadingState loadingState) {
            // The timer is due at the expiry and then repeats with the same period, so Expired
            // keeps firing if a reload is refused.
            var timeSpan = CalculateTimeSpan(success.Expires);
            
            var timer = new Timer(FireExpiredEvent, null, timeSpan, timeSpan);
            var newState = new LoadedState(success.Value, success.Expires, timer);
            
            if (SetState(newState, state)) {
                loadingState.NotifySuccess(success.Value);
            }
            else {
                // The unused state's timer is disposed so it cannot fire Expired later.
                newState.Dispose();
                HandleEvent(success);
            }
        }
    }

    /// <summary>
    /// First-load failure: waiters receive the loader's exception, and a timer puts the instance
    /// back to PendingState and fires Load, so the next attempt happens without a new Get.
    /// </summary>
    private void HandleError(LoadFailed failed) {
        var state = Volatile.Read(ref currentState);

        if (state is LoadingState loadingState) {
            ErrorState? newState = null;
            
            // Always asks for the interval of attempt 1; the first-load path keeps no attempt
            // count.
            var timespan = retryIntervalCalculate.Next(1);
            var timer = new Timer(_ => {
                // The callback captures newState before it is assigned, so a tick before
                // assignment does nothing.
                if(newState is null) {
                    return;
                }
                
                // Only the tick that swaps out this exact ErrorState stops its timer and starts a
                // load.
                if(SetState(new PendingState(), newState)) {
                    newState.Dispose();
                    HandleEvent(new Load());
                }
            }, null, timespan, timespan);
            
            newState = new ErrorState(timer);
            
            if (SetState(newState, state)) {
                loadingState.NotifyError(failed.Error);
            }
            else {
                HandleEvent(failed);
                newState.Dispose();
            }
        }
    }

    private void HandleExpired(Expired @event) {
        var state = Volatile.Read(ref currentState);

        switch (state) {
            case LoadedState loadedState:
                var reloadingState = new ReloadingState(loadedState.Value, 1);

                // Back pressure: with refreshBackPressure of 10 s and a value loaded 4 s ago this
                // is false, so the expiration is ignored and LoadedState keeps its timer.
                if (DateTime.UtcNow.Subtract(refreshBackPressure) > loadedState.LoadedOn) {
                    if (SetState(reloadingState, state)) {
                        // The old expiry timer is stopped only after this thread has won the swap.
                        loadedState.Dispose();
                        HandleReload(reloadingState, @event);
                    }
                    else {
                        HandleEvent(@event);
                    }
                }

                break;
            case ReloadFailedState failedState:
                // Stops the retry timer before the swap; the attempt count carried into
                // ReloadingState grows by one.
                failedState.Dispose();
                reloadingState = new ReloadingState(failedState.Value, failedState.Number + 1);
                if (SetState(reloadingState, state)) {
                    HandleReload(reloadingState, @event);
                }
                else {
                    HandleEvent(@event);
                }

                break;
        }
    }
    
    /// <summary>
    /// Time from now until the UTC form of the expiry; an expiry already in the past falls back to
    /// the first retry interval instead of a negative delay.
    /// </summary>
    private TimeSpan CalculateTimeSpan(DateTime time) {
        var timeUntilFire = time.ToUniversalTime().Subtract(DateTime.UtcNow);
        
        if (timeUntilFire.TotalMilliseconds < 0.0) {
            return retryIntervalCalculate.Next(1);
        }

        return timeUntilFire;
    }
    
    /// <summary>
    /// Here currentState is the parameter, not the field: it is the state this reload replaces and
    /// the expected value of the swap. The old value is still served while the loader runs.
    /// </summary>
    private void HandleReload(IState currentState, IEvent @event) {
        _ = Task.Run(async () => {
            try {
                var (result, expires) = await loadable();
                var timeSpan = CalculateTimeSpan(expires);
                
                var timer = new Timer(FireExpiredEvent, null, timeSpan, timeSpan);
                var newState = new LoadedState(result, expires, timer);
                
                if (!SetState(newState, currentState)) {
                    newState.Dispose();
                    // If the state moved on, the event is re-dispatched instead of overwriting the
                    // newer state.
                    HandleEvent(@event);
                } else {
                    // A retry from ReloadFailedState stops that state's retry timer.
                    (currentState as IDisposable)?.Dispose();
                }
            } catch (Exception e) {
                errorHandler(e);
                HandleEvent(new ReloadFailed());
            }
        });
    }
    
    private void HandleReloadFailed(ReloadFailed @event) {
        var state = Volatile.Read(ref currentState);

        if (state is ReloadingState reloadingState) {
            // The wait comes from the attempt count of the failed reload: Number 1 waits Next(1)
            // and leaves ReloadFailedState with Number 2.
            var time = retryIntervalCalculate.Next(reloadingState.Number);
            // The timer repeats with that period, retrying the reload on every tick while the
            // state stays ReloadFailedState.
            var timer = new Timer(_ => HandleRetryReload(@event), null, time, time);
            var newState = new ReloadFailedState(reloadingState.Value, reloadingState.Number + 1, timer);

            if (!SetState(newState, state)) {
                timer.Dispose();
            }
        }
    }

    private void HandleRetryReload(IEvent @event) {
        // Reuses the ReloadFailedState as the expected state, so a successful retry goes straight
        // to LoadedState.
        if (Volatile.Read(ref currentState) is ReloadFailedState state) {
            HandleReload(state, @event);
        }
    }
    
    private void HandleRequest(Request request) {
        var state = Volatile.Read(ref currentState);

        switch (state) {
            // Starts the load, then handles the request again so it is queued as a waiter of the
            // new LoadingState.
            case PendingState:
                HandleEvent(new Load());
                HandleEvent(request);
                break;
            // Loaded, reloading and reload-failed states all answer at once with the cached value,
            // even while a refresh is running or failing.
            case LoadedState loadedState:
                request.TaskCompletionSource.TrySetResult(loadedState.Value);
                break;
            case ReloadingState reloadingState:
                request.TaskCompletionSource.TrySetResult(reloadingState.Value);
                break;
            case LoadingState loadingState: {
                loadingState.Add(request.TaskCompletionSource);
                // The barrier and re-read close the gap where the load finished and notified
                // waiters before this one was added. If the state changed, the request is handled
                // again, and TrySetResult makes a second completion harmless.
                Interlocked.MemoryBarrier();

                if (Volatile.Read(ref currentState) != state) {
                    HandleRequest(request);
                }

                break;
            }
            case ReloadFailedState reloadFailedState:
                request.TaskCompletionSource.TrySetResult(reloadFailedState.Value);
                break;
            case ErrorState:
                // Waiters during the load saw the loader's exception; requests arriving afterwards
                // get this generic exception until the retry timer reloads.
                request.TaskCompletionSource.SetException(new FailedToLoadException("Failed to load resource"));
                break;
            default:
                request.TaskCompletionSource.SetException(new UnknownStateException($"Unknown state of {state.GetType()}"));
                break;
        }
    }

    private class PendingState : IState;

    /// <summary>
    /// Collects the tasks of requests that arrive while the first load runs; the lock guards the
    /// list because Add and the notify methods run on different threads.
    /// </summary>
    private class LoadingState : IState {
        private object myLock = new();
        private readonly List<TaskCompletionSource<T>> waiters = new();

        public void Add(TaskCompletionSource<T> task) {
            lock (myLock) {
                this.waiters.Add(task);
            }
        }

        public void NotifySuccess(T value) {
            lock (myLock) {
                foreach (var w in this.waiters) {
                    w.TrySetResult(value);
                }
            }
        }

        public void NotifyError(Exception e) {
            lock (myLock) {
                foreach (var w in this.waiters) {
                    w.TrySetException(e);
                }
            }
        }
    }

    private class LoadedState : IState, IDisposable {
        public readonly T Value;
        /// <summary>
        /// UTC construction time, compared against by the back-pressure check in HandleExpired.
        /// </summary>
        public readonly DateTime LoadedOn = DateTime.UtcNow;
        public readonly DateTime Expires;

        private Timer? reloadTimer;

        public LoadedState(T value, DateTime expires, Timer reloadTimer) {
            this.Value = value;
            this.Expires = expires;
            this.reloadTimer = reloadTimer;
        }

        public void Dispose() {
            if (this.reloadTimer is not null) {
                try {
                    this.reloadTimer.Dispose();
                    this.reloadTimer = null;
                } catch (Exception) {
                    
                }
            }
        }
    }

    private class ReloadingState : IState {
        public readonly T Value;
        public readonly int Number;

        public ReloadingState(T value, int number) {
            this.Value = value;
            this.Number = number;
        }
    }

    private class ReloadFailedState : IState, IDisposable {
        public readonly T Value;
        public int Number;
        public DateTime lastLoad = DateTime.Now;
        private Timer? timer;

        public ReloadFailedState(T value, int number, Timer timer) {
            this.Value = value;
            this.Number = number;
            this.timer = timer;
        }

        public void Dispose() {
            try {
                if (this.timer is not null) {
                    this.timer.Dispose();
                    this.timer = null;
                }
            } catch (Exception) {
                
            }
        }
    }
    
    private class ErrorState : IState, IDisposable {
        private Timer? timer;

        public ErrorState(Timer timer) {
            this.timer = timer;
        }

        public void Dispose() {
            if (this.timer is not null) {
                try {
                    this.timer.Dispose();
                } catch (Exception) {
                    
                }
            }
        }
    }

    private class Load : IEvent;

    private class LoadSuccess : IEvent {
        public readonly T Value;
        public readonly DateTime Expires;

        public LoadSuccess(T value, DateTime expires) {
            this.Value = value;
            this.Expires = expires;
        }
    }

    public class LoadFailed : IEvent {
        public readonly Exception Error;
        

        public LoadFailed(Exception error) {
            Error = error;
        }
    }

    private class Expired : IEvent;

    private class ReloadFailed : IEvent;

    private class RetryTimeout : IEvent;
    
    private class Request : IEvent {
        public readonly TaskCompletionSource<T> TaskCompletionSource;

        public Request() {
            this.TaskCompletionSource = new();
        }
    }
}
