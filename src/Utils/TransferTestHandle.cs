/*
 * Writes timing lines to a caller-supplied StreamWriter. WriteLap writes the time since
 * construction or since the previous lap and restarts the lap clock, and Stop writes the total
 * time since construction. The writer is not flushed or closed here.
 */
using System.Diagnostics;
using System.IO;

namespace Utils
{
    /// <summary>
    /// Handle pro stopování času mezi položkami odpočítávání.
    /// </summary>
    public class TransferTestHandle
    {
        private readonly StreamWriter sw;
        private readonly Stopwatch swTotalTime;
        private readonly Stopwatch swLapTime;

        public TransferTestHandle(StreamWriter streamWriter)
        { 
            sw = streamWriter;
            swTotalTime = Stopwatch.StartNew(); 
            swLapTime = Stopwatch.StartNew(); 
        }

        public void WriteLong(long value)
        {
            sw.WriteLine(value);
        }


        public void WriteLap()
        {
            sw.WriteLine(swLapTime.Elapsed);
            swLapTime.Restart();
        }

        public void Stop()
        {
            swTotalTime.Stop();
            swLapTime.Stop();
            sw.WriteLine(swTotalTime.Elapsed);
        }
    }
}
