// Stand-in of the phone's UI thread (System.Windows.Threading.Dispatcher): BeginInvoke queues work
// that runs on the one thread that pumps it (the Emulator, or a test). Timed work runs on a clock that
// the host can move forward (Advance), so waits do not take real time.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    /// <summary>Continuations of the app's awaits come back to the UI thread, as on the phone.</summary>
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
        }
    }

    public class Dispatcher
    {
        private readonly object gate = new object();
        private readonly List<Tuple<DateTime, long, Action>> queue = new List<Tuple<DateTime, long, Action>>();
        private long sequence;
        private TimeSpan skew;
        private Thread uiThread;
        private int busy;

        /// <summary>The time of the phone's clock, which Advance moves forward.</summary>
        public DateTime Now
        {
            get { lock (gate) return DateTime.Now + skew; }
        }

        public DispatcherOperation BeginInvoke(Action action)
        {
            Post(action, TimeSpan.Zero);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args)
        {
            Post(() => method.DynamicInvoke(args), TimeSpan.Zero);
            return new DispatcherOperation();
        }

        public bool CheckAccess()
        {
            return uiThread == null || uiThread == Thread.CurrentThread;
        }

        /// <summary>Work the phone does off the UI thread (store, mobile service, radios): the host waits for it as for queued work.</summary>
        internal Task<T> Run<T>(Func<T> work)
        {
            Interlocked.Increment(ref busy);
            return Task.Run(() =>
            {
                try { return work(); }
                finally { Interlocked.Decrement(ref busy); }
            });
        }

        internal Task Run(Action work)
        {
            return Run(() => { work(); return true; });
        }

        /// <summary>Host: drops the work of an app that has ended.</summary>
        internal void Clear()
        {
            lock (gate) queue.Clear();
        }

        internal void Post(Action action, TimeSpan delay)
        {
            lock (gate)
            {
                queue.Add(Tuple.Create(DateTime.Now + skew + delay, sequence++, action));
                Monitor.PulseAll(gate);
            }
        }

        private Action TakeDue()
        {
            lock (gate)
            {
                Tuple<DateTime, long, Action> next = null;
                DateTime now = DateTime.Now + skew;
                foreach (var item in queue)
                    if (item.Item1 <= now && (next == null || item.Item1 < next.Item1 || (item.Item1 == next.Item1 && item.Item2 < next.Item2)))
                        next = item;
                if (next == null) return null;
                queue.Remove(next);
                return next.Item3;
            }
        }

        /// <summary>Host: runs everything that is due now on the calling thread, which becomes the UI thread.</summary>
        public int RunPending()
        {
            uiThread = Thread.CurrentThread;
            if (!(SynchronizationContext.Current is DispatcherSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            int count = 0;
            Action action;
            while ((action = TakeDue()) != null)
            {
                count++;
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // As on the phone: the app may handle it in UnhandledException, else it ends the app.
                    if (global::System.Windows.Application.Current != null && global::System.Windows.Application.Current.RaiseUnhandledException(e)) continue;
                    PhoneHost.Phone.Report("crash", e.GetType().Name + ": " + e.Message);
                    PhoneHost.Phone.Terminate();
                    throw;
                }
            }
            return count;
        }

        /// <summary>Host: runs queued work until nothing new has arrived for <paramref name="quiet"/> (work from other threads, such as web answers, included).</summary>
        public void RunUntilIdle(TimeSpan quiet)
        {
            DateTime idleSince = DateTime.Now;
            while (DateTime.Now - idleSince < quiet)
            {
                if (RunPending() > 0 || Volatile.Read(ref busy) > 0)
                {
                    idleSince = DateTime.Now;
                    continue;
                }
                lock (gate) Monitor.Wait(gate, 20);
            }
        }

        /// <summary>Host: runs queued work until the condition holds or the real time-out passes.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                if (RunPending() == 0)
                    lock (gate) Monitor.Wait(gate, 20);
            }
            return true;
        }

        /// <summary>Host: moves the phone's clock forward, running timed work in its order as its time comes.</summary>
        public void Advance(TimeSpan span)
        {
            DateTime target = Now + span;
            while (true)
            {
                RunPending();
                DateTime next;
                lock (gate)
                {
                    next = DateTime.MaxValue;
                    foreach (var item in queue)
                        if (item.Item1 < next) next = item.Item1;
                    if (next > target) break;
                    DateTime now = DateTime.Now + skew;
                    if (next > now) skew += next - now;
                }
            }
            lock (gate)
            {
                DateTime now = DateTime.Now + skew;
                if (target > now) skew += target - now;
            }
            RunPending();
        }
    }

    /// <summary>Ticks on the UI thread each Interval of the phone's clock while enabled.</summary>
    public class DispatcherTimer
    {
        private int run;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public bool IsEnabled
        {
            get { return run > 0 && running; }
            set
            {
                if (value) Start();
                else Stop();
            }
        }

        private bool running;

        public void Start()
        {
            if (running) return;
            running = true;
            int thisRun = ++run;
            Schedule(thisRun);
        }

        public void Stop()
        {
            running = false;
            run++;
        }

        private void Schedule(int thisRun)
        {
            Deployment.Current.Dispatcher.Post(() =>
            {
                if (!running || run != thisRun) return;
                Schedule(thisRun);
                if (Tick != null) Tick(this, EventArgs.Empty);
            }, Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1));
        }
    }
}
