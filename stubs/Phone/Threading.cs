// Stand-in for the phone platform: the one UI thread's queue (System.Windows.Threading).
// BeginInvoke from any thread queues; DispatcherTimer ticks on the queue; the host (or a test) pumps it.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class DispatcherOperation
    {
    }

    public class Dispatcher
    {
        /// <summary>
        /// A single static dispatcher serves the whole process; Silverlight has no
        /// Dispatcher.Current and reaches the UI dispatcher through Deployment.Current.Dispatcher
        /// or an element's Dispatcher.
        /// </summary>
        public static readonly Dispatcher Current = new Dispatcher();

        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        private readonly object sync = new object();

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (sync)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(sync);
            }
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (sync)
            {
                if (!timers.Contains(timer))
                    timers.Add(timer);
                Monitor.PulseAll(sync);
            }
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (sync)
                timers.Remove(timer);
        }

        /// <summary>
        /// Runs what is queued and the timers that are due, then waits up to maxWait for more work.
        /// Returns the number of items run. An exception from the app goes to Application.UnhandledException.
        /// </summary>
        public int Pump(TimeSpan maxWait)
        {
            int run = 0;
            DateTime until = DateTime.UtcNow + maxWait;
            while (true)
            {
                Action next = null;
                lock (sync)
                {
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                    else
                    {
                        DateTime now = DateTime.UtcNow;
                        DispatcherTimer due = null;
                        DateTime wake = until;
                        foreach (DispatcherTimer t in timers)
                        {
                            if (t.due <= now && (due == null || t.due < due.due))
                                due = t;
                            else if (t.due < wake)
                                wake = t.due;
                        }
                        if (due != null)
                        {
                            due.due = now + due.Interval;
                            next = due.RaiseTick;
                        }
                        else if (run > 0 || now >= until)
                            return run;
                        else
                            Monitor.Wait(sync, wake - now);
                    }
                }
                if (next != null)
                {
                    run++;
                    Run(next);
                }
            }
        }

        /// <summary>Runs everything that is queued or due now, without waiting.</summary>
        public int PumpAll()
        {
            int total = 0, run;
            while ((run = Pump(TimeSpan.Zero)) > 0)
                total += run;
            return total;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
                    throw;
            }
        }
    }

    public class DispatcherTimer
    {
        internal DateTime due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            Dispatcher.Current.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            Dispatcher.Current.RemoveTimer(this);
        }

        internal void RaiseTick()
        {
            if (IsEnabled && Tick != null)
                Tick(this, EventArgs.Empty);
        }
    }
}
