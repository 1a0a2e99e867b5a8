/*
 * Runs actions on one background thread started in the constructor. Setting NextTask stores the
 * action and signals an AutoResetEvent; the thread then wakes, takes and clears the pending action
 * under _lock, and runs it outside the lock. Only the latest action set before the thread wakes
 * runs, and earlier ones are overwritten. Dispose clears _isRunning and signals the event, so the
 * loop wakes and ends after any action in progress.
 */
using System;
using System.Threading;

namespace Utils.Threading
{
    /// <summary>
    /// Vlakno pro zvlastni ucely. Vykona se vždy jednou pouzitou akci. Je ukončeno při Disposing
    /// </summary>
    public class OneTaskThread
    {
        private Thread _thread;
        private readonly Object _lock = new Object();
        private readonly AutoResetEvent _actionNotification = new AutoResetEvent(false);
        private bool _isRunning;
        private Action _nextTask;


        public OneTaskThread(string name)
        {
            _isRunning = true;
            _thread = new Thread(Execute) {Name = name, IsBackground = true};
            _thread.Start();
        }

        private void Execute()
        {
            while (_isRunning)
            {
                _actionNotification.WaitOne();
                Action action;
                lock (_lock)
                {
                    action = NextTask;
                    // Clearing means that a wake-up with no new assignment, such as the one from
                    // Dispose, finds null and runs nothing.
                    _nextTask = null; // Reset
                }
                if (action != null)
                { action();
                }
            }
        }

        public Action NextTask
        {
            set
            {
                lock (_lock)
                {
                    _nextTask = value;
                    _actionNotification.Set();
                }
            }
            get
            {
                Action result;
                lock (_lock)
                {
                    result = _nextTask;
                }
                return result;
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }

            _isRunning = false;
            _actionNotification.Set();
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
