// Stand-in for WELNEVEL.SystemEx.ThreadWorker (not served): a BackgroundWorker on a thread of its own that can be aborted.
using System;
using System.ComponentModel;
using System.Threading;

namespace WELNEVEL.SystemEx
{
    public class ThreadWorker
    {
        private const int CANCELLATION_WAIT = 2000; // ms

        private readonly ThreadPriority _priority;
        private Thread _thread;

        public ThreadWorker()
            : this(ThreadPriority.Normal)
        {
        }

        public ThreadWorker(ThreadPriority priority)
        {
            _priority = priority;
        }

        public event DoWorkEventHandler DoWork;
        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public bool IsBusy { get; private set; }
        public bool CancellationPending { get; private set; }

        public void RunWorkerAsync(object argument)
        {
            if (IsBusy)
                throw new InvalidOperationException("The worker is busy.");
            IsBusy = true;
            CancellationPending = false;
            _thread = new Thread(() => Run(argument)) { IsBackground = true, Priority = _priority };
            _thread.Start();
        }

        /// <summary>Aborts the thread and waits until it has ended.</summary>
        public void Abort()
        {
            var thread = _thread;
            CancellationPending = true;
            if (thread == null || thread == Thread.CurrentThread)
                return;
            // A worker that polls CancellationPending ends by itself and closes what it holds; an abort
            // could land between opening a file and the using block that closes it.
            if (!thread.Join(CANCELLATION_WAIT))
                thread.Abort();
            thread.Join();
        }

        private void Run(object argument)
        {
            var args = new DoWorkEventArgs(argument);
            Exception error = null;
            bool cancelled = false;
            try
            {
                if (DoWork != null)
                    DoWork(this, args);
            }
            catch (ThreadAbortException)
            {
                cancelled = true;
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                error = ex;
            }
            cancelled |= CancellationPending;
            IsBusy = false;
            if (RunWorkerCompleted != null)
                RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(cancelled || error != null ? null : args.Result, error, cancelled));
        }
    }
}
