/*
 * Asks Windows to trim the current process's working set through a kernel32 call, and disposes the
 * Process object afterwards.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Utils
{
    public class MemoryUtils
    {
        [DllImport("kernel32.dll",
                SetLastError = true,
                CharSet = CharSet.Auto)]
        private static extern bool SetProcessWorkingSetSize(
        IntPtr procHandle,
        IntPtr min,
        IntPtr max);

        public static void ReleaseCurrProcWorkingSet()
        {
            using (Process proc = Process.GetCurrentProcess())
            {
                // Passing -1 as both minimum and maximum tells Windows to remove as many pages as
                // possible.
                SetProcessWorkingSetSize(proc.Handle, (IntPtr)(-1), (IntPtr)(-1));
            }
        }
    }
}
