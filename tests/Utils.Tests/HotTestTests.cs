/*
 * Drives HotTestManager with a precondition that counts how often it is evaluated and can be made
 * to fail. The tests are given as lambda bodies. The first fact runs a queue and reads the HTML
 * report that Run writes, checking the passed and failed rows, the exclusion of nightly tests and
 * the summary line. The second fact checks that a failing precondition is evaluated once and its
 * error kept, and that Remove drops queued items by their dependency.
 */
using System;
using System.IO;
using Utils.HotTesting;
using Xunit;

namespace Utils.Tests
{
    public class HotTestTests
    {
        /// <summary>
        /// A precondition that counts its evaluations in Calls. It returns 42, or throws
        /// IOException when built with fail set.
        /// </summary>
        private sealed class Answer : HotTestPrecondition
        {
            public int Calls;
            private readonly bool fail;

            public Answer(string name, bool fail = false) : base(name, TestDependency.NotLogged) { this.fail = fail; }

            protected override object FullfillInternal(HotTestManager manager)
            {
                Calls++;
                if (fail)
                    throw new IOException("no answer");
                return 42;
            }
        }

        /// <summary>
        /// A test whose body is a lambda. It exposes the protected assertions so that the lambda
        /// can call them.
        /// </summary>
        private sealed class Check : HotTest
        {
            private readonly Action<HotTestManager, Check> body;

            public Check(string name, TestSeverity severity, Action<HotTestManager, Check> body)
                : base(name, severity, TestDependency.NotLogged) { this.body = body; }

            protected override void RunInternal(HotTestManager ctx) { body(ctx, this); }
            public void Equal(object a, object b) { AssertEquals(a, b); }
            public void True(bool cond) { AssertTrue(cond); }
        }

        [Fact]
        public void RunWritesReportWithPassedAndFailedRowsAndSummary()
        {
            var manager = new HotTestManager(TestLog.NewTempDir());
            var answer = new Answer("answer");
            manager.Enqueue(answer);
            manager.Enqueue(new Check("uses-answer", TestSeverity.Basic, (m, t) => t.Equal(42, m.AssertPrecondition("answer"))));
            // This test asks for the same precondition again. The single call counted at 224 shows
            // that the first result is reused.
            manager.Enqueue(new Check("asks-again", TestSeverity.Basic, (m, t) => t.True(m.AssertPrecondition("answer").Equals(43))));
            // A Nightly test is left out of a Basic run, so its name must not appear in the
            // report.
            manager.Enqueue(new Check("nightly", TestSeverity.Nightly, (m, t) => t.True(false)));

            string report = File.ReadAllText(manager.Run(TestSeverity.Basic, TestDependency.NotLogged, "machine", "session"));

            Assert.Equal(1, answer.Calls);
            // After the run the precondition reports AlreadyMet instead of evaluating again.
            Assert.Equal(PreconditionState.AlreadyMet, answer.Fullfill(manager));
            Assert.Contains("<td>uses-answer</td><td>PASSED</td>", report);
            Assert.Contains("<td>asks-again</td><td>FAILED</td>", report);
            Assert.Contains("<pre class=\"preError\">Missing network configuration. Application fails to start. (2)</pre>", report);
            Assert.DoesNotContain("nightly", report);
            Assert.Contains("Failure! (2) - 1 test(s) passed", report);
            // The error block closes its pre, cell and row on separate lines, joined with the
            // platform newline.
            Assert.Contains("</pre>" + Environment.NewLine + "</td>" + Environment.NewLine + "</tr>", report);
            Assert.Equal("machine", manager.Machine);
            // The provider hands out the shared Instance, not a new manager.
            Assert.Same(HotTestManager.Instance, new HotTestManagerProvider().GetManager());
            try
            {
                // The shared Instance writes into a "hottest_output" folder under the working
                // directory. The finally block deletes that folder.
                Assert.True(File.Exists(HotTestManager.Instance.Run(TestSeverity.Basic, TestDependency.NotLogged, "m", "s")));
            }
            finally
            {
                Directory.Delete("hottest_output", true);
            }
        }

        [Fact]
        public void PreconditionErrorsAreCachedAndRemoveDropsByDependency()
        {
            var manager = new HotTestManager(TestLog.NewTempDir());
            var broken = new Answer("broken", fail: true);
            manager.Enqueue(broken);

            // A name that was never enqueued throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.AssertPrecondition("missing"));
            // The precondition's IOException surfaces as InvalidOperationException, while Result
            // keeps the original IOException. Asking again throws again, and Calls stays 1.
            Assert.Throws<InvalidOperationException>(() => manager.AssertPrecondition("broken"));
            Assert.IsType<IOException>(broken.Result);
            Assert.Throws<InvalidOperationException>(() => manager.AssertPrecondition("broken"));
            Assert.Equal(1, broken.Calls);

            manager.Enqueue(new Check("removed", TestSeverity.Basic, (m, t) => t.True(false)));
            // Removing NotLogged drops both the queued test and the "broken" precondition. The
            // name then becomes unknown and the run reports success with 0 tests.
            manager.Remove(TestDependency.NotLogged);
            Assert.Throws<InvalidOperationException>(() => manager.AssertPrecondition("broken"));
            string report = File.ReadAllText(manager.Run(TestSeverity.Basic, TestDependency.NotLogged, "m", "s"));
            Assert.Contains("Success! (0) - 0 test(s) passed", report);
        }
    }
}
