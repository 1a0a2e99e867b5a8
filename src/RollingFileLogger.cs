using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using Utils;

/// <summary>
/// Superimposes a handler on SmartTraceSource which uses directory for persistant storage.
/// Handler is thread-safe.
/// </summary>
internal sealed class RollingFileLogger
{
    private readonly object syncRoot = new object();
    private StreamWriter writer;

    private readonly string logDirectory;
    private readonly string baseName;
    private readonly string extension;
    private readonly long maxMemSize;
    private readonly long maxDiskSize;
    private readonly TimeSpan maxMemAge;
    private readonly TimeSpan maxDiskAge;
    private readonly ILoggedUserContext userContext;

    private readonly Dictionary<string, SmartTraceSource> sources = new Dictionary<string, SmartTraceSource>();
    private long currentSize;
    private string currentPath;

    /// <summary>
    /// Initializes a new instance of the logger.
    /// Handler ensures that trace log file does not grow above maxMemFileSize.
    /// </summary>
    /// <param name="directory">Directory where to write files. This directory should be used exclusively by the instance of ths class. Old files that are contained in this directory will be deleted.</param>
    /// <param name="maxMemFileSize">Specifies the approximate maximum size of the current log file in megabytes.</param>
    /// <param name="maxDiskFileSize">Specifies the approximate maximum total size of the old log files in megabytes.</param>
    public RollingFileLogger(ILoggedUserContext userContext, string directory, string fileName, long maxMemFileSize, long maxDiskFileSize, TimeSpan maxFileInMemAge, TimeSpan maxFileDiskAge)
    {
        logDirectory = directory;
        baseName = Path.GetFileNameWithoutExtension(fileName);
        extension = Path.GetExtension(fileName);
        // long.MaxValue is passed through as meaning no limit, because multiplying it by 1024*1024
        // would overflow; any other value is megabytes, so 5 becomes 5,242,880 bytes.
        maxMemSize = maxMemFileSize == long.MaxValue ? long.MaxValue : maxMemFileSize * 1024L * 1024L;
        maxDiskSize = maxDiskFileSize == long.MaxValue ? long.MaxValue : maxDiskFileSize * 1024L * 1024L;
        maxMemAge = maxFileInMemAge;
        maxDiskAge = maxFileDiskAge;

        //initialize
        this.userContext = userContext;
        OpenCurrentFile( );
    }

    /// <summary>
    /// Returns current log file name or <c>null</c> if log file has not been opened yet.
    /// </summary>
    /// <returns></returns>
    public string GetCurrentPath( )
    {
        lock (syncRoot)
        {
            return currentPath;
        }
    }

    /// <summary>
    /// Spawns work in a thread pool. Work down by this method is time/cpu consuming and is done in separate thread so 
    /// we can flush logs earlier.
    /// </summary>
    private void ManageLogFilesInThreadPool( )
    {
        ThreadPool.QueueUserWorkItem(ManageLogFilesInternal); 
    }

    /// <summary>
    /// Ensures that there is an appropriate file opened according to <see cref="maxMemSize"/>.
    /// </summary>
    /// <remarks>Lock cointainer object, sets <see cref="writer"/> to value.</remarks>
    private bool OpenCurrentFile( )
    {
        lock (syncRoot)
        {
            // Cleanup is queued on every open, including the first one from the constructor, so
            // old files are trimmed at startup as well as on each roll-over.
            ManageLogFilesInThreadPool( );

            // Closing the old writer before the move below is what releases the file handle;
            // without it File.Move would fail on the file this instance holds open.
            if (writer != null)
            {
                // first make sure that all output is flushed.
                writer.Flush( );
                writer.Close( );
                writer = null;
            }

            bool currentFileTooBig = false;
            string currentFile = Path.Combine(logDirectory, baseName + extension);
            if (File.Exists(currentFile))
            {
                try
                {
                    FileInfo fi = new FileInfo(currentFile);
                    // If the size cannot be read the file counts as small enough and is appended
                    // to.
                    currentFileTooBig = fi.Length > maxMemSize;
                }
                catch
                {
                    //ignore exception
                }
                if (currentFileTooBig)
                {
                    //try to move the file and retry
                    string tmpFile = String.Format(ResourceStrings.ht(1462230040), baseName, System.DateTime.Now.ToString(ResourceStrings.ht(1462230123)), extension);
                    // Each failed move retries with the time stamp pushed forward by i minutes, so
                    // a name already taken in the archive set is skipped; after 20 failures writer
                    // stays null and logging calls will throw until a later open succeeds.
                    int tmpRetryLimit = 20;
                    for (int i = 0; i < tmpRetryLimit; ++i) try
                    {
                        File.Move(currentFile, Path.Combine(logDirectory, tmpFile));
                        //recursively call this method again; there should be no tmpFile name collision because of current time-stamping of tmpFile name
                        return OpenCurrentFile( );
                    }
                    catch
                    {
                        //try again another time with a name shifted by some minutes
                        tmpFile = String.Format(ResourceStrings.ht(1462230040), baseName, (System.DateTime.Now + TimeSpan.FromMinutes(i)).ToString(ResourceStrings.ht(1462230123)), extension);
                    }
                    writer = null;
                    return false;
                }
                // ok, file is smaller than MaxFileSize, so let append some more to existing file
                string fname = String.Format(ResourceStrings.ht(1462230140), baseName, extension);
                // When the main file cannot be opened for append, for example because another
                // process holds it, numbered alternative names built from i are tried, up to 20 of
                // them.
                for (int i = 0; i < 20; ++i)
                {
                    try
                    {
                        string fileName = Path.Combine(logDirectory, fname);
                        writer = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Read));
                        // currentSize starts from the existing length so the roll-over limit
                        // counts bytes already on disk.
                        currentSize = new FileInfo(fileName).Length;
                        currentPath = fileName;
                        return true;
                    }
                    catch (Exception)
                    {
                        fname = String.Format(ResourceStrings.ht(1462230040), baseName, i, extension);
                    }
                }
                writer = null;
                return false;
            }
            // try to create a directory
            else if (!Directory.Exists(logDirectory))
            {
                try
                {
                    // After creating the directory the method recurses once to take the normal
                    // path; if the directory still does not exist it gives up rather than looping.
                    Directory.CreateDirectory(logDirectory);
                    // directory exists now
                    if (Directory.Exists(logDirectory))
                        // try again
                        return OpenCurrentFile( );
                    return false;
                }
                catch
                {
                    return false;
                }
            }

