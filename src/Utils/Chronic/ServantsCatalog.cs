using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Chronic
{
    /// <summary>
    /// Servants of a ChronMaster, the servants due in the current pass and the current connection
    /// type. Times are UTC, as ChronServant's are; every member may be called from any thread.
    /// </summary>
    internal class ServantsCatalog
    {
        private readonly object syncRoot = new object();
        private readonly List<ChronServant> servants = new List<ChronServant>();
        private List<ChronServant> servantsToServe = new List<ChronServant>();
        private ChronType currentConnectionType;
        private bool testNow;

        /// <summary>
        /// A servant is held once; registering it again does nothing.
        /// </summary>
        public void RegisterServant(ChronServant servant)
        {
            lock (syncRoot)
            {
                if (servants.Contains(servant))
                    return;
                servants.Add(servant);
            }
            servant.OnRegistered();
        }

        public void UnregisterServant(ChronServant servant)
        {
            lock (syncRoot)
            {
                if (!servants.Remove(servant))
                    return;
                servantsToServe.Remove(servant);
            }
            servant.OnUnregistered();
        }

        /// <summary>
        /// Opens a pass: leaves out the servants that are not due now or may not work in the
        /// current connection type.
        /// </summary>
        public void ExcludeServants()
        {
            lock (syncRoot)
            {
                DateTime now = DateTime.UtcNow;
                servantsToServe = servants.Where(s => s.CanWorkInCurrentState(currentConnectionType)
                    && s.millisecondsToNextLaunchFromDate(now) <= 0).ToList();
            }
        }

        /// <summary>
        /// Milliseconds until the earliest launch among the servants that may work in the current
        /// connection type, zero or less when one is due or a test was registered; at most
        /// int.MaxValue.
        /// </summary>
        public double GetFirstTimeToTest()
        {
            lock (syncRoot)
            {
                DateTime now = DateTime.UtcNow;
                double first = int.MaxValue;
                foreach (ChronServant servant in servants)
                    if (servant.CanWorkInCurrentState(currentConnectionType))
                        first = Math.Min(first, servant.millisecondsToNextLaunchFromDate(now));
                if (testNow)
                {
                    testNow = false;
                    first = Math.Min(first, 0);
                }
                return first;
            }
        }

        /// <summary>
        /// A copy of the servants left in by the last ExcludeServants.
        /// </summary>
        public List<ChronServant> getCopyOfServantsCollection()
        {
            lock (syncRoot)
                return new List<ChronServant>(servantsToServe);
        }

        /// <summary>
        /// Makes now a time to test, so the next GetFirstTimeToTest gives zero.
        /// </summary>
        public void RegisterCurrentTimeToTest()
        {
            lock (syncRoot)
                testNow = true;
        }

        public ChronType GetCurrentConnectionType()
        {
            lock (syncRoot)
                return currentConnectionType;
        }

        public void SetCurrentConnectionType(ChronType type)
        {
            lock (syncRoot)
                currentConnectionType = type;
        }
    }
}
