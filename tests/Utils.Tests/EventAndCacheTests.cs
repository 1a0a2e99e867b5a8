/*
 * Checks ThreadSafeEventWrapper, ThreadSafeDisposeController and BaseCacheItem. It covers the
 * wrapper's handling of a remote subscriber that throws SocketException, and the cache's expiry,
 * clearing and refresh when the loader fails.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Utils.Tests
{
    public class EventAndCacheTests
    {
        private sealed class Remote : MarshalByRefObject
        {
            public int Calls;

            public void Unreachable(object sender, EventArgs e)
            {
                Calls++;
                // Throws on every call, so a second call would show that the wrapper kept the
                // handler.
                throw new SocketException();
            }
        }

        [Fact]
        public void EventWrapperRaisesAddedHandlersOnly()
        {
            var wrapper = new ThreadSafeEventWrapper<EventArgs>();
            int first = 0, second = 0;
            EventHandler<EventArgs> a = (s, e) => first++, b = (s, e) => second++;
            wrapper.AddHandler(a);
            wrapper.AddHandler(b);
            wrapper.Raise(this, EventArgs.Empty);
            wrapper.RemoveHandler(a);
            // After a is removed, this raise reaches only b, which gives first 1 and second 2.
            wrapper.Raise(this, EventArgs.Empty);

            Assert.Equal(1, first);
            Assert.Equal(2, second);
        }

        [Fact]
        public void UnreachableRemoteHandlerIsDroppedAndLogged()
        {
            Assert.NotNull(TestLog.Path);
            var wrapper = new ThreadSafeEventWrapper<EventArgs>();
            var remote = new Remote();
            wrapper.AddHandler(remote.Unreachable);
            wrapper.Raise(this, EventArgs.Empty);
            // There are two raises but only one call, so the handler must be dropped after its
            // first SocketException.
            wrapper.Raise(this, EventArgs.Empty);

            Assert.Equal(1, remote.Calls);
            Assert.Contains("System.Net.Sockets.SocketException", TestLog.Read(TestLog.Path));
        }

        [Fact]
        public void DisposeControllerGivesTrueOnce()
        {
            var controller = new ThreadSafeDisposeController();
            Assert.True(controller.CheckFirstTime());
            Assert.False(controller.CheckFirstTime());
            Assert.False(controller.CheckFirstTime());
        }

        [Fact]
        public void CacheLoadsOnceAndReloadsAfterDelayOrClear()
        {
            int loads = 0;
            Exception failure = null;
            // The first argument is 100, and the test sleeps 150 ms to pass it. The loader counts
            // failed calls too, so loads keeps rising even when no value is returned.
            var item = new BaseCacheItem<string>(100, () =>
            {
                loads++;
                if (failure != null)
                    throw failure;
                return "v" + loads;
            });

            Assert.Equal("v1", item.Value);
            Assert.Equal("v1", item.Value);
            Thread.Sleep(150);
            Assert.Equal("v2", item.Value);
            item.ClearCache();
            Assert.Equal("v3", item.Value);

            failure = new InvalidOperationException();
            // With a loader that throws InvalidOperationException, ForceRefresh keeps the cached
            // v3 and does not throw. An ArgumentException, in contrast, reaches the caller.
            item.ForceRefresh();
            Assert.Equal("v3", item.Value);
            failure = new ArgumentException();
            Assert.Throws<ArgumentException>(() => item.ForceRefresh());
            // After ClearCache there is no cached value left to fall back on, so even
            // InvalidOperationException reaches the reader of Value.
            item.ClearCache();
            failure = new InvalidOperationException();
            Assert.Throws<InvalidOperationException>(() => item.Value);
        }
    }
}
