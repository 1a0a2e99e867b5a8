/*
 * Checks three things: Logger routing entries for a UserContext into a file under that user's
 * profile folder, the MSISDN regular expression, and the line output of TransferTestHandle.
 */
using System.IO;
using System.Text.RegularExpressions;
using Utils.Text;
using Xunit;

namespace Utils.Tests
{
    public class FaultTests
    {
        [Fact]
        public void GetFileNameForUserIsTheFileHoldingTheUsersEntry()
        {
            Assert.NotNull(TestLog.Path);
            var ctx = new UserContext(TestLog.NewTempDir());
            Logger.WriteText(ctx, "entry for {0}", "user");

            string file = Logger.GetFileName(ctx);
            Assert.StartsWith(ctx.ProfileDirPath, file);
            Assert.Contains("entry for user", TestLog.Read(file));
            // The user's entry must not also reach the default test log.
            Assert.DoesNotContain("entry for user", TestLog.Read(TestLog.Path));
        }

        [Fact]
        public void MsisdnRegexMatchesPhoneNumbers()
        {
            Regex msisdn = RegularExpressions.MsisdnRegex;
            Assert.Matches(msisdn, "+420 123 456 789");
            Assert.Matches(msisdn, "123456");
            Assert.DoesNotMatch(msisdn, "12a456");
            // Six digits match and five do not, so the tests require at least six digits. A letter
            // among the digits also fails.
            Assert.DoesNotMatch(msisdn, "12345");
        }

        [Fact]
        public void TransferTestHandleWritesValueLapAndTotal()
        {
            var memory = new MemoryStream();
            var writer = new StreamWriter(memory);
            var handle = new TransferTestHandle(writer);
            handle.WriteLong(42);
            handle.WriteLap();
            handle.Stop();
            writer.Flush();

            string[] lines = System.Text.Encoding.UTF8.GetString(memory.ToArray()).Trim().Split('\n');
            // The three lines are the written value, the lap time and the total time. The total
            // must be no shorter than the lap.
            Assert.Equal(3, lines.Length);
            Assert.Equal("42", lines[0].Trim());
            Assert.True(System.TimeSpan.TryParse(lines[1].Trim(), out _));
            Assert.True(System.TimeSpan.Parse(lines[2].Trim()) >= System.TimeSpan.Parse(lines[1].Trim()));
        }
    }
}
