// Replacement for the SmartThreadPool library (Amib.Threading), which no registry here serves.
// It holds only the members that Utils.Threading calls, written from those callers: real worker
// threads, and work item groups that run their queued actions in order, at most `concurrency`
// at a time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    /// <summary>
    /// A pool of worker threads: at least minWorkerThreads once started, more on demand up to
    /// maxWorkerThreads; a thread above the minimum ends after idleTimeout ms without work. The
    /// maximum comes before the minimum, and a minimum above the maximum is refused.
    /// </summary>
    public class SmartThreadPool
    {
        private readonly int idleTimeout;
        private readonly int minWorkerThreads;
        private readonly int maxWorkerThreads;
        private readonly object sync = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<Thread> workers = new List<Thread>();
        private readonly List<WorkItemsGroup> groups = new List<WorkItemsGroup>();
        private int idleWorkers;
        private bool started;
        private bool shutdown;

        public SmartThreadPool(int idleTimeout, int maxWorkerThreads, int minWorkerThreads)
        {
            if (minWorkerThreads > maxWorkerThreads)
                throw new ArgumentOutOfRangeException(nameof(minWorkerThreads));
            this.idleTimeout = idleTimeout;
            this.minWorkerThreads = minWorkerThreads;
            this.maxWorkerThreads = Math.Max(1, maxWorkerThreads);
        }

        public string Name { get; set; }

        internal bool IsStarted
        {
            get { lock (sync) return started && !shutdown; }
        }

        public void Start()
        {
            lock (sync)
            {
                started = true;
                while (workers.Count < Math.Min(minWorkerThreads, maxWorkerThreads))
                    StartWorker();
            }
            foreach (var group in GetGroups())
                group.Dispatch();
        }

        public IWorkItemsGroup CreateWorkItemsGroup(int concurrency)
        {
            var group = new WorkItemsGroup(this, concurrency);
            lock (sync)
                groups.Add(group);
            return group;
        }

        /// <summary>
        /// Cancels every work item that has not started yet; running items finish.
        /// </summary>
        public void Cancel()
        {
            foreach (var group in GetGroups())
                group.Cancel();
        }

        /// <summary>
        /// Takes no more work, cancels what has not started and waits for the workers to end.
        /// </summary>
        public void Shutdown()
        {
            Thread[] running;
            lock (sync)
            {
                shutdown = true;
                Monitor.PulseAll(sync);
                running = workers.ToArray();
            }
            Cancel();
            foreach (var thread in running)
                if (thread != Thread.CurrentThread)
                    thread.Join();
        }

        private WorkItemsGroup[] GetGroups()
        {
            lock (sync)
                return groups.ToArray();
        }

        internal void Enqueue(Action work)
        {
            lock (sync)
            {
                queue.Enqueue(work);
                if (idleWorkers == 0 && workers.Count < maxWorkerThreads)
                    StartWorker();
                Monitor.Pulse(sync);
            }
        }

        private void StartWorker()
        {
            var thread = new Thread(WorkerLoop) { IsBackground = true, Name = Name };
            workers.Add(thread);
            thread.Start();
        }

        private void WorkerLoop()
        {
            while (true)
            {
                Action work;
                lock (sync)
                {
                    while (queue.Count == 0 && !shutdown)
                    {
                        idleWorkers++;
                        bool woken = Monitor.Wait(sync, idleTimeout);
                        idleWorkers--;
                        if (!woken && queue.Count == 0 && workers.Count > minWorkerThreads)
                            break;
                    }
                    if (shutdown || queue.Count == 0)
                    {
                        workers.Remove(Thread.CurrentThread);
                        return;
                    }
                    work = queue.Dequeue();
                }
                work();
            }
        }
    }

    public interface IWorkItemsGroup
    {
        string Name { get; set; }
        IWorkItemResult QueueWorkItem(Action callback);
        void WaitForIdle();
    }

    /// <summary>
    /// Queues work items on its pool in FIFO order, with at most `concurrency` of them running.
    /// </summary>
    internal sealed class WorkItemsGroup : IWorkItemsGroup
    {
        private readonly SmartThreadPool pool;
        private readonly int concurrency;
        private readonly object sync = new object();
        private readonly Queue<WorkItem> pending = new Queue<WorkItem>();
        private readonly List<WorkItem> unfinished = new List<WorkItem>();
        private int dispatched;

        internal WorkItemsGroup(SmartThreadPool pool, int concurrency)
        {
            this.pool = pool;
            this.concurrency = Math.Max(1, concurrency);
        }

        public string Name { get; set; }

        public IWorkItemResult QueueWorkItem(Action callback)
        {
            var item = new WorkItem(callback);
            lock (sync)
            {
                pending.Enqueue(item);
                unfinished.Add(item);
            }
            Dispatch();
            return item;
        }

        internal void Dispatch()
        {
            lock (sync)
            {
                while (pool.IsStarted && dispatched < concurrency && pending.Count > 0)
                {
                    var item = pending.Dequeue();
                    dispatched++;
                    pool.Enqueue(() => Execute(item));
                }
            }
        }

        private void Execute(WorkItem item)
        {
            try
            {
                item.Execute();
            }
            finally
            {
                lock (sync)
                {
                    dispatched--;
                    unfinished.Remove(item);
                    Monitor.PulseAll(sync);
                }
                Dispatch();
            }
        }

        /// <summary>
        /// Cancels the items that have not started; WaitForIdle then waits only for running ones.
        /// </summary>
        internal void Cancel()
        {
            WorkItem[] items;
            lock (sync)
            {
                items = unfinished.ToArray();
                pending.Clear();
            }
            foreach (var item in items)
                item.Cancel();
            lock (sync)
            {
                unfinished.RemoveAll(item => item.IsCanceled);
                Monitor.PulseAll(sync);
            }
        }

        public void WaitForIdle()
        {
            lock (sync)
                while (unfinished.Count > 0)
                    Monitor.Wait(sync);
        }
    }
}
