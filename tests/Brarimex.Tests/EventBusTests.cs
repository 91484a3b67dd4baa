/*
 * Checks EventManager delivery of an event fired off the test thread. A plain object subscriber is
 * handled on a thread that is neither the test thread nor the window thread. A Control subscriber
 * is handled on the window thread that UiThread provides. An exception in one handler call does
 * not block later events. Every test unsubscribes and unregisters its subscriber in a finally
 * block, so a failed assertion leaves no handler behind for the next test.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Brarimex.Messaging;
using Xunit;

namespace Brarimex.Tests
{
    public class EventBusTests
    {
        public class Ping
        {
            public string Text;
        }

        public EventBusTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            UiThread.Ensure();
        }

        /// <summary>
        /// Subscribes, fires one Ping from a pool thread, waits up to five seconds and returns the
        /// handler's managed thread id.
        /// </summary>
        private static int Deliver(object subscriber, Guid source)
        {
            int handlerThread = -1;
            string received = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                EventManager.Subscribe(Guid.Empty, typeof(Ping), subscriber, e =>
                {
                    received = ((Ping)e).Text;
                    handlerThread = Thread.CurrentThread.ManagedThreadId;
                    done.Set();
                });
                try
                {
                    // Fired from a worker thread, as devices and sockets do.
                    ThreadPool.QueueUserWorkItem(_ => EventManager.FireEvent(source, new Ping { Text = "hello" }));
                    // A timeout fails here, before the finally block removes the subscription.
                    Assert.True(done.WaitOne(5000), "event not delivered");
                }
                finally
                {
                    EventManager.UnSubscribeAll(subscriber);
                    EventManager.Unregister(subscriber);
                }
            }
            // This is read after the wait. The handler assigns the text before calling done.Set,
            // so the text is in place once WaitOne returns true.
            Assert.Equal("hello", received);
            return handlerThread;
        }

        [Fact]
        public void DeliversToSubscriberOnItsWorkerThread()
        {
            int thread = Deliver(new object(), Guid.NewGuid());
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
            Assert.NotEqual(UiThread.ManagedThreadId, thread);
        }

        [Fact]
        public void DeliversToControlOnTheWindowThread()
        {
            using (Control control = new Control())
            {
                Assert.Equal(UiThread.ManagedThreadId, Deliver(control, Guid.Empty));
            }
        }

        [Fact]
        public void AHandlerThatThrowsDoesNotStopLaterEvents()
        {
            object subscriber = new object();
            int calls = 0;
            using (ManualResetEvent second = new ManualResetEvent(false))
            {
                EventManager.Subscribe(Guid.Empty, typeof(Ping), subscriber, e =>
                {
                    // Interlocked is used because the handler may run on a thread other than the
                    // one firing the events. The first call throws; only the second sets the
                    // event.
                    if (Interlocked.Increment(ref calls) == 1)
                        throw new InvalidOperationException("first event fails");
                    second.Set();
                });
                try
                {
                    EventManager.FireEvent(Guid.NewGuid(), new Ping { Text = "one" });
                    EventManager.FireEvent(Guid.NewGuid(), new Ping { Text = "two" });
                    Assert.True(second.WaitOne(5000), "event after a failing handler not delivered");
                }
                finally
                {
                    EventManager.UnSubscribeAll(subscriber);
                    EventManager.Unregister(subscriber);
                }
            }
        }
    }
}
