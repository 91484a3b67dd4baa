/*
 * Exercises BrarimexSocketServer and BrarimexSocketClient over loopback. Each test instance starts
 * a server on a free port with an echo handler that answers 500 with 501, then waits until the
 * port listens. The tests cover a request and response round trip and the raw frame the server
 * sends back to acknowledge a frame. They also cover the report and removal of a connection the
 * client drops. UiThread.Ensure runs before anything here touches the event bus.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarimex.Communications;
using Brarimex.IO;
using Brarimex.Messaging;
using Xunit;

namespace Brarimex.Tests
{
    public class SocketTests : IDisposable
    {
        private const uint Request = 500, Reply = 501;

        /// <summary>
        /// Payload for both directions: one string, written and read in the same order through the
        /// Brarimex binary writer and reader.
        /// </summary>
        public class Text : IBinaryReadWrite
        {
            public string Value = "";
            public void Read(BrarimexBinaryReader reader) { Value = reader.ReadString(); }
            public void Write(BrarimexBinaryWriter writer) { writer.Write(Value); }
        }

        private readonly int m_port;
        private readonly BrarimexSocketServer m_server;

        public SocketTests()
        {
            UiThread.Ensure();
            // FreePort gives a port that was free a moment ago. The server binds it on its own
            // thread, hence the WaitForListener call below before any test connects.
            m_port = UiThread.FreePort();
            m_server = new BrarimexSocketServer(m_port);
            // Echo server: answers each Request with Reply carrying the text upper-cased.
            m_server.ReceivedMessage += (sender, e) =>
            {
                ReceivedMessageEventArgs args = (ReceivedMessageEventArgs)e;
                if (args.CommandID == Request)
                {
                    Text text = new Text();
                    text.Read(new BrarimexBinaryReader(new MemoryStream(args.Data), false));
                    ((BrarimexSocketClient)args.Client).SendMessage(Reply, new Text { Value = text.Value.ToUpper() });
                }
            };
            UiThread.WaitForListener(m_port);
        }

        public void Dispose()
        {
            m_server.Shutdown();
            foreach (ISocketClient client in m_server.GetConnections())
                client.Disconnect(null);
        }

        [Fact]
        public void ClientAndServerExchangeAMessage()
        {
            BrarimexSocketClient client = new BrarimexSocketClient("127.0.0.1", m_port);
            client.Connect();
            try
            {
                Assert.True(client.IsConnected());
                byte[] data = null;
                // The call waits up to 5000 ms for a message with id Reply, and its payload comes
                // back through data, which starts as null.
                Assert.True(client.SendMessageAndGetResponse(Request, new Text { Value = "abc" }, Reply, 5000, ref data));
                Text reply = new Text();
                reply.Read(new BrarimexBinaryReader(new MemoryStream(data), false));
                Assert.Equal("ABC", reply.Value);
            }
            finally
            {
                client.Disconnect(null);
            }
        }

        [Fact]
        public void ServerAcknowledgesEachFrame()
        {
            using (TcpClient raw = new TcpClient())
            {
                raw.Connect(IPAddress.Loopback, m_port);
                raw.ReceiveTimeout = 5000;
                // STX, numBytesToFollow (7, no payload), checksum, sequence, message id 0x1234, ETX
                byte[] frame = { 2, 7, 0, 0, 0, 0, 1, 0x34, 0x12, 0, 0, 3 };
                raw.GetStream().Write(frame, 0, frame.Length);

                byte[] ack = new byte[16];
                int read = 0;
                // TCP may deliver the 16 bytes in pieces, so reading loops until all have arrived.
                // ReceiveTimeout makes a stalled Read throw rather than block.
                while (read < ack.Length)
                    read += raw.GetStream().Read(ack, read, ack.Length - read);

                Assert.Equal(2, ack[0]);
                // The same layout as the request: length 11 counts bytes 5 through 15, that is
                // checksum, sequence, message id, acknowledged id and ETX.
                Assert.Equal(11u, BitConverter.ToUInt32(ack, 1));
                Assert.Equal(1u, BitConverter.ToUInt32(ack, 7));         // AcknowledgeMsg
                Assert.Equal(0x1234u, BitConverter.ToUInt32(ack, 11));   // the id acknowledged
                Assert.Equal(3, ack[15]);
            }
        }

        [Fact]
        public void DroppedConnectionIsReportedAndForgotten()
        {
            object sink = new object();
            BrarimexSocketClient client = new BrarimexSocketClient("127.0.0.1", m_port);
            using (ManualResetEvent dropped = new ManualResetEvent(false))
            {
                // The handler is registered against sink, which the finally block uses to remove
                // it again.
                EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), sink, e =>
                {
                    // An event for the client object itself is ignored; only one for another
                    // client, the server's side of this connection, sets the signal.
                    if (((ClientDisconnectedEvent)e).Client != client) dropped.Set();
                });
                try
                {
                    client.Connect();
                    // Waiting for one accepted connection first makes the later count of 0 mean
                    // this connection was removed, not that it never arrived.
                    Assert.True(UiThread.WaitFor(() => m_server.GetConnections().Count == 1, 5000));

                    client.Disconnect(null);

                    // The server side sees the drop, reports it and removes the connection.
                    Assert.True(dropped.WaitOne(5000), "drop not reported");
                    Assert.True(UiThread.WaitFor(() => m_server.GetConnections().Count == 0, 5000));
                }
                finally
                {
                    EventManager.UnSubscribeAll(sink);
                    EventManager.Unregister(sink);
                }
            }
        }
    }
}
