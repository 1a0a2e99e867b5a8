/*
 * Writes plain text, formatted text, a nested exception, version headers and Trace output through
 * Logger into the shared test log, then checks that each piece is in the file. A second fact runs
 * the test assembly as a child process under mono. It checks that the unhandled-exception handler
 * logs the crash and exits with code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Utils.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Throws an exception that wraps another, so the log must show both messages, both types
        /// and this method's frame.
        /// </summary>
        private static void ThrowNested()
        {
            try
            {
                throw new ArgumentException("inner message");
            }
            catch (ArgumentException e)
            {
                throw new InvalidOperationException("outer message", e);
            }
        }

        [Fact]
        public void SharedLogHoldsTextExceptionsHeadersAndTraceOutput()
        {
            string path = TestLog.Path;
            Assert.True(Logger.IsInitialized);
            Assert.Equal(TestLog.Directory, Path.GetDirectoryName(path));
            // Text with no arguments is written literally, braces included. Text with arguments is
            // formatted.
            Logger.WriteText("plain {braces}");
            Logger.WriteText("value {0} and {1}", 1, "two");
            try
            {
                ThrowNested();
            }
            catch (Exception e)
            {
                Logger.WriteException(e);
            }
            Logger.WriteHeaders("9.8.7");
            var listener = new LoggerTraceListener();
            // The listener is removed in finally, so Trace output from later tests does not reach
            // the logger.
            Trace.Listeners.Add(listener);
            try
            {
                Trace.WriteLine("through trace");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string log = TestLog.Read(path);
            foreach (string expected in new[] { "plain {braces}", "value 1 and two", "System.InvalidOperationException", "outer message",
                "System.ArgumentException", "inner message", "Utils.Tests.LoggerTests.ThrowNested()", "9.8.7", "through trace" })
                Assert.Contains(expected, log);
        }

        [Fact]
        public void UnhandledExceptionIsLoggedAndExitsWithOne()
        {
            string dir = TestLog.NewTempDir();
            // CodeBase is a file URI, and LocalPath turns it into the path of the assembly passed
            // to mono.
            string program = new Uri(typeof(CrashProgram).Assembly.CodeBase).LocalPath;
            TestLog.RunProgram(program, dir, out int exitCode, out string errors);
            // The child's stderr is given as the failure message when the exit code is wrong.
            Assert.True(exitCode == 1, errors);
            string log = TestLog.Read(Path.Combine(dir, "crash.log"));
            Assert.Contains("UnhandledException", log);
            Assert.Contains("crash test", log);
        }
    }

    /// <summary>
    /// The child process of the crash handler's test, and of the language file's test given
    /// "language": the test assembly run as a program.
    /// </summary>
    public static class CrashProgram
    {
        /// <summary>
        /// args[0] is either "language", which prints the configured language code without a
        /// newline, or the directory for crash.log. In the second case the logger and the handler
        /// are set up, and then an exception is thrown with nothing to catch it.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args[0] == "language")
            {
                Console.Write(Translation.AppConfig.Instance.LanguageCode);
                return;
            }
            Logger.Initialize("crash.log", args[0]);
            UnhandledExceptionHandler.Initalize("XXXX failed: {0}", "CrashTest");
            throw new InvalidOperationException("crash test");
        }
    }
}
