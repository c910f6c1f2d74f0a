// Stand-in for Silverlight's UI thread dispatcher (System.Windows.Threading) and Deployment: one
// UI thread whose queued work the host, or a test, runs; an exception in queued work goes to
// Application.UnhandledException.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        readonly Queue<Action> queue = new Queue<Action>();
        readonly AutoResetEvent queued = new AutoResetEvent(false);
        Thread thread;

        internal Dispatcher()
        {
        }

        /// <summary>Called when the queue has run dry: the layout pass runs here.</summary>
        internal event Action Idle;

        public bool CheckAccess()
        {
            return thread == null || thread == Thread.CurrentThread;
        }

        public void BeginInvoke(Action a)
        {
            lock (queue) queue.Enqueue(a);
            queued.Set();
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>Makes the calling thread the UI thread.</summary>
        public void AttachToCurrentThread()
        {
            thread = Thread.CurrentThread;
        }

        /// <summary>Runs queued work until none is left, then the idle work; true if anything ran.</summary>
        public bool ProcessQueue()
        {
            bool ran = false;
            for (int round = 0; round < 1000; round++)
            {
                Action next = null;
                lock (queue) if (queue.Count > 0) next = queue.Dequeue();
                if (next == null)
                {
                    var idle = Idle;
                    if (idle != null) idle();
                    lock (queue) if (queue.Count == 0) return ran;
                    continue;
                }
                ran = true;
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    if (!Application.ReportUnhandled(e)) throw;
                }
            }
            return ran;
        }

        /// <summary>Waits up to the given time for work queued from another thread.</summary>
        public bool WaitForWork(int milliseconds)
        {
            lock (queue) if (queue.Count > 0) return true;
            return queued.WaitOne(milliseconds);
        }
    }
}

namespace System.Windows
{
    using System.Windows.Threading;

    public class Deployment : DependencyObject
    {
        static readonly Deployment current = new Deployment();
        readonly Dispatcher dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return current; }
        }

        public new Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
    }
}
