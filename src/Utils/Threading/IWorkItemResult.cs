using System;
using System.Threading;
using Amib.Threading;

namespace Utils.Threading
{
    /// <summary>
    /// Slouží k synchronizaci dokončení prováděného vlákna.
    /// </summary>
    public class IWorkItemResult
    {
        /// <summary>
        /// Set once in the internal constructor; instances are created only inside this assembly,
        /// from pool queue results.
        /// </summary>
        private readonly Amib.Threading.IWorkItemResult _workItemResult;

        /// <summary>
        /// interní konstruktor obalující výsledek knihovny STP
        /// </summary>
        internal IWorkItemResult(Amib.Threading.IWorkItemResult workItemResult)
        {
            _workItemResult = workItemResult;
        }

        /// <summary>
        /// Vrací wrapped objekt
        /// </summary>
        public Amib.Threading.IWorkItemResult GetWorkItemResult()
        {
            // Delegates to the wrapped object's own GetWorkItemResult; it does not return the
            // _workItemResult field directly.
            return _workItemResult.GetWorkItemResult();
        }

        /// <summary>
        /// Returns the work item's typed result
        /// </summary>
        /// <typeparam name="TResult">Type of result</typeparam>
        /// <returns>Returns IWorkItemResult of TResult</returns>
        /// <remarks>
        /// The result type is not checked, if you enter wrong type, InvalidCastException will
        /// be thrown
        /// </remarks>
        public Amib.Threading.IWorkItemResult<TResult> GetWorkItemResultT<TResult>()
        {
            // The result type is not checked; a wrong TResult surfaces as an InvalidCastException
            // from the library.
            return _workItemResult.GetWorkItemResultT<TResult>();
        }

        /// <summary>
        /// Wait for the result, timeout or cancel
        /// </summary>
        /// <remarks>
        /// GetResult considers SmartThreadPool's STPStartInfo.WorkItemResultTimeout value.
        ///		When GetResult reaches a timeout it throws a WorkItemTimoutException.
        ///		When GetResult waits for the result using the time in STPStartInfo.WorkItemResultTimeout and
        ///		the cancelWaitHandle is signaled so it cancels the waiting.
        ///		
        /// GetResult also deals with exceptions. 
        /// If the work item execution throws an exception then GetResult will re-throw it.
        /// </remarks>
        public object GetResult()
        {
            // Blocks until the item finishes. An exception thrown by the work item is rethrown
            // here to the caller.
            return _workItemResult.GetResult();
        }

        /// <summary>
        /// Wait for the result, specify timeout
        /// </summary>
        /// <param name="millisecondsTimeout">Timeout in milliseconds</param>
        /// <param name="exitContext">Whether to exit the synchronization domain for the context before the wait.</param>
        /// <remarks>
        /// GetResult also deals with exceptions. 
        /// If the work item execution throws an exception then GetResult will re-throw it.
        /// </remarks>
        public object GetResult(int millisecondsTimeout, bool exitContext)
        {
            // A timeout raises WorkItemTimeoutException instead of returning a value.
            return _workItemResult.GetResult(millisecondsTimeout, exitContext);
        }

        /// <summary>
        /// Wait for the result, specify timeout
        /// </summary>
        /// <param name="timeout">A TimeSpan that represents the number of milliseconds 
        /// to wait, or a TimeSpan that represents -1 milliseconds to wait indefinitely. </param>
        /// <param name="exitContext">true to exit the synchronization domain for the context 
        /// before the wait (if in a synchronized context), and reacquire it; otherwise, false.</param>
        public object GetResult(TimeSpan timeout, bool exitContext)
        {
            // A TimeSpan of -1 milliseconds waits indefinitely.
            return _workItemResult.GetResult(timeout, exitContext);
        }

        /// <summary>
        /// Wait for the result, specify timeout and cancelWaitHandle.
        /// If the cancelWaitHandle is signaled then throw WorkItemCancelException.
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// Represents the number of milliseconds to wait or a TimeSpan that represents -1 
        /// milliseconds to wait indefinitely.
        /// </param>
        /// <param name="exitContext">true to exit the synchronization domain for the context 
        /// before the wait (if in a synchronized context), and reacquire it; otherwise, false.</param>
        /// <param name="cancelWaitHandle">A WaitHandle that is signaled when the caller wants to cancel the wait operation</param>
        public object GetResult(int millisecondsTimeout, bool exitContext, WaitHandle cancelWaitHandle)
        {
            // Signalling cancelWaitHandle ends the wait with WorkItemCancelException; the work
            // item itself is not cancelled by this.
            return _workItemResult.GetResult(millisecondsTimeout, exitContext, cancelWaitHandle);
        }

