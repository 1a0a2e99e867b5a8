/*
 * Writes trace records through SmartTraceListener, RotatingStream and the BusinessComponent trace
 * source, then decodes the binary files into text to check their content. The facts set
 * Trace.CorrelationManager.ActivityId, which is process-wide, and restore or clear it afterward.
 * The rotation fact backdates files to check that they are deleted by count and by age.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Welvetix.SmartTracing;
using Xunit;

namespace Utils.Tests
{
    public class TracingTests
    {
        /// <summary>
        /// Decodes the binary trace into a ".txt" file next to it and returns its text.
        /// </summary>
        private static string Decode(string file)
        {
            string text = file + ".txt";
            SmartTraceListener.DecodeFile(file, text);
            return File.ReadAllText(text);
        }

        [Fact]
        public void ListenerRecordsAreReadBackByDecodeFile()
        {
            string dir = TestLog.NewTempDir();
            var listener = new SmartTraceListener(Path.Combine(dir, "trace.bin"));
            // The previous activity id is saved and restored in finally, so the records carry the
            // new id without changing it for later tests.
            Guid activity = Guid.NewGuid(), related = Guid.NewGuid(), previous = Trace.CorrelationManager.ActivityId;
            Trace.CorrelationManager.ActivityId = activity;
            try
            {
                listener.Write("written");
                listener.TraceEvent(new TraceEventCache(), "orders.source", TraceEventType.Warning, 1, "value {0}", 7);
                listener.TraceTransfer(new TraceEventCache(), "src", 2, "moving", related);
            }
            finally
            {
                Trace.CorrelationManager.ActivityId = previous;
            }
            // Closing the listener writes everything to the file before it is decoded.
            listener.Close();

            string file = Directory.GetFiles(dir).Single();
            // The file is named "trace_" plus a yyyyMMdd-HHmmss stamp rather than the "trace.bin"
            // given, and it is the only file in the folder.
            Assert.Matches(@"trace_\d{8}-\d{6}\.bin$", file);
            string text = Decode(file);
            foreach (string expected in new[] { "written", "value 7", "orders.source", "moving", "Warning", "Transfer", activity.ToString(), Process.GetCurrentProcess().ProcessName })
                Assert.Contains(expected, text);
        }

        [Fact]
        public void RotatingStreamStartsNewFilesAndDeletesOldOnes()
        {
            var megabyte = new byte[1024 * 1024];
            string dir = TestLog.NewTempDir();
            // The assertions show how the two numbers are used. A file holds 1 MiB before the next
            // one starts, and with the second number at 2 only two files remain after another
            // rotation.
            var stream = new RotatingStream(f => new FileStream(f, FileMode.Append), 1, 2, TimeSpan.FromDays(1), dir, "set", "bin");
            stream.Write(megabyte, 0, megabyte.Length);
            stream.Write(megabyte, 0, 10);
            var first = Directory.GetFiles(dir).OrderBy(f => f).ToArray();
            Assert.Equal(2, first.Length);
            Assert.Equal(megabyte.Length, new FileInfo(first[0]).Length);

            // Backdating by one hour makes the first file the oldest while keeping it within the
            // one-day age. Its deletion therefore comes from the file count.
            File.SetLastWriteTimeUtc(first[0], DateTime.UtcNow.AddHours(-1));
            stream.Write(megabyte, 0, megabyte.Length);
            stream.Write(megabyte, 0, 10);
            // The data is flushed so the file list reflects every write.
            stream.Flush();
            var afterTotal = Directory.GetFiles(dir);
            Assert.Equal(2, afterTotal.Length);
            Assert.DoesNotContain(first[0], afterTotal);
            Assert.Contains(first[1], afterTotal);
            stream.Close();

            dir = TestLog.NewTempDir();
            stream = new RotatingStream(f => new FileStream(f, FileMode.Append), 1, 50, TimeSpan.FromDays(1), dir, "aged", "bin");
            stream.Write(megabyte, 0, megabyte.Length);
            stream.Write(megabyte, 0, 1);
            var aged = Directory.GetFiles(dir).OrderBy(f => f).ToArray();
            // A file two days old exceeds the one-day age, so it is deleted even though 50 files
            // are allowed.
            File.SetLastWriteTimeUtc(aged[0], DateTime.UtcNow.AddDays(-2));
            stream.Write(megabyte, 0, megabyte.Length);
            stream.Write(megabyte, 0, 1);
            stream.Close();
            var afterAge = Directory.GetFiles(dir);
            Assert.Equal(2, afterAge.Length);
            Assert.DoesNotContain(aged[0], afterAge);
        }

        [Fact]
        public void BusinessComponentSourceTracesIntoProfileTracesFolder()
        {
            Assert.NotNull(TestLog.Path);
            string profile = TestLog.NewTempDir();
            var ctx = new UserContext(profile);
            // The source is cached: the same name and context return the same instance.
            var source = Logger.GetTraceSource("BusinessComponent", ctx);
            Assert.Same(source, Logger.GetTraceSource("BusinessComponent", ctx));

            source.TraceEvent(TraceEventType.Warning, "business {0}", 5);
            source.TraceInformation("informed");
            source.TraceVerbose("verbose only");
            source.TraceException(new InvalidOperationException("went wrong"));
            source.TraceTransfer(Guid.NewGuid(), "transferred");
            source.Flush();

            // Every record, verbose ones included, reaches the binary trace under the profile's
            // Traces folder.
            string traces = Decode(Directory.GetFiles(Path.Combine(profile, "Traces")).Single());
            foreach (string expected in new[] { "business 5", "informed", "verbose only", "went wrong", "transferred" })
                Assert.Contains(expected, traces);
            // The profile's tests.log receives the warning and the exception but neither the
            // verbose line nor the transfer.
            string log = TestLog.Read(Path.Combine(profile, "tests.log"));
            Assert.Contains("business 5", log);
            Assert.Contains("went wrong", log);
            Assert.DoesNotContain("verbose only", log);
            Assert.DoesNotContain("transferred", log);
        }

        [Fact]
        public void TraceContextSetsActivityUntilDisposed()
        {
            string profile = TestLog.NewTempDir();
            var source = Logger.GetTraceSource("BusinessComponent", new UserContext(profile));
            Guid before = Guid.NewGuid(), inner = Guid.NewGuid();
            Trace.CorrelationManager.ActivityId = before;

            // Inside the using block the activity is the inner id. Disposing restores the previous
            // id, and the trace holds Start, Stop and Transfer records with the formatted "work
            // [sym] n=3".
            using (source.CreateTraceContext("sym", inner, "work", "n={0}", 3))
                Assert.Equal(inner, Trace.CorrelationManager.ActivityId);
            Assert.Equal(before, Trace.CorrelationManager.ActivityId);
            // The activity id is cleared so later tests start without one.
            Trace.CorrelationManager.ActivityId = Guid.Empty;
            source.Flush();

            string traces = Decode(Directory.GetFiles(Path.Combine(profile, "Traces")).Single());
            foreach (string expected in new[] { "work [sym] n=3", "Start", "Stop", "Transfer", inner.ToString() })
                Assert.Contains(expected, traces);
        }
    }
}
