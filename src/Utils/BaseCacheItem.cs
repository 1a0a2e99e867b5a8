/*
 * Lazily caches what a retrieval delegate returns and refetches it when the value is null or older
 * than a delay, 60 s by default. Reads of Value run under a lock. If a refetch fails with
 * InvalidOperationException or SoapException, the previous value is kept when there is one.
 */
using System;
using System.Web.Services.Protocols;

namespace Utils
{
    public class BaseCacheItem<T> : ICachedItem<T> where T : class
    {
        // PRIVATE
        private DateTime lastTimeUpdated = DateTime.MinValue;
        private readonly long cacheUpdateDelayMs = 60 * 1000;
        private readonly TimeSpan cacheUpdateDelay;
        private readonly bool updateCache;
        private T cache;

        private readonly GetItemDelegate retrieveDelegate;
        private readonly object locker = new object();

        public BaseCacheItem(GetItemDelegate retrieveDelegate)
        {
            this.retrieveDelegate = retrieveDelegate;
            cacheUpdateDelay = TimeSpan.FromMilliseconds(cacheUpdateDelayMs);
            updateCache = cacheUpdateDelayMs != long.MaxValue;
        }

        public BaseCacheItem(long cacheUpdateDelayMs, GetItemDelegate retrieveDelegate)
            : this(retrieveDelegate)
        {
            // Passing long.MaxValue turns off expiry: the 60 s delay set by the chained
            // constructor stays but is ignored, so refetches happen only while the cache is null.
            this.cacheUpdateDelayMs = cacheUpdateDelayMs;
            updateCache = cacheUpdateDelayMs != long.MaxValue;
            if (updateCache)
                cacheUpdateDelay = TimeSpan.FromMilliseconds(cacheUpdateDelayMs);
        }

        // PUBLIC
        public T Value
        {
            get
            {
                lock (locker)
                {
                    // Example with the default 60000 ms: after an update at time t, a read at t+30
                    // s returns the cached value and a read at t+61 s refetches; a null result is
                    // refetched on every read.
                    if (cache == null || (updateCache && DateTime.Now > lastTimeUpdated + cacheUpdateDelay))
                        updateCacheFromSource();
                    return cache;
                }
            }
        }

        public void ClearCache()
        {
            cache = default(T);
        }

        private void updateCacheFromSource()
        {
            // Stamped before the call, so a failed fetch that keeps an old value still waits a
            // full delay before the next try.
            lastTimeUpdated = DateTime.Now;
            try
            {
                cache = retrieveDelegate.Invoke();
            }
            catch (InvalidOperationException)
            {
                if (cache == null)
                    throw;
            }
            catch (SoapException)
            {
                if (cache == null)
                    throw;
            }
        }

        public void ForceRefresh()
        {
            updateCacheFromSource();
        }

        public delegate T GetItemDelegate();
    }
}
