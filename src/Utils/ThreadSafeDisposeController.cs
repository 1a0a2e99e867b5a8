using System;

namespace Utils
{
    /// <summary>
    /// Udržuje flag zda disposing proběhl, s zajištěním thred-safety
    /// </summary>
    public class ThreadSafeDisposeController
    {
        private readonly Object dataLock = new object();
        /// <summary>
        /// Starts as true; the first CheckFirstTime call flips it for good, and there is no reset.
        /// </summary>
        private bool isFirstTime = true;

        /// <summary>
        /// Kontroluje zda se jedná o první provedení Disposing bloku. Je-li true je
        /// automaticky příznak nastaven tak, aby při příštím volání vrátil false.
        /// Kromě toho je zaručena thread-safe sekvence vyhodnocení příznaku.
        /// </summary>
        public bool CheckFirstTime()
        {
            // The check and the set happen under one lock, so with concurrent Dispose calls
            // exactly one caller gets true.
            lock (dataLock)
            {
                if (!isFirstTime)
                    return false;
                else
                {
                    isFirstTime = false;
                    return true;
                }
            }
        }

    }
}
