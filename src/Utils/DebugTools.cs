/*
 * Console timing helpers and a DEBUG-only fault injector that throws IOException.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Utils
{
    public static class DebugTools
    {
        /// <summary>
        /// Calls vanish from builds without DEBUG; otherwise a draw above 0.1 throws, so roughly
        /// nine calls in ten throw.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ThrowIoExceptionRandomly()
        {
            var randomVal = _r.NextDouble();
            if (randomVal > 0.1)
            {
                throw new IOException();
            }
        }
        public static  void ReportActionOnConsole(Action action, string actionName)
        {
            Console.WriteLine("[Actions][{0}] {1}", DateTime.Now.ToString("HH:mm:ss"), actionName);
            // If the action throws, the exception propagates and the closing line with the elapsed
            // milliseconds is not written.
            var sw = new Stopwatch();
            sw.Start();
            action();
            sw.Stop();
            Console.WriteLine("[Actions][{0}] {1} in {2}ms", DateTime.Now.ToString("HH:mm:ss"), actionName, sw.ElapsedMilliseconds);
        }
        public static T ReportActionOnConsole<T>(Func<T> action, string actionName)
        {
            // Same as the void form, but returns the action's result after logging.
            Console.WriteLine("[Actions][{0}] {1}", DateTime.Now.ToString("HH:mm:ss"), actionName);
            var sw = new Stopwatch();
            sw.Start();
            var res = action();
            sw.Stop();
            Console.WriteLine("[Actions][{0}] {1} in {2}ms", DateTime.Now.ToString("HH:mm:ss"), actionName, sw.ElapsedMilliseconds);
            return res;
        }
        private static readonly Random _r = new Random();
    }
}
