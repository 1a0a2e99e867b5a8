/*
 * Drives a ChronMaster with a Servant subclass that counts its Serve calls and the exceptions that
 * reach HandleException. Timing is checked by sleeping or by polling with WaitFor.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Utils.Chronic;
using Xunit;

namespace Utils.Tests
{
    public class ChronMasterTests
    {
        private sealed class Servant : ChronServant
        {
            public int Runs, Handled;
            private readonly bool throws;

            public Servant(TimeSpan every, ChronType type, bool throws = false)
                : base(DateTime.UtcNow, every, type, ServantRestDelayStrategy.SinceWorkBegin, "servant")
            {
                this.throws = throws;
            }

            public override void Serve()
            {
                Interlocked.Increment(ref Runs);
                if (throws)
                    throw new InvalidOperationException("serve failed");
            }

            protected override void HandleException(Exception ex)
            {
                Interlocked.Increment(ref Handled);
                base.HandleException(ex);
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 1000)
                Thread.Sleep(10);
            // The condition is checked once more after the loop, so one that became true right at
            // the one-second limit still counts.
            return condition();
        }

        public ChronMasterTests()
        {
            // The third test reads the log that TestLog.Path names, so every test first requires
            // that path to exist.
            Assert.NotNull(TestLog.Path);
        }

        [Fact]
        public void ServesEachServantOnlyWhenDueAndStops()
        {
            var master = new ChronMaster();
            master.Start();
            var fast = new Servant(TimeSpan.FromMilliseconds(50), ChronType.All);
            var hourly = new Servant(TimeSpan.FromHours(1), ChronType.All);
            master.RegisterServant(fast);
            master.RegisterServant(hourly);
            Thread.Sleep(500);

            // At 50 ms per run, 500 ms allows about ten runs. The range 4 to 11 leaves room for
            // scheduling delays.
            Assert.InRange(fast.Runs, 4, 11);
            // The hourly servant is due at registration and then not for an hour, so it runs
            // exactly once.
            Assert.Equal(1, hourly.Runs);
            Assert.True(fast.IsRegistered);
            Assert.Throws<InvalidOperationException>(() => master.Start());

            master.Stop();
            Assert.False(master.IsStarted);
            // Runs are read right after Stop and again 200 ms later, so any serve after Stop makes
            // the test fail.
            int fastRuns = fast.Runs;
            Thread.Sleep(200);
            Assert.Equal(fastRuns, fast.Runs);
            Assert.Equal(1, hourly.Runs);
            master.UnregisterServant(fast);
            Assert.False(fast.IsRegistered);
        }

        [Fact]
        public void ConnectedServantWaitsForConnection()
        {
            var master = new ChronMaster();
            // The connection is reported down before Start, so a Connected servant is not served
            // at first.
            master.RespondToConnectionChanged(false);
            master.Start();
            var servant = new Servant(TimeSpan.FromMilliseconds(50), ChronType.Connected);
            master.RegisterServant(servant);
            Thread.Sleep(200);
            Assert.Equal(0, servant.Runs);

            master.RespondToConnectionChanged(true);
            Assert.Equal(ChronType.Connected, master.CurrentConnectionType);
            Assert.True(WaitFor(() => servant.Runs > 0));
            master.Stop();
        }

        [Fact]
        public void ThrowingServantIsHandledAndKeepsRunning()
        {
            var master = new ChronMaster();
            var servant = new Servant(TimeSpan.FromMilliseconds(50), ChronType.All, throws: true);
            master.RegisterServant(servant);
            // Here the servant is registered before Start, the reverse of the first test's order.
            master.Start();

            Assert.True(WaitFor(() => servant.Handled >= 3));
            master.Stop();
            // Every failed run must reach HandleException exactly once.
            Assert.Equal(servant.Runs, servant.Handled);
            Assert.Contains("serve failed", TestLog.Read(TestLog.Path));
        }
    }
}
