// Replacement for the SmartThreadPool library (Amib.Threading): the work item results that
// Utils.Threading.IWorkItemResult wraps. Only the members it calls, written from that caller.
using System;
using System.Threading;

namespace Amib.Threading
{
    public enum WorkItemPriority
    {
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest
    }

    /// <summary>
    /// Thrown by GetResult when the wait times out.
    /// </summary>
    public class WorkItemTimeoutException : Exception
    {
        public WorkItemTimeoutException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown by GetResult when the work item or the wait is cancelled.
    /// </summary>
    public class WorkItemCancelException : Exception
    {
        public WorkItemCancelException(string message) : base(message) { }
    }

    public interface IWorkItemResult<TResult>
    {
        TResult GetResult();
        TResult GetResult(int millisecondsTimeout, bool exitContext);
        TResult GetResult(TimeSpan timeout, bool exitContext);
        TResult GetResult(int millisecondsTimeout, bool exitContext, WaitHandle cancelWaitHandle);
        TResult GetResult(TimeSpan timeout, bool exitContext, WaitHandle cancelWaitHandle);
        bool Cancel();
        bool Cancel(bool abortExecution);
        bool IsCompleted { get; }
        bool IsCanceled { get; }
        object State { get; }
        WorkItemPriority WorkItemPriority { get; }
        TResult Result { get; }
        object Exception { get; }
    }

    public interface IWorkItemResult : IWorkItemResult<object>
    {
        IWorkItemResult GetWorkItemResult();
        IWorkItemResult<TResult> GetWorkItemResultT<TResult>();
    }

    /// <summary>
    /// One queued action: it runs once unless cancelled before it starts; GetResult waits for it
    /// and rethrows what it threw.
    /// </summary>
    internal sealed class WorkItem : IWorkItemResult
    {
        private readonly Action callback;
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private readonly object sync = new object();
        private Thread thread;
        private bool started;
        private bool completed;
        private bool canceled;
        private Exception exception;

        internal WorkItem(Action callback)
        {
            this.callback = callback;
        }

        internal void Execute()
        {
            lock (sync)
            {
                if (canceled)
                    return;
                started = true;
                thread = Thread.CurrentThread;
            }
            try
            {
                callback();
            }
            catch (ThreadInterruptedException) when (IsCanceled)
            {
            }
            catch (Exception e)
            {
                exception = e;
            }
            lock (sync)
            {
                completed = true;
                thread = null;
            }
            try
            {
                // Clears an interrupt from Cancel(true) that came after the callback's last wait.
                Thread.Sleep(0);
            }
            catch (ThreadInterruptedException)
            {
            }
            done.Set();
        }

        public IWorkItemResult GetWorkItemResult()
        {
            return this;
        }

        public IWorkItemResult<TResult> GetWorkItemResultT<TResult>()
        {
            return new TypedResult<TResult>(this);
        }

        public object GetResult()
        {
            return GetResult(Timeout.Infinite, false, null);
        }

        public object GetResult(int millisecondsTimeout, bool exitContext)
        {
            return GetResult(millisecondsTimeout, exitContext, null);
        }

        public object GetResult(TimeSpan timeout, bool exitContext)
        {
            return GetResult((int)timeout.TotalMilliseconds, exitContext, null);
        }

        public object GetResult(TimeSpan timeout, bool exitContext, WaitHandle cancelWaitHandle)
        {
            return GetResult((int)timeout.TotalMilliseconds, exitContext, cancelWaitHandle);
        }

        public object GetResult(int millisecondsTimeout, bool exitContext, WaitHandle cancelWaitHandle)
        {
            var handles = cancelWaitHandle == null ? new WaitHandle[] { done } : new WaitHandle[] { done, cancelWaitHandle };
            int signalled = WaitHandle.WaitAny(handles, millisecondsTimeout, exitContext);
            if (signalled == WaitHandle.WaitTimeout)
                throw new WorkItemTimeoutException("The work item did not complete in time.");
            if (signalled == 1 || IsCanceled)
                throw new WorkItemCancelException("The work item was cancelled.");
            if (exception != null)
                throw exception;
            return null;
        }

        public bool Cancel()
        {
            return Cancel(false);
        }

        public bool Cancel(bool abortExecution)
        {
            lock (sync)
            {
                if (completed || canceled)
                    return !completed;
                if (started && !abortExecution)
                    return true;
                canceled = true;
                // Here Cancel(true) on a running item only interrupts its thread, so the callback
                // stops at its next blocking wait or sleep, if it reaches one. SmartThreadPool
                // instead aborts the executing thread.
                if (thread != null)
                    thread.Interrupt();
                else
                    done.Set();
                return true;
            }
        }

        public bool IsCompleted
        {
            get { lock (sync) return completed || canceled; }
        }

        public bool IsCanceled
        {
            get { lock (sync) return canceled; }
        }

        public object State
        {
            get { return null; }
        }

        public WorkItemPriority WorkItemPriority
        {
            get { return WorkItemPriority.Normal; }
        }

        public object Result
        {
            get { return GetResult(); }
        }

        public object Exception
        {
            get { return exception; }
        }
    }

    /// <summary>
    /// The same work item seen with a typed result; a wrong TResult throws InvalidCastException.
    /// </summary>
    internal sealed class TypedResult<TResult> : IWorkItemResult<TResult>
    {
        private readonly WorkItem item;

        internal TypedResult(WorkItem item)
        {
            this.item = item;
        }

        public TResult GetResult() { return (TResult)item.GetResult(); }
        public TResult GetResult(int millisecondsTimeout, bool exitContext) { return (TResult)item.GetResult(millisecondsTimeout, exitContext); }
        public TResult GetResult(TimeSpan timeout, bool exitContext) { return (TResult)item.GetResult(timeout, exitContext); }
        public TResult GetResult(int millisecondsTimeout, bool exitContext, WaitHandle cancelWaitHandle) { return (TResult)item.GetResult(millisecondsTimeout, exitContext, cancelWaitHandle); }
        public TResult GetResult(TimeSpan timeout, bool exitContext, WaitHandle cancelWaitHandle) { return (TResult)item.GetResult(timeout, exitContext, cancelWaitHandle); }
        public bool Cancel() { return item.Cancel(); }
        public bool Cancel(bool abortExecution) { return item.Cancel(abortExecution); }
        public bool IsCompleted { get { return item.IsCompleted; } }
        public bool IsCanceled { get { return item.IsCanceled; } }
        public object State { get { return item.State; } }
        public WorkItemPriority WorkItemPriority { get { return item.WorkItemPriority; } }
        public TResult Result { get { return GetResult(); } }
        public object Exception { get { return item.Exception; } }
    }
}
