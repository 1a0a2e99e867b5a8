/*
 * Writes trace output as binary SessionRecords to a RotatingStream whose files are built by a
 * CompressedStream factory, and converts such logs back to text. Each Write, WriteLine, TraceEvent
 * and TraceTransfer call builds one record holding time, activity id, related activity id, process
 * name, managed thread id, machine name, message, event type and source, then writes it straight
 * to the stream. Process and machine names are read once per listener. The stream obtainer is
 * static, so all listeners share it. DecodeFile reads records back until the log ends.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Threading;

namespace Welvetix.SmartTracing
{
    public class SmartTraceListener : TraceListener
    {
        private readonly Stream stream;
        private readonly string processName;
        private readonly string machineName;
        /// <summary>
        /// Created by the first listener constructed and reused by every later one, whatever its
        /// path.
        /// </summary>
        private static StreamObtainer streamObtainer;

        public SmartTraceListener(string filePath)
        {
            processName = Process.GetCurrentProcess().ProcessName;
            machineName = Process.GetCurrentProcess().MachineName;
            if (streamObtainer == null)
                streamObtainer = new StreamObtainer(fileName => new CompressedStream(fileName, 1048576));
            // filePath must have an extension: 'logs/app.trc' gives directory 'logs', name 'app'
            // and extension 'trc', while a path with no extension makes Substring(1) throw
            // ArgumentOutOfRangeException.
            stream = new RotatingStream(streamObtainer, 5, 50, TimeSpan.FromDays(7),
                Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath), Path.GetExtension(filePath).Substring(1));
        }

        public override void Write(string message)
        {
            // Write and WriteLine produce identical records: no line break is added, the type is
            // Information, the source is empty and the related activity id is Guid.Empty, stamped
            // with local DateTime.Now.
            var now = DateTime.Now;
            var lineToWrite = new SessionRecord(now, Trace.CorrelationManager.ActivityId, Guid.Empty, processName, Thread.CurrentThread.ManagedThreadId, machineName, message, (int)TraceEventType.Information, string.Empty);
            lineToWrite.WriteTo(stream);
        }

        public override void WriteLine(string message)
        {
            var now = DateTime.Now;
            var lineToWrite = new SessionRecord(now, Trace.CorrelationManager.ActivityId, Guid.Empty, processName, Thread.CurrentThread.ManagedThreadId, machineName, message, (int)TraceEventType.Information, string.Empty);
            lineToWrite.WriteTo(stream);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // TraceEventCache.DateTime is UTC, whereas Write and WriteLine stamp local time, so
            // decoded times of the two kinds differ by the UTC offset.
            var now = eventCache.DateTime;
            var lineToWrite = new SessionRecord(now, Trace.CorrelationManager.ActivityId, Guid.Empty, processName, Thread.CurrentThread.ManagedThreadId, machineName, message, (int)eventType, source);
            lineToWrite.WriteTo(stream);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            var now = eventCache.DateTime;
            // The message is formatted here, so a malformed format or too few args throws
            // FormatException back to the tracing caller.
            var lineToWrite = new SessionRecord(now, Trace.CorrelationManager.ActivityId, Guid.Empty, processName, Thread.CurrentThread.ManagedThreadId, machineName, string.Format(format, args), (int)eventType, source);
            lineToWrite.WriteTo(stream);
        }

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
        {
            var now = eventCache.DateTime;
            // Transfers are stored with the Transfer event type and carry the related activity id
            // in the second Guid slot, which is Guid.Empty for every other record.
            var lineToWrite = new SessionRecord(now, Trace.CorrelationManager.ActivityId, relatedActivityId, processName, Thread.CurrentThread.ManagedThreadId, machineName, message, (int)TraceEventType.Transfer, source);
            lineToWrite.WriteTo(stream);
        }

        public override void Flush()
        {
            stream.Flush();
        }

        public override void Close()
        {
            stream.Flush();
            stream.Close();
        }

        /// <summary>
        /// Converts a binary log back to text, one block per record, until the end of the log.
        /// </summary>
        public static void DecodeFile(string inFile, string outFile)
        {
            // StreamWriter overwrites outFile and writes UTF-8.
            using (var br = new BinaryReader(File.OpenRead(inFile)))
            using (var outSW = new StreamWriter(outFile))
            {
                // The loop has no end-of-file test; the EndOfStreamException thrown at the end of
                // the log is the only exit.
                while (true)
                {
                    // Any other failure, such as a corrupt record or an output write error, reaches
                    // the caller; records written so far are kept.
                    try
                    {
                        // The reader is consumed before anything is printed, so a record cut short
                        // by the end of the log leaves no partial block.
                        var structuredInfo = new SessionRecord(br);
                        // Each record becomes a fixed sequence of resource strings, some used as
                        // format strings filled from the record's fields.
                        outSW.Write(ResourceStrings.GetString(1462224117));
                        outSW.Write(ResourceStrings.GetString(1462223876));
                        outSW.Write(ResourceStrings.GetString(1462224808));
                        outSW.Write(ResourceStrings.GetString(1462224821));
                        // An unknown event type prints as a plain integer.
                        outSW.Write(ResourceStrings.GetString(1462224792), Enum.ToObject(typeof(TraceEventType), structuredInfo.GetEventType()).ToString());
                        outSW.Write(ResourceStrings.GetString(1462224894));
                        outSW.Write(ResourceStrings.GetString(1462224839), structuredInfo.GetTime().ToString());
                        outSW.Write(ResourceStrings.GetString(1462224701), structuredInfo.GetDescription());
                        outSW.Write(ResourceStrings.GetString(1462224646), structuredInfo.GetId().ToString());
                        outSW.Write(ResourceStrings.GetString(1462224764), structuredInfo.GetName(), 0, structuredInfo.GetThreadId());
                        outSW.Write(ResourceStrings.GetString(1462224560));
                        outSW.Write(ResourceStrings.GetString(1462224515), structuredInfo.GetUser());
                        outSW.Write(ResourceStrings.GetString(1462224608));
                        outSW.Write(ResourceStrings.GetString(1462224624), structuredInfo.GetHost());
                        outSW.Write(ResourceStrings.GetString(1462224431));
                        // Flushed after each record, so the text of every complete record is
                        // written out even if a later one fails.
                        outSW.Flush();
                    }
                    catch (EndOfStreamException)
                    {
                        // Flushed and closed before leaving the loop; the enclosing using then
                        // disposes the already closed writer.
                        outSW.Flush();
                        outSW.Close();
                        break;
                    }
                }
            }
        }
    }
}
