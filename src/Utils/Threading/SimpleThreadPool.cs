using System;
using Amib.Threading;

namespace Utils.Threading
{
    /// <summary>
    /// Zjenodušená třída
    /// </summary>
    public class SimpleThreadPool
    {
        protected SmartThreadPool _threadPool;

        public SimpleThreadPool(string name, int minThreads, int maxThreads)
        {
            Initialize(name, minThreads, maxThreads);
        }

        /// <summary>
        /// Inicializuje threadpool a jeho frontu
        /// </summary>
        private void Initialize(string name, int minThreads, int maxThreads)
        {
            // The SmartThreadPool constructor takes the idle timeout, maximum thread count and
            // minimum thread count, in that order.
            _threadPool = new SmartThreadPool(Int32.MaxValue, maxThreads, minThreads) {Name = name};
            // A work items group with concurrency 1 runs queued actions strictly one at a time in
            // FIFO order, whatever the pool size.
            WorkQueue = _threadPool.CreateWorkItemsGroup(1);
            WorkQueue.Name = name;
            // The pool is started only after the queue exists, so no work can be dispatched before
            // the group is ready.
            _threadPool.Start();
        }

        /// <summary>
        /// Interní datový prvek
        /// </summary>
        private IWorkItemsGroup WorkQueue;

        /// <summary>
        /// Prida do fronty k provedení akci
        /// </summary>
        public IWorkItemResult QueueWorkItem(Action task)
        {
            // Everything goes through the single-concurrency group, so tasks never overlap. The
            // lambda adapts the local Action delegate to the library's callback.
            return new IWorkItemResult(WorkQueue.QueueWorkItem(() => task()));
        }

        /// <summary>
        /// Cancels the thread pool
        /// </summary>
        public void Cancel()
        {
            _threadPool.Cancel();
        }

        /// <summary>
        /// Posledni akce
        /// </summary>
        public void Shutdown()
        {
            _threadPool.Shutdown();
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _threadPool.Name; }
        }

        internal IWorkItemsGroup GetWorkItemsGroup()
        {
            return WorkQueue;
        }

        /// <summary>
        /// Čeká, až je fronta zpracována.
        /// </summary>
        public void WaitForIdle()
        {
            // Waits only for this group's queue, not for the whole pool.
            WorkQueue.WaitForIdle();
        }

        /// <summary>
        /// typ akce aby nebylo treba slozit kastovat
        /// </summary>
        public delegate void Action();
    }
}
