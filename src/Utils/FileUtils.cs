/*
 * Provides file-system helpers: it grants ACL entries to two fixed principals, creates a folder on
 * demand, gzips one file into a byte array, builds a zip archive with either of two libraries,
 * MD5-hashes a stream into text, and checks that a zip extracts cleanly. All zip entry points lead
 * to the four-argument CompressMultiZip, which pairs each input path with the name at the same
 * index; the shorter overloads only derive those names. The methods share no state, so they can be
 * called in any order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using Ionic.Zip;
using Ionic.Zlib;
using ZipOutputStream = ICSharpCode.SharpZipLib.Zip.ZipOutputStream;

namespace Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Reads the file's current ACL, adds separate Allow rules for Read and for Write for each
        /// principal, and writes the whole ACL back, keeping any rules already there; nothing
        /// changes on disk until SetAccessControl runs.
        /// </summary>
        public static void AddPrivilegesForMSSQL(string filepath)
        {
            // Network Service plus one SID given as text; the string constructor throws if the
            // text is not a valid SID, before the file is touched.
            var allowedPrincipals = new[]
                                    {
                                        new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null),
                                        new SecurityIdentifier("S-1-5-64-2147483647-1074444377")
                                    };
            var fileSecurity = File.GetAccessControl(filepath);
            foreach (var principal in allowedPrincipals)
            {
                fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(principal, FileSystemRights.Read, AccessControlType.Allow));
                fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(principal, FileSystemRights.Write, AccessControlType.Allow));
            }
            File.SetAccessControl(filepath, fileSecurity);
        }

        /// <summary>
        /// Returns true only when this call created the folder and false when it already existed;
        /// if another process creates it between the check and the create, the result is still
        /// true, since CreateDirectory does not fail on an existing folder.
        /// </summary>
        public static bool CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the whole file through a 1 KB buffer into gzip and returns the compressed bytes
        /// held in memory; FileShare.ReadWrite lets it read a file that another process still has
        /// open for writing.
        /// </summary>
        public static byte[] CompressSingleGZip(string pathInputFile)
        {
            using var file = File.Open(pathInputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            byte[] array;
            using (var memStream = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(memStream, CompressionMode.Compress))
                {
                    var buffer = new byte[1024];
                    int read;
                    while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        gzipStream.Write(buffer, 0, read);
                    }

                    // The gzip stream must be closed before ToArray so its final block and trailer
                    // reach the memory stream; ToArray still works on a MemoryStream that has been
                    // closed.
                    gzipStream.Flush();
                    gzipStream.Close();
                }

                array = memStream.ToArray();
                memStream.Close();
            }

            file.Close();
            return array;
        }

        /// <summary>
        /// Selects the zip library CompressMultiZip uses; any other value cast to this enum makes
        /// it write no file at all.
        /// </summary>
        public enum ZipEngine
        {
            Ionic,
            ICSharp
        }

        /// <summary>
        /// Entry i gets the content of pathsInputFiles[i] under the name namesInsideArch[i]; for
        /// example, paths C:\a\x.txt and C:\b\y.txt with names one.txt and two.txt give an archive
        /// holding one.txt and two.txt, whatever the source folders were.
        /// </summary>
        public static void CompressMultiZip(ZipEngine zipEngine, string pathOutputFile, string[] pathsInputFiles,
                                             string[] namesInsideArch)
        {
            // Checked before any output is created, so a mismatch leaves pathOutputFile untouched.
            if (namesInsideArch.Length != pathsInputFiles.Length)
            {
                throw new ArgumentException("Zoznam nzvov v archve limusie ma poet lenov ako poet ciest.");
            }

            if (zipEngine == ZipEngine.Ionic)
            {
                using (ZipFile zip = new ZipFile())
                {
                    for (int i = 0; i < pathsInputFiles.Length; i++)
                    {
                        // An empty directory path puts the entry at the archive root, and the
                        // FileName assigned afterwards renames it inside the archive.
                        zip.AddFile(pathsInputFiles[i], "")
                           .FileName = namesInsideArch[i];
                    }

                    // Zip64 extensions are written only when sizes or entry counts need them, so
                    // small archives stay in the plain format.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;

                    // Because of Out of Memory ex on client,     
                    // if uncompressed file at client will be >50MB      
                    // ZIP64 encoding will be used which wil  
                    // cause exception on client
                    zip.ParallelDeflateThreshold = -1;
                    zip.Save(pathOutputFile);
                }
            }
            else if (zipEngine == ZipEngine.ICSharp)
            {
                // Streams each file straight into the new archive file and stamps each entry with
                // the input's last-write time.
                using (var zipOutput = new ZipOutputStream(File.Create(pathOutputFile)))
                {
                    zipOutput.SetLevel(3); //0-9, 9 being the highest level of compression
                    for (int i = 0; i < pathsInputFiles.Length; i++)
                    {
                        var newEntry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(namesInsideArch[i]);
                        newEntry.DateTime = File.GetLastWriteTime(pathsInputFiles[i]);

                        zipOutput.PutNextEntry(newEntry);

                        var buffer = new byte[4096];
                        using (FileStream streamReader = File.OpenRead(pathsInputFiles[i]))
                        {
                            var byteCounter = 0;
                            while (true)
                            {
                                byteCounter = streamReader.Read(buffer, 0, buffer.Length);
                                if (byteCounter == 0)
                                {
                                    break;
                                }

                                zipOutput.Write(buffer, 0, byteCounter);
                            }
                        }
                    }

                    // Finish writes the central directory listing the entries; without it the
                    // output would not open as a zip.
                    zipOutput.Finish();
                    zipOutput.Close();
                }
            }
        }

        /// <summary>
        /// Uses each input's file name without its folder as the entry name, so C:\data\r.txt is
        /// stored as r.txt.
        /// </summary>
        public static void CompressMultiZip(ZipEngine zipEngine, string pathOutputFile,
                                             params string[] pathsInputFiles)
        {
            CompressMultiZip(zipEngine, pathOutputFile, pathsInputFiles,
                             pathsInputFiles.Select(Path.GetFileName).ToArray());
        }

        /// <summary>
        /// Only null falls back to the input's file name; an empty string is passed through as
        /// given.
        /// </summary>
        public static void CompressSingleZip(ZipEngine zipEngine, string pathOutputFile, string pathInputFile,
                                              string nameInsideArch = null)
        {
            if (nameInsideArch == null)
            {
                nameInsideArch = Path.GetFileName(pathInputFile);
            }

            CompressMultiZip(zipEngine, pathOutputFile, new[] { pathInputFile }, new[] { nameInsideArch });
        }

        /// <summary>
        /// Feeds the stream from its current position to its end through MD5 in 10 KB chunks, then
        /// passes the 16-byte digest to MathUtils.ConvertHashTable for its text form; the stream is
        /// neither rewound nor closed here.
        /// </summary>
        public static string CalculateHashSum(Stream stream)
        {
            var buffer = new byte[10240];
            var outputBuffer = new byte[buffer.Length];
            using (var hashAlgorithm = MD5.Create())
            {
                hashAlgorithm.Initialize();

                while (true)
                {
                    var num = stream.Read(buffer, 0, buffer.Length);
                    // A read of zero bytes marks the end; the zero-length TransformFinalBlock only
                    // finalizes the computation, which is what makes Hash readable afterwards.
                    if (num == 0)
                    {
                        // Finish the hash computation.
                        hashAlgorithm.TransformFinalBlock(buffer, 0, num);
                        break;
                    }

                    // Continue hashing the data.
                    hashAlgorithm.TransformBlock(buffer, 0, num, outputBuffer, 0);
                }

                return MathUtils.ConvertHashTable(hashAlgorithm.Hash);
            }
        }

        /// <summary>
        /// Extracting every entry to Stream.Null checks every CRC without writing anything; CRC
        /// mismatches and zip errors give false, while other exception types reach the caller.
        /// </summary>
        public static bool ValidateZipFile(string inputFile)
        {
            try
            {
                using (ZipFile z = ZipFile.Read(inputFile))
                {
                    foreach (ZipEntry e in z)
                    {
                        e.Extract(Stream.Null);
                    }
                }

                return true;
            }
            catch (BadCrcException)
            {
                return false;
            }
            catch (ZipException)
            {
                return false;
            }
        }
    }
}
