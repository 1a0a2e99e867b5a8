using System;
using System.IO;
using System.Web;

namespace Utils.HotTesting
{
    /// <summary>
    /// Template for a single self-test: subclasses put checks in RunInternal, and Run turns any
    /// exception into a FAILED row.
    /// </summary>
    public abstract class HotTest : IHotTest
    {
        private readonly string _name;
        private readonly TestSeverity _severity;
        private readonly TestDependency _dependency;

        /// <summary>
        /// Runs the internal.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        protected abstract void RunInternal(HotTestManager ctx);

        /// <summary>
        /// Initializes a new instance of the <see cref="HotTest"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="dependency">The dependency.</param>
        protected HotTest(string name, TestSeverity severity, TestDependency dependency)
        {
            this._name = name;
            this._severity = severity;
            this._dependency = dependency;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Gets the severity.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Missing inheritDoc element.")]
        public TestSeverity Severity
        {
            get
            {
                return this._severity;
            }
        }

        /// <summary>
        /// Gets the dependency.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Missing inheritDoc element.")]
        public TestDependency Dependency
        {
            get
            {
                return this._dependency;
            }
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        /// <returns></returns>
        public TestOutcome Run(HotTestManager ctx)
        {
            // Every exception counts as a failure, including non-assertion errors thrown by
            // RunInternal.
            try
            {
                this.RunInternal(ctx);
                ctx.Helper.LogTestResult(this.Name, "PASSED", null);
                return TestOutcome.Success;
            }
            catch (Exception ex)
            {
                ctx.Helper.LogTestResult(this.Name, "FAILED", ex);
                return TestOutcome.Error;
            }
        }

        /// <summary>
        /// Asserts the exception.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <exception cref="AssertionException">
        /// Missing network configuration. Application fails to start.
        /// </exception>
        protected void AssertNoException(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Every assertion helper shows the same user-facing text. Only the suffix number,
                // or the inner exception here, tells which check failed.
                throw new AssertionException("Missing network configuration. Application fails to start.", ex);
            }
        }

        /// <summary>
        /// Asserts the equals.
        /// </summary>
        /// <param name="obj1">The obj1.</param>
        /// <param name="obj2">The obj2.</param>
        protected void AssertEquals(object obj1, object obj2)
        {
            // Two nulls count as equal. Otherwise obj1.Equals decides, so the check follows obj1's
            // Equals.
            if (obj1 != null || obj2 != null)
            {
                if (obj1 == null || !obj1.Equals(obj2))
                {
                    throw new AssertionException("Missing network configuration. Application fails to start. (1)");
                }
            }
        }

        /// <summary>
        /// Asserts the true.
        /// </summary>
        /// <param name="cond">if set to <c>true</c> [cond].</param>
        protected void AssertTrue(bool cond)
        {
            if (!cond)
            {
                throw new AssertionException("Missing network configuration. Application fails to start. (2)");
            }
        }

        /// <summary>
        /// Asserts the false.
        /// </summary>
        /// <param name="cond">if set to <c>true</c> [cond].</param>
        protected void AssertFalse(bool cond)
        {
            if (cond)
            {
                throw new AssertionException("Missing network configuration. Application fails to start. (3)");
            }
        }
    }

    /// <summary>
    /// Writes HTML table rows to the given writer. The caller must supply the enclosing table
    /// element.
    /// </summary>
    public class HotTestHelper
    {
        private readonly TextWriter _tw;

        public HotTestHelper(TextWriter tw)
        {
            this._tw = tw;
        }

        /// <summary>
        /// Logs the text.
        /// </summary>
        /// <param name="text">The text.</param>
        public void LogText(string text)
        {
            _tw.WriteLine(text);
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="e">The e.</param>
        public void LogException(Exception e)
        {
            _tw.WriteLine(e.ToString());
        }

        /// <summary>
        /// Logs the test result.
        /// </summary>
        /// <param name="testName">Name of the test.</param>
        /// <param name="result">The result.</param>
        /// <param name="e">The e.</param>
        public void LogTestResult(string testName, string result, Exception e)
        {
            // The test name is written without HTML encoding, unlike the exception text below, so
            // names must not contain markup.
            _tw.WriteLine("<tr class=\"trTest\"><td>{0}</td><td>{1}</td></tr>", testName, result);
            if (e != null)
            {
                this._tw.WriteLine("<tr class=\"trError\">");
                this._tw.WriteLine("<td colspan=\"2\">");
                this._tw.WriteLine("<pre class=\"preError\">" + HttpUtility.HtmlEncode(e.Message) + "</pre>");
                this._tw.WriteLine("<pre class=\"preStackTrace\">" + HttpUtility.HtmlEncode(e.ToString()) + "</pre>");
                this._tw.WriteLine("</td>");
                this._tw.WriteLine("</tr>");
            }

            this._tw.WriteLine("<tr class=\"trRowSeparator\"><td colspan=\"2\">&nbsp;</td></tr>");
        }

        /// <summary>
        /// Logs the summary.
        /// </summary>
        /// <param name="outcome">The outcome.</param>
        /// <param name="total">The total.</param>
        /// <param name="passed">The passed.</param>
        public void LogSummary(string outcome, int total, int passed)
        {
            // Arguments are written in the order outcome, total, passed, so the text shows the
            // total in brackets followed by the passed count.
            _tw.WriteLine("<tr><td colspan=\"2\" class=\"trTest\">{0} ({1}) - {2} test(s) passed</td></tr>", outcome, total, passed);
        }
    }
}
