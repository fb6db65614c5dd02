// The phone stand-in (stands in for the Android phone): its one UI thread, as the app's dispatcher and
// synchronisation context, and the idle check the phone waits for before it shows the screen.
using System.Collections.Concurrent;

namespace Device;

sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int running, operations;
    long lastWork = Environment.TickCount64;

    /// <summary>Called with what went wrong in work on the UI thread; the thread goes on.</summary>
    public Action<Exception> Error = e => Console.Error.WriteLine(e);

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
        thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == thread;

    /// <summary>Async void work (the app's event handlers) begun on this thread and not yet finished.</summary>
    public int Operations => Volatile.Read(ref operations);

    /// <summary>Nothing queued or running for the given time.</summary>
    public bool IdleFor(int ms) => queue.Count == 0 && Volatile.Read(ref running) == 0
        && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= ms;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var work in queue.GetConsumingEnumerable())
        {
            Volatile.Write(ref running, 1);
            try { work(); }
            catch (Exception e) { Error(e); }
            finally
            {
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                Volatile.Write(ref running, 0);
            }
        }
    }

    /// <summary>Runs f on the UI thread and waits for it; its exception is thrown here.</summary>
    public T Invoke<T>(Func<T> f)
    {
        if (IsUiThread) return f();
        T result = default;
        Exception error = null;
        using var done = new ManualResetEventSlim();
        queue.Add(() =>
        {
            try { result = f(); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        });
        done.Wait();
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(error);
        return result;
    }

    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() => Interlocked.Increment(ref operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    // IDispatcher and IDispatcherProvider: every thread's dispatcher is the UI thread's.
    public bool IsDispatchRequired => !IsUiThread;
    public bool Dispatch(Action action) { queue.Add(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => queue.Add(action), TaskScheduler.Default);
        return true;
    }
    public IDispatcherTimer CreateTimer() => new Timer(this);
    public IDispatcher GetForCurrentThread() => this;

    sealed class Timer : IDispatcherTimer
    {
        readonly UiThread ui;
        System.Threading.Timer timer;
        public Timer(UiThread ui) => this.ui = ui;
        public TimeSpan Interval { get; set; } = TimeSpan.FromMilliseconds(100);
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;
        public void Start()
        {
            Stop();
            timer = new System.Threading.Timer(_ => ui.Dispatch(() =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }
        public void Stop() { timer?.Dispose(); timer = null; }
    }
}
