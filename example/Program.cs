/*
 * Runs the Logger and FileUtils calls in the order they depend on. Logger.Initialize sets the log
 * name and folder before any write. The log's path is then taken from Logger and zipped with the
 * Ionic engine, and the finished zip is read back as a stream to hash it.
 */
using System;
using System.IO;
using Utils;

/// <summary>
/// Writes a log into the folder given on the command line, zips the log and prints the zip's MD5.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono Example.exe <folder>");
            // Exit code 2 marks a wrong argument count, and 0 marks a completed run.
            return 2;
        }
        string folder = Path.GetFullPath(args[0]);
        Logger.Initialize("example.log", folder);
        Logger.WriteText("Example started in {0}", folder);
        try
        {
            // Thrown and caught at once, so that WriteException gets a real exception with a stack
            // trace.
            throw new InvalidOperationException("example failure");
        }
        catch (InvalidOperationException e)
        {
            Logger.WriteException(e);
        }

        string log = Logger.GetFileName();
        string zip = Path.Combine(folder, "example.zip");
        FileUtils.CompressSingleZip(FileUtils.ZipEngine.Ionic, zip, log);
        using (var stream = File.OpenRead(zip))
        {
            Console.WriteLine("log: " + log);
            Console.WriteLine("zip: " + zip);
            Console.WriteLine("md5: " + FileUtils.CalculateHashSum(stream));
        }
        return 0;
    }
}
