// Stand-in for the Silverlight runtime (System.Windows.Threading): one UI dispatcher whose queue and
// timers are run by the launcher's loop (or a test) through DoEvents and RunUntil.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
        internal DispatcherOperation(Delegate method, object[] args)
        {
            Method = method;
            Arguments = args;
        }

        internal Delegate Method { get; private set; }
        internal object[] Arguments { get; private set; }
    }

    public sealed class Dispatcher
    {
        private static readonly Dispatcher _current = new Dispatcher();
        private readonly Queue<DispatcherOperation> _queue = new Queue<DispatcherOperation>();
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        /// <summary>
        /// The thread that first touched this type counts as the UI thread until Attach is called.
        /// CheckAccess compares against that thread rather than against a thread the runtime owns.
        /// </summary>
        private Thread _thread = Thread.CurrentThread;

        private Dispatcher()
        {
        }

        /// <summary>
        /// The application's one UI dispatcher.
        /// </summary>
        public static Dispatcher Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Raised with an exception thrown by a queued operation or timer (the application's unhandled-error path).
        /// </summary>
        public static event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            return BeginInvoke((Delegate)a);
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            var op = new DispatcherOperation(d, args);
            lock (_queue)
            {
                _queue.Enqueue(op);
            }
            return op;
        }

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (_timers)
            {
                if (!_timers.Contains(timer))
                {
                    _timers.Add(timer);
                }
            }
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (_timers)
            {
                _timers.Remove(timer);
            }
        }

        /// <summary>
        /// Makes the calling thread the UI thread, with a synchronization context that posts to this queue.
        /// </summary>
        public void Attach()
        {
            _thread = Thread.CurrentThread;
            if (!(SynchronizationContext.Current is DispatcherSynchronizationContext))
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            }
        }

        /// <summary>
        /// Runs the queued operations and the timers that are due; true when anything ran.
        /// </summary>
        public bool DoEvents()
        {
            Attach();
            bool ran = false;
            int count;
            lock (_queue)
            {
                count = _queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                DispatcherOperation op;
                lock (_queue)
                {
                    op = _queue.Dequeue();
                }
                Run(() => op.Method.DynamicInvoke(op.Arguments));
                ran = true;
            }
            DispatcherTimer[] timers;
            lock (_timers)
            {
                timers = _timers.ToArray();
            }
            foreach (var timer in timers)
            {
                if (timer.IsDue(DateTime.UtcNow))
                {
                    Run(timer.RaiseTick);
                    ran = true;
                }
            }
            return ran;
        }

        /// <summary>
        /// Runs the loop until the condition holds or the time is up; returns the condition's last value.
        /// </summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > timeout)
                {
                    return false;
                }
                if (!DoEvents())
                {
                    Thread.Sleep(5);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the loop for the given time.
        /// </summary>
        public void Wait(TimeSpan time)
        {
            RunUntil(() => false, time);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                var inner = ex is Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                var handler = UnhandledException;
                if (handler == null)
                {
                    throw;
                }
                handler(null, new ApplicationUnhandledExceptionEventArgs(inner, false));
            }
        }

        private sealed class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(new Action(() => d(state)));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_dispatcher.CheckAccess())
                {
                    d(state);
                }
                else
                {
                    // Off the UI thread this only queues the callback and returns at once. A Send
                    // in Silverlight, as SynchronizationContext.Send requires, waits until the
                    // callback has run.
                    Post(d, state);
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    public class DispatcherTimer
    {
        private DateTime _due;

        public DispatcherTimer()
        {
            Interval = TimeSpan.Zero;
        }

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public void Start()
        {
            _due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            Dispatcher.Current.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.RemoveTimer(this);
        }

        internal bool IsDue(DateTime now)
        {
            return IsEnabled && now >= _due;
        }

        internal void RaiseTick()
        {
            _due = DateTime.UtcNow + Interval;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
