using System;

using System.Text;
using System.Threading;

namespace Utils.Chronic
{
    /// <summary>
    /// Třída, která má na starost správné volání služebníků ihned po registraci
    /// nového služebníka (je vnímána i synchronizace s přístupem k ConnectionType
    /// z jiných vláken a asynchronní testy).
    /// </summary>
    public class ChronMaster
    {
        /// <summary>
        /// Never assigned, so the thread priority is the enum default.
        /// </summary>
        static ThreadPriority queueThreadPriority;
        private Thread queueThread;
        private bool isStarted;
        private readonly ServantsCatalog servantsCatalog = new ServantsCatalog();
        private readonly object threadLock = new object();
        private readonly object propertyLockObject = new object();
        private readonly object sleepLock = new object();

        public ChronMaster()
        {
        }

        static ChronMaster()
        {
        }
        // PROPERTIES
        /// <summary>
        /// Indikuje, zda je zahájeno periodické obsluhování služebníků.
        /// </summary>
        public bool IsStarted
        {
            get { return isStarted; }
        }

        // PRIVATE METHODS
        private void setIsStarted(bool isStarted)
        {
            this.isStarted = isStarted;
        }

        /// <summary>
        /// Serving loop on the background thread; it runs until Stop clears the started flag.
        /// </summary>
        private void ServeMeServants()
        {
            while (IsStarted)
            {
                // Vyrazeni vsech servantu
                servantsCatalog.ExcludeServants();

                // A value of zero or less means a test is due now; otherwise it is the wait in
                // milliseconds.
                double timeToTest = servantsCatalog.GetFirstTimeToTest();
                if (timeToTest <= 0)
                {
                    // Iterates a copy so servants can be registered or unregistered while serving.
                    foreach (ChronServant servant in servantsCatalog.getCopyOfServantsCollection())
                    {
                        if (servant.CanWorkInCurrentState(CurrentConnectionType))
                            servant.ServeExclusiveWithWaiting();
                    }
                }
                else
                    lock (sleepLock)
                        // Checked again under sleepLock, so a registration, a change of state or a
                        // Stop made since the check above is seen here or pulses this wait.
                        if (IsStarted && (timeToTest = servantsCatalog.GetFirstTimeToTest()) > 0)
                            Monitor.Wait(sleepLock, TimeSpan.FromMilliseconds(timeToTest));
            }
            // Runs after the loop exits, registering a test time and waking any waiters.
            timeoutSleepingThread();
        }


        // METHODS
        /// <summary>
        /// Zahájí periodické obsluhování služebníků.
        /// </summary>
        public void Start()
        {
            lock (threadLock)
            {
                // Throws only when a live serving thread exists; after a stop or a dead thread a
                // new thread is created.
                if (IsStarted && queueThread != null && queueThread.IsAlive)
                    throw new InvalidOperationException(this.GetType().Name + ResourceStrings.GetString(1462224436));

                queueThread = new Thread(ServeMeServants);
                queueThread.IsBackground = true;
                queueThread.Name = ResourceStrings.GetString(1462224400);
                queueThread.Priority = queueThreadPriority;

                // The flag is set before Start, so the loop does not exit on its first check.
                setIsStarted(true);
                queueThread.Start();
            }
        }

        /// <summary>
        /// Registers the current time to test and wakes the serving thread.
        /// </summary>
        private void timeoutSleepingThread()
        {
            servantsCatalog.RegisterCurrentTimeToTest();
            lock (sleepLock)
                Monitor.Pulse(sleepLock); // Different threads.
        }

        /// <summary>
        /// Zastaví služebníky.
        /// </summary>
        public void Stop()
        {
			stop(true);
        }

        private void stop(bool waitForEverything)
        {
			Logger.WriteText("Stopping the ChronMaster...");

			// Synchronize whole operation.
			lock (threadLock)
			{
				// Skip all operations if not started or dead.
				if (!IsStarted || queueThread == null || !queueThread.IsAlive)
					return;

				// Stop serving and stimulate thread.
				lock (sleepLock)
				{
					// Clearing the flag and pulsing under sleepLock keeps the thread from missing
					// the wake-up between its check and its wait.
					setIsStarted(false);
					Monitor.Pulse(sleepLock);
				}

				// If alive, wait for the thread to really end.
				if (queueThread.IsAlive)
					if (waitForEverything)
						queueThread.Join();
			}
			// Logged even when the early return above skipped the stop.
			Logger.WriteText("The ChronMaster has been stopped.");
		}

        /// <summary>
        /// Registruje specifikovaného služebníka. 
        /// </summary>
        /// <param name="servant">Registrovaný služebník.</param>
        public void RegisterServant(ChronServant servant)
        {
            // Pulse so the sleeping thread recomputes its wait with the new servant included.
            servantsCatalog.RegisterServant(servant);
            lock (sleepLock)
                Monitor.Pulse(sleepLock);
        }

        /// <summary>
        /// Odregistruje specifikovaného služebníka.
        /// </summary>
        /// <param name="servant">Odregistrovaný služebník.</param>
        public void UnregisterServant(ChronServant servant)
        {
            servantsCatalog.UnregisterServant(servant);
            lock (sleepLock)
                Monitor.Pulse(sleepLock);
        }

        /// <summary>
        /// Typ aktuálního připojení.
        /// </summary>
        public ChronType CurrentConnectionType
        {
            get
            {
                lock (propertyLockObject)
                    return servantsCatalog.GetCurrentConnectionType();
            }
            set
            {
				lock (propertyLockObject)
					if (servantsCatalog.GetCurrentConnectionType() != value)
					{
						// Pulse only on an actual change, so servants restricted by state are
						// reconsidered promptly.
						servantsCatalog.SetCurrentConnectionType(value);
						lock (sleepLock)
							Monitor.Pulse(sleepLock);
					}
            }
        }

        /// <summary>
        /// Odpoví na připojení či ukončení připojení.
        /// </summary>
        /// <param name="connected">true pro připojení, false pro ukončení.</param>
        public void RespondToConnectionChanged(bool connected)
        {
            CurrentConnectionType = connected ? ChronType.Connected : ChronType.Disconnected;
        }
    }
}
