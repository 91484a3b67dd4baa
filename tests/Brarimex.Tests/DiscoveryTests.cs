/*
 * Checks that DiscoveryManager passes a request to its registered handler and returns the reply
 * with the awaited message id. EchoHandler takes the place of the network: SendMessage records its
 * arguments and fires a DiscoveryMessageEvent with the request id plus one and a Reply naming the
 * address it was asked. The second half runs two requests at once, one answered late, to check
 * that each caller gets the reply of the device it asked, not whichever reply arrives first.
 */
using System;
using System.Net;
using System.Threading;
using Brarimex.Discovery;
using Brarimex.IO;
using Brarimex.Messaging;
using Xunit;

namespace Brarimex.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Nothing is read or written; From is set only by EchoHandler so the test can tell replies
        /// apart.
        /// </summary>
        private class Reply : IBinaryReadWrite
        {
            public IPAddress From;
            public void Read(BrarimexBinaryReader reader) { }
            public void Write(BrarimexBinaryWriter writer) { }
        }

        // A handler that answers every message the way a device's reply comes back: as a
        // DiscoveryMessageEvent on the bus, with the next message id.
        private class EchoHandler : IDiscoveryHandler
        {
            public bool Started;
            public IPAddress LastAddress;
            public int LastMessageId;
            public IBinaryReadWrite LastMessage;
            // This device answers half a second late.
            public IPAddress SlowAddress;

            public void Startup() { Started = true; }
            public void Discover() { }
            public void Shutdown() { }
            public Type HandlerType { get { return typeof(EchoHandler); } }
            public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;

            public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
            {
                LastAddress = ipAddress;
                LastMessageId = messageId;
                LastMessage = message;
                // A request with id 1003 gives a reply with id 1004, the id the test passes as the
                // one to wait for.
                DiscoveryMessageEvent reply = new DiscoveryMessageEvent(messageId + 1, new Reply { From = ipAddress }, new IPEndPoint(ipAddress, 9));
                if (ipAddress.Equals(SlowAddress))
                    new Thread(() => { Thread.Sleep(500); EventManager.FireEvent(Guid.Empty, reply); }).Start();
                else
                    EventManager.FireEvent(Guid.Empty, reply);
            }
        }

        [Fact]
        public void ManagerPassesMessagesToItsHandlerAndGetsTheReply()
        {
            UiThread.Ensure();
            DiscoveryManager.CreateInstance();
            // The manager may already hold an EchoHandler, so one is added only when none is
            // found.
            EchoHandler handler = (EchoHandler)DiscoveryManager.Current.FindHandler(typeof(EchoHandler));
            if (handler == null)
            {
                handler = new EchoHandler();
                DiscoveryManager.Current.AddHandler(handler);
            }
            // The test expects AddHandler to call Startup on the handler it registers.
            Assert.True(handler.Started);

            Reply request = new Reply();
            IBinaryReadWrite response;
            Assert.True(DiscoveryManager.Current.SendMessageAndGetResponse(IPAddress.Loopback, 1003, request, 5000, 1004, out response));
            Assert.Equal(IPAddress.Loopback, handler.LastAddress);
            Assert.Equal(1003, handler.LastMessageId);
            Assert.Same(request, handler.LastMessage);
            Assert.IsType<Reply>(response);

            // Two callers at once: each gets the reply of the device it asked.
            handler.SlowAddress = IPAddress.Parse("127.0.0.2");
            IPAddress fastAddress = IPAddress.Parse("127.0.0.3");
            IBinaryReadWrite slowReply = null, fastReply;
            Thread first = new Thread(() => DiscoveryManager.Current.SendMessageAndGetResponse(handler.SlowAddress, 1003, request, 5000, 1004, out slowReply));
            first.Start();
            // Lets the slow request start waiting first, so the fast reply arrives while both are
            // pending and the slow one comes 500 ms later.
            Thread.Sleep(100);
            Assert.True(DiscoveryManager.Current.SendMessageAndGetResponse(fastAddress, 1003, request, 5000, 1004, out fastReply));
            first.Join();
            Assert.Equal(handler.SlowAddress, ((Reply)slowReply).From);
            Assert.Equal(fastAddress, ((Reply)fastReply).From);
        }
    }
}
