/*
 * Checks SimpleThreadPool, LongTaskRunner and OneTaskThread. The pool facts check first-in,
 * first-out order with one item running at a time, failures rethrown from GetResult, cancelling a
 * single item and the whole queue, and waits that end without a result. The runner fact checks
 * that calls are ignored while a task is running and taken again afterward, including after a task
 * aborts its thread. Events and polling with limits keep the timing-dependent steps bounded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Utils.Threading;
using Xunit;

namespace Utils.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void SimpleThreadPoolRunsItemsOneAtATimeInOrder()
        {
            var pool = new SimpleThreadPool("queue", 1, 4);
            var order = new List<int>();
            int running = 0, maxRunning = 0;
            var results = new List<IWorkItemResult>();
            for (int i = 0; i < 5; i++)
            {
                int n = i;
                results.Add(pool.QueueWorkItem(() =>
                {
                    // running counts the items in progress. maxRunning staying at 1 shows that no
                    // two items overlapped.
                    int now = Interlocked.Increment(ref running);
                    maxRunning = Math.Max(maxRunning, now);
                    Thread.Sleep(20);
                    lock (order) order.Add(n);
                    Interlocked.Decrement(ref running);
                }));
            }
            // The failing item is queued after the five counting items.
            var failing = pool.QueueWorkItem(() => throw new InvalidOperationException("boom"));

            // By the time the third item's result is ready, the items have finished in queue order
            // 0, 1, 2.
            results[2].GetResult();
            lock (order) Assert.Equal(new[] { 0, 1, 2 }, order);
            // GetResult rethrows the item's own exception type and message.
            Assert.Equal("boom", Assert.Throws<InvalidOperationException>(() => failing.GetResult()).Message);
            pool.WaitForIdle();

            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
            Assert.Equal(1, maxRunning);
            // One failing item leaves the other results completed, not cancelled and without an
            // exception.
            Assert.True(results.TrueForAll(r => r.IsCompleted && !r.IsCanceled && r.Exception == null));
            Assert.Equal("queue", pool.Name);
            pool.Shutdown();
        }

        [Fact]
        public void CancelledItemNeverRunsAndWaitsEndWithAnException()
        {
            var pool = new SimpleThreadPool("cancel", 1, 2);
            var gate = new ManualResetEvent(false);
            bool secondRan = false, thirdRan = false;
            // The blocker holds the only worker until gate is set, so the second item stays queued
            // and can still be cancelled.
            var blocker = pool.QueueWorkItem(() => gate.WaitOne());
            var second = pool.QueueWorkItem(() => secondRan = true);

            // A 50 ms wait on an unfinished item throws instead of returning. Passing an
            // already-signalled handle as the third argument also ends the wait with an exception.
            Assert.ThrowsAny<Exception>(() => blocker.GetResult(50, false));
            Assert.ThrowsAny<Exception>(() => blocker.GetResult(TimeSpan.FromSeconds(5), false, new ManualResetEvent(true)));
            // Cancel succeeds for an item still in the queue but returns false for one that has
            // completed (652). GetResult on a cancelled item throws.
            Assert.True(second.Cancel());
            gate.Set();
            pool.WaitForIdle();

            Assert.Null(blocker.GetResult());
            Assert.False(secondRan);
            Assert.True(second.IsCanceled && second.IsCompleted);
            Assert.False(blocker.Cancel());
            Assert.ThrowsAny<Exception>(() => second.GetResult());

            pool.QueueWorkItem(() => gate.Reset());
            var third = pool.QueueWorkItem(() => thirdRan = true);
            // Cancelling the pool removes queued items, so the third item ends cancelled without
            // running.
            pool.Cancel();
            pool.WaitForIdle();
            Assert.True(third.IsCanceled);
            Assert.False(thirdRan);
            pool.Shutdown();
            pool.WaitForIdle();
        }

        [Fact]
        public void LongTaskRunnerIgnoresCallsWhileRunningAndTakesOneAfterward()
        {
            var runner = new LongTaskRunner(false);
            var gate = new ManualResetEvent(false);
            bool firstTaken = false, secondTaken = false;
            // The first callback runs as soon as the run is accepted. While gate blocks the first
            // task, the second Run is ignored.
            runner.Run(() => firstTaken = true, () => gate.WaitOne());
            runner.Run(() => secondTaken = true, () => { });
            Assert.True(firstTaken);
            Assert.False(secondTaken);

            gate.Set();
            // The earlier task ends only after gate is set, so the next Run is retried. A task
            // that aborts its own thread still leaves the runner able to take the call after it.
            Assert.True(RunUntilTaken(runner, () => Thread.CurrentThread.Abort()));
            Assert.True(RunUntilTaken(runner, () => { }));
        }

        /// <summary>
        /// Calls Run up to 100 times, 20 ms apart (about 2 seconds), until the runner takes it.
        /// </summary>
        private static bool RunUntilTaken(LongTaskRunner runner, Action action)
        {
            bool taken = false;
            for (int i = 0; i < 100 && !taken; i++)
            {
                runner.Run(() => taken = true, action);
                if (!taken)
                    Thread.Sleep(20);
            }
            return taken;
        }

        [Fact]
        public void OneTaskThreadRunsTheTaskItIsGiven()
        {
            var thread = new OneTaskThread("worker");
            var done = new ManualResetEvent(false);
            string name = null;
            // Setting NextTask runs the task on the worker, whose thread carries the name given to
            // the constructor.
            thread.NextTask = () => { name = Thread.CurrentThread.Name; done.Set(); };

            Assert.True(done.WaitOne(2000));
            Assert.Equal("worker", name);
            thread.Dispose();
        }
    }
}