            // no log file yet; just create a new file in the directory
            writer = new StreamWriter(new FileStream(currentFile, FileMode.Append, FileAccess.Write, FileShare.Read));
            currentPath = currentFile;
            currentSize = 0;
            return true;
        }
    }

    /// <summary>
    /// Callers must hold syncRoot; the per-entry prefix with thread id, thread name and time is
    /// written before the body, then flushed so the entry reaches disk even if the process dies.
    /// </summary>
    private void WriteToStream(Action action)
    {
        Write(string.Format(ResourceStrings.ht(1462230091), System.Threading.Thread.CurrentThread.ManagedThreadId, System.Threading.Thread.CurrentThread.Name, DateTime.Now.ToString(ResourceStrings.ht(1462230952))));
        action.Invoke();
        writer.Flush();
    }

    public void LogException(Exception ex)
    {
        void action()
        {
            try
            {
                WriteLine(string.Format(ResourceStrings.ht(1462230066), StackTraceFormatter.FormatException(ex, 0)));
            }
            catch (Exception ex2)
            {
                // If formatting the stack trace itself throws, both the formatter's exception and
                // the original are written raw so neither is lost.
                WriteLine(string.Format(ResourceStrings.ht(1462230066), ex2));
                WriteLine(string.Format(ResourceStrings.ht(1462230066), ex));
            }
        }

        lock (syncRoot) WriteToStream(action);
    }

    public void LogFormat(string message, object[] parameters)
    {
        // With no parameters the message is written verbatim, so braces in it are not treated as
        // format items.
        System.Action action = parameters.Length == 0 ? new System.Action(() => WriteLine(message)) : (() => WriteLine(string.Format(message, parameters)));
        lock (syncRoot) WriteToStream(action);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public void DebugLogFormat(string message, object[] parameters)
    {
        LogFormat(message, parameters);
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public void DebugLogFlag(string eventName, bool start)
    {
        return;
    }

    private void WriteLine(string message)
    {
        writer.WriteLine(message);
        // Size is counted in characters, not encoded bytes, so the limit is approximate; crossing
        // it inside an entry rolls over mid-entry and the rest of that entry goes to the new file.
        currentSize += message.Length;

        if (currentSize > maxMemSize) OpenCurrentFile( );
    }

    private void Write(string message)
    {
        writer.Write(message);
        currentSize += message.Length;

        if (currentSize > maxMemSize) OpenCurrentFile( );
    }

    /// <summary>
    /// Writes some diagnostic information that will help support in troubleshooting.
    /// </summary>
    /// <param name="context"></param>
    public void WriteHeader(string context)
    {
        lock (syncRoot)
        {
            // Header lines bypass WriteLine, so they are not added to currentSize and never
            // trigger a roll-over.
            writer.WriteLine();
            writer.WriteLine();
            writer.WriteLine(ResourceStrings.ht(1462230922), DateTime.Now.ToString(ResourceStrings.ht(1462230952)));
            writer.WriteLine();
            writer.WriteLine(ResourceStrings.ht(1462231017), context);
            writer.WriteLine(ResourceStrings.ht(1462231030), Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            writer.WriteLine(ResourceStrings.ht(1462230998), Environment.CurrentDirectory);
            writer.WriteLine(ResourceStrings.ht(1462230837), Environment.OSVersion);
            writer.WriteLine(ResourceStrings.ht(1462230787), Environment.Version);
            writer.WriteLine();
        }
    }

    /// <summary>
    /// Creates or gets already existing SmartTraceSource object based on sourceName.
    /// </summary>
    /// <param name="sourceName"></param>
    /// <returns></returns>
    public SmartTraceSource GetSource(string sourceName)
    {
        lock (syncRoot)
        {
            // Sources are cached per name, so repeated calls with the same name return the same
            // instance.
            if (!sources.ContainsKey(sourceName))
                sources.Add(sourceName, new SmartTraceSource(sourceName, SourceLevels.Off, userContext));

            return sources[sourceName];
        }
    }

    /// <summary>
    /// Work down by this method is time/cpu consuming and is done in separate thread so 
    /// we can flush logs earlier.
    /// </summary>
    /// <param name="ignored">Ignored.</param>
    private void ManageLogFilesInternal(object ignored)
    {
        // this method is triggered on every file roll over and performs 2 things:
        // it checks total space taken by files in directory
        // and it checks time of the oldest files in the folder

        if (maxMemAge == TimeSpan.MaxValue && maxDiskSize == int.MaxValue) return;     // quick escape

        try
        {

            // get all log files
            string[] files = Directory.GetFiles(logDirectory);
            // The directory is listed once; both passes work from this snapshot, so archives
            // created by the first pass are not seen by the second until the next run.
            IEnumerable<string> allFiles = files;

            #region first-deal with in-memory file size limit
            IEnumerable<FileEntry<DateTime, long, string>> filesToReduceSize;
            {
                // The filter matches every file whose name starts with baseName and whose
                // extension ends with the log extension, so rolled-over, numbered and current
                // files all qualify, newest first.
                var inMem = allFiles
                        .Where(f =>
                        {
                            if (Path.GetFileName(f).StartsWith(baseName))
                                return Path.GetExtension(f).EndsWith(extension);
                            else
                                return false;
                        })
                        .OrderByDescending(File.GetLastWriteTime);
                var inMemWithSize = inMem.Select(f => new FileEntry<DateTime, long, string>(File.GetLastWriteTime(f), new FileInfo(f).Length, f));

                // the two newest files are always kept
                filesToReduceSize = inMemWithSize.Skip(2);

                long totalMemFileSize = 0;
                // generate archive name
                string directory = string.Format(ResourceStrings.ht(1462230891), baseName, DateTime.Now.ToString(ResourceStrings.ht(1462230909)));
                string directoryPath = Path.Combine(logDirectory, directory);

                foreach (FileEntry<DateTime, long, string> fileInfo in filesToReduceSize)
                {
                    try
                    {
                        // add size of this file
                        totalMemFileSize += fileInfo.GetSize();

                        // within the limits the file is kept as it is
                        if (totalMemFileSize <= maxDiskSize && (DateTime.Now - fileInfo.GetTime()) < maxMemAge)
                            continue;

                        ZipFile zip = new ZipFile(directoryPath);
                        try
                        {
                            zip.AddFile(fileInfo.GetPath(), ResourceStrings.ht(1462229248));
                            zip.Save( );

                            try
                            {
                                File.Delete(fileInfo.GetPath( ));
                            }
                            catch (Exception)
                            {
                                // The file is removed from the zip only if it still exists, so a
                                // log is never kept both loose and archived.
                                if (File.Exists(fileInfo.GetPath()))
                                {
                                    // if we couldn't delete file from physical storage remove it from zip directory
                                    zip.RemoveEntry(Path.GetFileName(fileInfo.GetPath( )));
                                    zip.Save( );
                                }
                            }
                        }
                        finally
                        {
                            zip.Dispose();
                        }
                    }
                    catch
                    {
                        // dont do anything with not successfull files
                    }
                }
            }
            #endregion
            #region second-deal with disk file size limit
            {
                var onDisk = allFiles
                         .Where(f =>
                         {
                             if (Path.GetFileName(f).StartsWith(baseName))
                                 return Path.GetExtension(f) == ResourceStrings.ht(1462230855);
                             return false;
                         })
                         .OrderByDescending(File.GetLastWriteTime);
                var onDiskWithSize = onDisk.Select(f => new FileEntry<DateTime, long, string>(File.GetLastWriteTime(f), new FileInfo(f).Length, f));

                // adjust total size of the folder by erasing old files
                long totalFilesSize = 0;

                foreach (var fileInfo in onDiskWithSize)
                {
                    try
                    {
                        totalFilesSize += fileInfo.GetSize();

                        // ok, because of size constrains we can still afford this file
                        if (totalFilesSize <= maxDiskSize && (DateTime.Now - fileInfo.GetTime()) < maxDiskAge)
                            continue;

                        File.Delete(fileInfo.GetPath());
                    }
                    catch
                    {
                        // ignore exception
                    }
                }
            }
            #endregion
        }
        catch
        {
            // ignore exceptions
        }
    }
}
