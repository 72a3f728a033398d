// Stand-in for the phone's UI thread (PLATFORM.md rule 3): DispatcherTimer, the UI thread's
// SynchronizationContext (BackgroundWorker and await complete on it) and the pump the device runs.
//
// UIThread, for the device and the tests (internal, visible to "Phone" and the tests):
//   UIThread.Install()      makes the calling thread the UI thread: SynchronizationContext.Current
//                           is UIThread.Context.
//   UIThread.Pump()         runs what is queued on the dispatcher and the timers that are due, and
//                           waits for background work (operations counted by the context, as a
//                           BackgroundWorker starts and completes them) until nothing is queued and
//                           nothing is outstanding. Future timer ticks are not waited for. Then it
//                           updates the XAML bindings (XamlLoader.UpdateBindings).
//   UIThread.PumpFor(ms)    as Pump, then lets the UI thread's clock run on ms milliseconds,
//                           firing timers as they fall due. Idle stretches are skipped, not slept,
//                           so a long wait costs no real time; background work is waited for.
//   UIThread.Now            the UI thread's clock in milliseconds (real time plus skipped time).
//   UIThread.Outstanding    async operations started and not yet completed.
//   UIThread.Timeout        real milliseconds Pump waits for background work before it throws
//                           TimeoutException (default 120000).
// An exception thrown by queued work or a timer comes out of Pump / PumpFor.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace System.Windows.Threading
{
    /// <summary>Ticks on the UI thread every Interval while enabled, as the pump reaches its time.</summary>
    public partial class DispatcherTimer
    {
        private TimeSpan interval;
        internal long due;

        public TimeSpan Interval
        {
            get { return interval; }
            set { interval = value; if (enabled) due = UIThread.Now + Period; }
        }

        private bool enabled;

        public event EventHandler Tick;

        internal long Period { get { return Math.Max(1, (long)interval.TotalMilliseconds); } }

        public void Start()
        {
            due = UIThread.Now + Period;
            if (!enabled)
            {
                enabled = true;
                UIThread.AddTimer(this);
            }
        }

        internal void RaiseTick()
        {
            due += Period;
            if (Tick != null) Tick(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows
{
    /// <summary>The UI thread's SynchronizationContext: posts to the dispatcher, counts async operations.</summary>
    internal sealed class UISynchronizationContext : SynchronizationContext
    {
        private int outstanding;

        internal int Outstanding { get { return Volatile.Read(ref outstanding); } }

        public override void Post(SendOrPostCallback d, object state)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => d(state));
        }

        public override void OperationStarted() { Interlocked.Increment(ref outstanding); }

        public override void OperationCompleted() { Interlocked.Decrement(ref outstanding); }

        public override SynchronizationContext CreateCopy() { return this; }
    }

    /// <summary>The pump of the UI thread; see the top of this file.</summary>
    internal static class UIThread
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static long skipped;
        private static readonly List<Threading.DispatcherTimer> timers = new List<Threading.DispatcherTimer>();

        internal static readonly UISynchronizationContext Context = new UISynchronizationContext();
        internal static int Timeout = 120000;

        internal static long Now { get { return clock.ElapsedMilliseconds + Interlocked.Read(ref skipped); } }

        internal static int Outstanding { get { return Context.Outstanding; } }

        internal static void Install()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        internal static void AddTimer(Threading.DispatcherTimer t) { lock (timers) timers.Add(t); }

        /// <summary>Raises the ticks of the timers due at the clock's time; returns whether any ticked.</summary>
        private static bool RunDueTimers()
        {
            bool ran = false;
            long now = Now;
            while (true)
            {
                Threading.DispatcherTimer next = null;
                lock (timers)
                    foreach (Threading.DispatcherTimer t in timers)
                        if (t.due <= now && (next == null || t.due < next.due))
                            next = t;
                if (next == null)
                    return ran;
                next.RaiseTick();
                ran = true;
            }
        }

        private static long NextDue()
        {
            long d = long.MaxValue;
            lock (timers)
                foreach (Threading.DispatcherTimer t in timers)
                    d = Math.Min(d, t.due);
            return d;
        }

        internal static void Pump()
        {
            Threading.Dispatcher dispatcher = Deployment.Current.Dispatcher;
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                bool ran = dispatcher.RunPending();
                ran |= RunDueTimers();
                if (ran)
                    continue;
                if (Outstanding <= 0 && dispatcher.Pending == 0)
                {
                    XamlLoader.UpdateBindings();
                    return;
                }
                if (waited.ElapsedMilliseconds > Timeout)
                    throw new TimeoutException("background work still running after " + Timeout + " ms");
                dispatcher.WaitForWork(10);
            }
        }

        internal static void PumpFor(int milliseconds)
        {
            long end = Now + milliseconds;
            while (true)
            {
                Pump();
                long next = NextDue();
                if (next > end)
                    break;
                long now = Now;
                if (next > now)
                    Interlocked.Add(ref skipped, next - now);
            }
            long left = end - Now;
            if (left > 0)
                Interlocked.Add(ref skipped, left);
        }
    }
}
