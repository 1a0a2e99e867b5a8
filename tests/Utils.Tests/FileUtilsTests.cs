/*
 * Checks FileUtils' compression, validation, hashing and directory creation on files in fresh
 * temporary folders. Zip archives from both engines are read back with Ionic's ZipFile, so each
 * engine's output must be a standard zip archive.
 */
using System;
using System.IO;
using GZipStream = System.IO.Compression.GZipStream;
using CompressionMode = System.IO.Compression.CompressionMode;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Xunit;

namespace Utils.Tests
{
    public class FileUtilsTests
    {
        [Fact]
        public void GZipDecompressesToTheFile()
        {
            string file = Path.Combine(TestLog.NewTempDir(), "a.txt");
            File.WriteAllText(file, string.Concat(Enumerable.Repeat("hello world ", 500)));

            // CompressSingleGZip returns the compressed bytes. They are decompressed here with the
            // framework's GZipStream and compared with the file's text.
            using (var gzip = new GZipStream(new MemoryStream(FileUtils.CompressSingleGZip(file)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip))
                Assert.Equal(File.ReadAllText(file), reader.ReadToEnd());
        }

        [Theory]
        [InlineData(FileUtils.ZipEngine.Ionic)]
        [InlineData(FileUtils.ZipEngine.ICSharp)]
        public void ZipHoldsTheNamesAskedForAndValidates(FileUtils.ZipEngine engine)
        {
            string dir = TestLog.NewTempDir();
            string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt"), zip = Path.Combine(dir, "out.zip");
            File.WriteAllText(a, "first");
            File.WriteAllText(b, "second");

            // Files are paired by position with entry names, and a name may include a folder.
            FileUtils.CompressMultiZip(engine, zip, new[] { a, b }, new[] { "inner/one.txt", "two.txt" });
            Assert.True(FileUtils.ValidateZipFile(zip));
            using (var archive = ZipFile.Read(zip))
            {
                // Names are sorted before comparing, because the entry order is not checked.
                Assert.Equal(new[] { "inner/one.txt", "two.txt" }, archive.Entries.Select(e => e.FileName).OrderBy(n => n));
                var content = new MemoryStream();
                archive["two.txt"].Extract(content);
                Assert.Equal("second", Encoding.UTF8.GetString(content.ToArray()));
            }

            // Written to the same path again, the single-file form must leave only one entry,
            // named after the file itself.
            FileUtils.CompressSingleZip(engine, zip, a);
            using (var archive = ZipFile.Read(zip))
                Assert.Equal("a.txt", archive.Entries.Single().FileName);
            // Two files given with one name must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => FileUtils.CompressMultiZip(engine, zip, new[] { a, b }, new[] { "one" }));
        }

        [Fact]
        public void DamagedZipIsRejected()
        {
            string dir = TestLog.NewTempDir();
            string file = Path.Combine(dir, "a.txt"), zip = Path.Combine(dir, "a.zip");
            File.WriteAllText(file, "content");
            FileUtils.CompressSingleZip(FileUtils.ZipEngine.Ionic, zip, file);
            byte[] bytes = File.ReadAllBytes(zip);
            // The CRC-32 of the entry, in its local header and in the central directory.
            bytes[14] ^= 1;
            // The central directory header begins with PK\1\2 and holds the CRC-32 16 bytes in.
            // ASCII decoding gives one character per byte, so the index found is also the byte
            // offset. Both copies are flipped, so only the check against the data fails.
            bytes[Encoding.ASCII.GetString(bytes).IndexOf("PK\u0001\u0002") + 16] ^= 1;
            File.WriteAllBytes(zip, bytes);

            Assert.False(FileUtils.ValidateZipFile(zip));
            // A missing file throws instead of giving false.
            Assert.Throws<FileNotFoundException>(() => FileUtils.ValidateZipFile(Path.Combine(dir, "missing.zip")));
        }

        [Fact]
        public void HashSumAndDirectoryCreation()
        {
            var text = new MemoryStream(Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog"));
            // The MD5 of this sentence, expected as lowercase hexadecimal.
            Assert.Equal("9e107d9d372bb6826bd81d3542a419d6", FileUtils.CalculateHashSum(text));

            string dir = Path.Combine(TestLog.NewTempDir(), "new");
            Assert.True(FileUtils.CreateDirectoryIfNotExists(dir));
            Assert.True(Directory.Exists(dir));
            // Gives false when the directory already exists.
            Assert.False(FileUtils.CreateDirectoryIfNotExists(dir));
        }
    }
}
