/*
 * Runs the library's static helpers on fixed inputs and checks the exact outputs. The helpers
 * cover text and path checks, URL building, number clamping and formatting, time spans, hashing,
 * searching object trees, equality hashing, byte scrambling, console timing reports and
 * registry-based host checks. Each fact stands alone. The facts that change process-wide state,
 * such as Console.Out or registry keys, put it back in finally blocks, so the facts that run after
 * them see the usual state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using Utils.Abstraction;
using Utils.DateTimeExtensions;
using Utils.Text;
using Xunit;

namespace Utils.Tests
{
    public class HelperTests
    {
        [Fact]
        public void TextAndPathChecks()
        {
            Assert.Matches(RegularExpressions.EmailRegex, "Jan.Novak@example.com");
            Assert.DoesNotMatch(RegularExpressions.EmailRegex, "jan@@example.com");
            // A password with an inner space passes. The five-character "abcde" fails, and so does
            // " abcdef" with a leading space. Null returns false instead of throwing.
            Assert.True(RegularExpressions.IsPasswordCorrect("abc def"));
            Assert.False(RegularExpressions.IsPasswordCorrect("abcde"));
            Assert.False(RegularExpressions.IsPasswordCorrect(" abcdef"));
            Assert.False(RegularExpressions.IsPasswordCorrect(null));
            // Only the class-special characters '-' and ']' get a backslash; 'a' and 'z' stay as
            // they are.
            Assert.Equal(@"a\-z\]", RegularExpressions.EscapeClassChars("a-z]"));

            Assert.True(PathExt.IsValid(@"c:\dir\file.txt"));
            Assert.False(PathExt.IsValid("dir/fi<le"));
            Assert.False(PathExt.IsValid(""));
            // The stopwatch requires the rejection of a long name that holds '<' and '>' to finish
            // within five seconds.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.False(PathExt.IsValid(@"C:\Users\Administrator\Documents\Quarterly report<draft>.docx"));
            Assert.InRange(watch.Elapsed.TotalSeconds, 0, 5);
            // A string of only whitespace counts as valid-or-empty even though "" alone fails
            // IsValid.
            Assert.True(PathExt.IsValidOrEmpty("  "));
            char s = Path.DirectorySeparatorChar;
            // From /a/b/c to /a/x the shared prefix is /a, so the result climbs two levels (c,
            // then b) and then enters x.
            Assert.Equal($"..{s}..{s}x", PathExt.Relativize($"{s}a{s}b{s}c", $"{s}a{s}x"));
            // The prefix comparison ignores case: /a/b and /A/b match, which leaves only "x".
            Assert.Equal("x", PathExt.Relativize($"{s}a{s}b", $"{s}A{s}b{s}x"));
            // When the two paths share nothing below the root, the target comes back unchanged as
            // an absolute path.
            Assert.Equal($"{s}z{s}x", PathExt.Relativize($"{s}a", $"{s}z{s}x"));

            Assert.Equal("a/b", URLHelper.GetParent("a/b/c"));
            // An anchor alone gives "#tag". Parameters are joined with '&' in the order they were
            // added, behind '?' and ahead of the anchor. With neither, ToString returns null, not
            // "".
            var parameters = new UrlParameters("tag");
            Assert.Equal("#tag", parameters.ToString());
            parameters.AddParameter("a", "1");
            parameters.AddParameter("b", "2");
            Assert.Equal("?a=1&b=2#tag", parameters.ToString());
            Assert.Null(new UrlParameters().ToString());
        }

        [Fact]
        public void FormattingAndNumbers()
        {
            // The result is clamped to [0, 10]: 9 + 1 gives 10, 10 + 1 stays 10, and 0 - 1 stays
            // 0.
            Assert.Equal(10, MathUtils.IncrementDecrementNumber("9", 0, 10, true));
            Assert.Equal(10, MathUtils.IncrementDecrementNumber("10", 0, 10, true));
            Assert.Equal(0, MathUtils.IncrementDecrementNumber("0", 0, 10, false));
            // Input that is not a number yields 0, not the minimum 5, while a number below the
            // range ("3") is raised to 5.
            Assert.Equal(0, MathUtils.ValidateNumber("abc", 5, 10));
            Assert.Equal(5, MathUtils.ValidateNumber("3", 5, 10));
            // 1 572 864 bytes is 1.5 × 1 048 576, and the expected 1 shows that the fraction is
            // dropped, not rounded.
            Assert.Equal(1, MathUtils.BytesToMegabytes(1572864));
            // The timestamp is yyyyMMdd-HHmmss on a 24-hour clock, so 23:59:59 gives 235959.
            Assert.Equal("20240131-235959", MathUtils.GetStringedTimestamp(new DateTime(2024, 1, 31, 23, 59, 59)));
            // Each byte becomes two lowercase hex digits, and the leading zero is kept: 0x0a gives
            // "0a".
            Assert.Equal("0aff", MathUtils.ConvertHashTable(new byte[] { 0x0a, 0xff }));
            Assert.Equal(TimeSpan.FromSeconds(2), MathUtils.Max(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)));
            Assert.Equal(TimeSpan.FromSeconds(1), MathUtils.Min(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)));

            // The span is 1 day, 2 hours and 5 minutes. ToSmallFormat folds the day into the hours
            // (24 + 2 = 26), while the "HH:mm" format shows only the hour component, 02.
            var span = new TimeSpan(1, 2, 5, 0);
            Assert.Equal("26:05", span.ToSmallFormat());
            Assert.Equal("02:05", TimeSpanExt.ToString(span, "HH:mm"));
            // The expected result keeps the original 1 day 2 hours after Hours is set to 25, and
            // only Minutes = 30 replaces the 5.
            TimeSpanM mutable = span;
            mutable.Hours = 25;
            mutable.Minutes = 30;
            Assert.Equal(new TimeSpan(1, 2, 30, 0), (TimeSpan)mutable);

            var converter = new HashToTextConverter(MD5.Create());
            // The string "abc" and the bytes 97, 98, 99 must hash alike, so the string is encoded
            // such that these ASCII letters map to those bytes. The é/è pair shows that non-ASCII
            // characters stay distinct.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", converter.ComputeMessageHash("abc"));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", converter.ComputeMessageHash(new byte[] { 97, 98, 99 }));
            Assert.NotEqual(converter.ComputeMessageHash("\u00e9"), converter.ComputeMessageHash("\u00e8"));
            // The GUID is printed as 32 lowercase hex digits with no dashes or braces.
            Assert.Equal("11f189f285f34af684eba20e1ebfb7dd", ComGuids.FormatGuid(ComGuids.ComIdentifier01));
            // Warnings and errors both end with the code in the form "(code N)".
            Assert.Equal("MInfo couldn't find incorrect data (code 5)", Messages.FormatWarning(5));
            Assert.Equal("MInfo found more than one value in selection (code 6)", Messages.FormatError(6));
        }

        /// <summary>
        /// A small serializable tree node, used as the object graph for the clone and search
        /// helpers.
        /// </summary>
        [Serializable]
        private sealed class Node
        {
            public string Name;
            public List<Node> Children = new List<Node>();

            public Node(string name, params Node[] children)
            {
                Name = name;
                Children.AddRange(children);
            }
        }

        [Fact]
        public void ObjectHelpers()
        {
            // Tree shape: root has children a, b and shallow-match; a holds deep-match, and b
            // holds c.
            var tree = new Node("root", new Node("a", new Node("deep-match")), new Node("b", new Node("c")), new Node("shallow-match"));

            // NotSame proves a child object was copied, not shared, while the grandchild's name
            // still arrives intact.
            var clone = ObjectExt.DeepClone(tree);
            Assert.NotSame(tree.Children[0], clone.Children[0]);
            Assert.Equal("deep-match", clone.Children[0].Children[0].Name);
            // Both deep-match and shallow-match end in "match". Shallow-match wins although its
            // branch comes last, so the search goes level by level, not down the first branch.
            Assert.Equal("shallow-match", ObjectExt.GetFirstDeep(tree, n => n.Children, n => n.Name.EndsWith("match")).Name);
            Assert.Equal("c", ObjectExt.GetFirstDeep(tree, n => n.Children, n => n.Name == "c").Name);
            // A predicate that nothing meets gives null, not an exception.
            Assert.Null(ObjectExt.GetFirstDeep(tree, n => n.Children, n => n.Name == "none"));
            // The order shows that children are listed before their parent, going branch by
            // branch: deep-match, then a, then c, then b, then shallow-match. The root itself is
            // left out.
            Assert.Equal(new[] { "deep-match", "a", "c", "b", "shallow-match" }, ObjectExt.GetAllChildsDeep(tree, n => n.Children).Select(n => n.Name));

            // IndexOf matches null by position and returns -1 when the item is absent.
            Assert.Equal(1, IEnumerableExt.IndexOf(new[] { "x", null, "y" }, null));
            Assert.Equal(-1, IEnumerableExt.IndexOf(new[] { "x" }, "z"));

            // The same reference gives true even though the comparer would return false. An object
            // of another type (5) gives false. Two nulls give false even with a comparer that
            // always returns true.
            Assert.True(EqualityHelper<string>.Equals("a", "a", (x, y) => false));
            Assert.True(EqualityHelper<string>.Equals("a", "A", (x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase)));
            Assert.False(EqualityHelper<string>.Equals("a", 5, (x, y) => true));
            Assert.False(EqualityHelper<string>.Equals(null, null, (x, y) => true));
            // The hash starts at 17 and multiplies by 23 before each value is added. For one
            // value: 17·23 + 5 = 396. A leading null adds 0, so (17·23 + 0)·23 + 5 = 8 998.
            Assert.Equal(17 * 23 + 5, EqualityHelper<string>.GetHashCode(5));
            Assert.Equal(17 * 23 * 23 + 5, EqualityHelper<string>.GetHashCode(null, 5));
        }

        [Fact]
        public void ScramblingTwiceWithTheSameKeyRestoresTheBytes()
        {
            // The 3-byte key is shorter than the 40 bytes, so it repeats over the data.
            byte[] key = { 9, 8, 7 };
            byte[] original = Enumerable.Range(0, 40).Select(i => (byte)(i * 37)).ToArray();
            byte[] bytes = (byte[])original.Clone();

            // The first call changes the array in place. The second call, with the same key, must
            // return the original bytes, so the operation undoes itself.
            Scrambler.Scramble(key, bytes);
            Assert.NotEqual(original, bytes);
            Assert.Equal(original, Scrambler.Scramble(key, bytes));
        }

        [Fact]
        public void ReportActionOnConsoleWritesTwoLinesAndReturnsTheValue()
        {
            var output = new StringWriter();
            // Console.Out is swapped for a StringWriter to capture the output. The finally block
            // restores it even when an assertion fails.
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(7, DebugTools.ReportActionOnConsole(() => 7, "compute"));
                DebugTools.ReportActionOnConsole(() => { }, "act");
            }
            finally
            {
                Console.SetOut(console);
            }

            // Each call writes a start line and an "in Nms" line, so two calls give four lines.
            // Splitting on '\n' and trimming each line removes any '\r'.
            string[] lines = output.ToString().Trim().Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Equal(4, lines.Length);
            Assert.Matches(@"^\[Actions\]\[\d\d:\d\d:\d\d\] compute$", lines[0]);
            Assert.Matches(@"^\[Actions\]\[\d\d:\d\d:\d\d\] compute in \d+ms$", lines[1]);
            Assert.Matches(@"act in \d+ms$", lines[3]);
        }

        [Fact]
        public void HostChecksReadMonosRegistry()
        {
            // On this host the Windows version check reports false.
            Assert.False(WindowsVersioning.IsSystemHigherThanWindowsXP());
            // The key is deleted first so that a copy left by an earlier run cannot make the first
            // check pass.
            Registry.ClassesRoot.DeleteSubKeyTree("Optima3.5.Document", false);
            Assert.False(OptimaHelper.IsOptimaInstalled());
            try
            {
                using (var key = Registry.ClassesRoot.CreateSubKey("Optima3.5.Document"))
                {
                    // A key with no default value does not count as installed. The check turns
                    // true only after the default value is set.
                    Assert.False(OptimaHelper.IsOptimaInstalled());
                    key.SetValue(null, "Optima document");
                }
                Assert.True(OptimaHelper.IsOptimaInstalled());
            }
            finally
            {
                // The key is removed even when an assertion fails, so later runs start without it.
                Registry.ClassesRoot.DeleteSubKeyTree("Optima3.5.Document", false);
            }
        }
    }
}
