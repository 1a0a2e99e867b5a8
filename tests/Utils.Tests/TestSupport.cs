/*
 * Shared support for the tests. It provides one process-wide log in a fresh temp folder, a way to
 * create unique temp folders, reading of files that the logger still holds open, running the test
 * assembly as a child under mono, and a user context that has only a profile folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Utils;
using Xunit;

// Logger, the singletons and the trace correlation are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Utils.Tests
{
    /// <summary>
    /// One shared log for the whole test run: Logger takes only its first Initialize.
    /// </summary>
    internal static class TestLog
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so Directory exists
        /// when Logger.Initialize uses it.
        /// </summary>
        public static readonly string Directory = NewTempDir();

        static TestLog()
        {
            Logger.Initialize("tests.log", Directory);
        }

        /// <summary>
        /// The file name chosen by Logger, read on each access.
        /// </summary>
        public static string Path => Logger.GetFileName();

        public static string NewTempDir()
        {
            // The "N" GUID format gives 32 hex digits with no dashes, so each call makes a new
            // folder.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "utils-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Read(string path)
        {
            // FileShare.ReadWrite allows reading while the logger keeps the file open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Runs the test assembly as a program (CrashProgram.Main) under mono; returns its output.
        /// </summary>
        public static string RunProgram(string program, string argument, out int exitCode, out string errors)
        {
            // The program and the argument are quoted so that paths with spaces arrive as single
            // arguments.
            var start = new ProcessStartInfo("mono", $"\"{program}\" \"{argument}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            // The child runs with no DISPLAY variable in its environment.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (var child = Process.Start(start))
            {
                // stdout is read asynchronously while stderr is read to the end, so a full pipe on
                // either side cannot stall the child. The wait is capped at 60 seconds.
                var output = child.StandardOutput.ReadToEndAsync();
                errors = child.StandardError.ReadToEnd();
                Assert.True(child.WaitForExit(60000));
                exitCode = child.ExitCode;
                return output.Result;
            }
        }
    }

    /// <summary>
    /// A user context for trace tests. Only ProfileDirPath is set; every other path and identity
    /// returns null.
    /// </summary>
    internal sealed class UserContext : ILoggedUserContext
    {
        public UserContext(string profileDirPath)
        {
            ProfileDirPath = profileDirPath;
        }

        public string ProfileDirPath { get; }
        public string LoggedUserDirectory => null;
        public string UserTemporaryDir => null;
        public string ProfileConfigurationFilePath => null;
        public string CrashRecoveryFilePath => null;
        public string UserTransferLogsDir => null;
        public string SynchronizationDatabaseFilename => null;
        public string SQLServerBackupFilePath => null;
        public string TransferTaskListHistoryFilePath => null;
        public string CryptingStoreKeyFilePath => null;
        public string HomeRemoteDir => null;
        public string ProfileHash => null;
        public string SSOUserHash => null;
        public string SystemLogin => null;
        public string Email => null;
    }
}