        /// <summary>
        /// Wait for the result, specify timeout and cancelWaitHandle.
        /// If the cancelWaitHandle is signaled then throw WorkItemCancelException.
        /// </summary>
        /// <param name="timeout">A TimeSpan that represents the number of milliseconds 
        /// to wait, or a TimeSpan that represents -1 milliseconds to wait indefinitely.</param>
        /// <param name="exitContext">true to exit the synchronization domain for the context 
        /// before the wait (if in a synchronized context), and reacquire it; otherwise, false.</param>
        /// <param name="cancelWaitHandle">A WaitHandle that is signaled when the caller wants to cancel the wait operation</param>
        /// <remarks>
        /// Exceptions that can be thrown:
        /// WorkItemTimeoutException
        /// WorkItemCancelException
        /// any exception that the work item's code have thrown.
        /// </remarks>
        public object GetResult(TimeSpan timeout, bool exitContext, WaitHandle cancelWaitHandle)
        {
            // Can throw WorkItemTimeoutException, WorkItemCancelException, or whatever the work
            // item threw.
            return _workItemResult.GetResult(timeout, exitContext, cancelWaitHandle);
        }

        /// <summary>
        /// Cancel the work item execution.
        /// If the work item is in the queue then it won't execute
        /// If it is completed then the behavior is as defined by the abortExecution.
        /// </summary>
        /// <returns>
        /// Returns true if the work item was not completed, otherwise false.
        /// 
        /// The return value is subjected to race conditions, meaning that if false is returned it
        /// doesn't mean that the work item has completed, it only means that at the moment that
        /// GetResult was called the work item was completed.
        /// </returns>
        public bool Cancel()
        {
            // A false return only means the item had completed when checked; the result is subject
            // to races.
            return _workItemResult.Cancel();
        }

        /// <summary>
        /// Cancel the work item execution.
        /// If the work item is in the queue then it won't execute
        /// If it is completed then the behavior is as defined by the abortExecution.
        /// </summary>
        /// <param name="abortExecution">When true may abort the execution of the work item by calling Thread.Interrupt.
        /// This parameter is used when the work item is in progress.
        /// If the work item was not started yet, it won't start.
        /// </param>
        /// <returns>
        /// Returns true if the work item was not completed, otherwise false.
        /// 
        /// The return value is subjected to race conditions, meaning that if false is returned it
        /// doesn't mean that the work item has completed, it only means that at the moment that
        /// GetResult was called the work item was completed.
        /// </returns>
        public bool Cancel(bool abortExecution)
        {
            // With abortExecution true, a running item may be interrupted with Thread.Interrupt;
            // an item still queued never starts.
            return _workItemResult.Cancel(abortExecution);
        }

        /// <summary>
        /// Returns true when the work item has completed or canceled
        /// </summary>
        public bool IsCompleted
        {
            // True for both completed and cancelled items; check IsCanceled to tell them apart.
            get { return _workItemResult.IsCompleted; }
        }

        /// <summary>
        /// Returns true if the work item canceled
        /// </summary>
        public bool IsCanceled
        {
            get { return _workItemResult.IsCanceled; }
        }

        /// <summary>
        /// Gets the user-defined object that contains context data
        /// for the work item method.
        /// </summary>
        public object State
        {
            get { return _workItemResult.State; }
        }

        /// <summary>
        /// Gets the work item priority
        /// </summary>
        public WorkItemPriority WorkItemPriority
        {
            get { return _workItemResult.WorkItemPriority; }
        }

        /// <summary>
        /// A shortcut to IWorkItemResult.GetResult()
        /// Access to the Result property waits for the result if it isn't ready yet.
        /// This is the same as calling GetResult()
        /// </summary>
        public object Result
        {
            // Reading Result blocks like GetResult() and rethrows the work item's exception.
            get { return _workItemResult.Result; }
        }

        /// <summary>
        /// Gets the exception if occured.
        /// If no exception then it returns null;
        /// </summary>
        public object Exception
        {
            // Null when the work item finished without an exception.
            get { return _workItemResult.Exception; }
        }
    }
}
