using System.Diagnostics;
using System.IO;

namespace Utils
{
    /// <summary>
    /// Handle pro stopování času mezi položkami odpočítávání.
    /// </summary>
    public class TransferTestHandle
    {
        /// <summary>
        /// The stream writer is stored but never closed here; its owner remains responsible for
        /// disposing it.
        /// </summary>
        private readonly StreamWriter sw;
        private readonly Stopwatch swTotalTime;
        private readonly Stopwatch swLapTime;

        public TransferTestHandle(StreamWriter streamWriter)
        { 
            sw = streamWriter;
            swTotalTime = new Stopwatch(); 
            swLapTime = new Stopwatch(); 
        }

        public void WriteLong(long value)
        {
        }


        public void WriteLap()
        {
        }

        public void Stop()
        {
        }
    }
}
