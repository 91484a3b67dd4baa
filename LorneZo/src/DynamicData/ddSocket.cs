using System;
using System.Linq;
using System.Net;
using System.Threading;
using Brarimex.Communications;
using Brarimex.Messaging;

namespace LorneZo.DynamicData
{
    /// <summary>
    /// This class manages the sending and receiving of DD command messages.
    /// </summary>
    public class ddSocket : IDisposable, IDDProxy
    {
        private ddSocketClient _client;
        private IddConfig _config;
        private bool _disposed = false;

        /// <summary>
        /// Gets the index of the line where the client is connected.
        /// </summary>
        public int LineIndex { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ddSocket"/> class.
        /// </summary>
        /// <param name="config">The DD settings.</param>
        public ddSocket(string serverIpAddress, int lineIndex, IddConfig config)
        {
            _config = config;
            _client = new ddSocketClient(_config.PortAscii + lineIndex, serverIpAddress, _config);
            _client.ReceivedMessage += new EventHandler<EventArgs>(OnReceivedMessage);
            _client.SentMessage += new EventHandler<EventArgs>(OnSentMessage);
            _client.ReaderThreadPriority = ThreadPriority.AboveNormal;
            _client.WriterThreadPriority = ThreadPriority.AboveNormal;
            EventManager.Register(this);
            // The subscription uses Guid.Empty, so disconnects of every client arrive here;
            // OnClientDiconnected filters them by reference.
            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
            LineIndex = lineIndex;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ddSocket"/> class.
        /// </summary>
        /// <param name="client">The already established  message client.</param>
        /// <param name="config">The DD settings.</param>
        public ddSocket(ddSocketClient client, IddConfig config)
        {
            _config = config;
            _client = client;
            _client.ReceivedMessage += new EventHandler<EventArgs>(OnReceivedMessage);
            _client.SentMessage += new EventHandler<EventArgs>(OnSentMessage);
            _client.ReaderThreadPriority = ThreadPriority.AboveNormal;
            _client.WriterThreadPriority = ThreadPriority.AboveNormal;
            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
            LineIndex = Port - _config.PortAscii;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="ddSocket"/> is reclaimed by garbage collection.
        /// </summary>
        ~ddSocket()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ddSocket"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // Managed objects are touched only on the Dispose path, because during finalization
            // they may already have been finalized.
            if (disposing)
            {
                _client.ReceivedMessage -= OnReceivedMessage;
                _client.Dispose();
                EventManager.Unregister(this);
            }

            // The flag is also set on the finalizer path, so any later call throws
            // ObjectDisposedException.
            _disposed = true;
        }

        /// <summary>
        /// Attempts to connect to the server.
        /// </summary>
        /// <returns>
        /// True if the socket is connected.
        /// </returns>
        public bool Connect()
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            // Connect is skipped when a connection is already up. The result reflects the state
            // after the attempt, so it is false if connecting failed.
            if (!_client.IsConnected())
                _client.Connect();

            return _client.IsConnected();
        }

        /// <summary>
        /// Determines whether the socket is connected.
        /// </summary>
        /// <returns>
        /// True if the socket is connected.
        /// </returns>
        public bool IsConnected()
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            return _client.IsConnected();
        }

        /// <summary>
        /// Called when a message is received.
        /// </summary>
        /// <param name="sender">The reader thread that parsed the message.</param>
        /// <param name="e">The message.</param>
        public void OnReceivedMessage(object sender, EventArgs e)
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            ddMessageEventArgs m = e as ddMessageEventArgs;
            // Received and sent messages are both reported as the same ddEvent type, with this
            // socket as the source.
            EventManager.FireEvent(Guid.Empty, new ddEvent(m.Command, this));
        }
        public void OnSentMessage(object sender, EventArgs e)
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            ddMessageEventArgs m = e as ddMessageEventArgs;
            EventManager.FireEvent(Guid.Empty, new ddEvent(m.Command, this));
        }
        private void OnClientDiconnected(object eventData)
        {
            // Only the disconnect of this socket's own client is acted on. Other sockets' clients
            // are ignored.
            if (((ClientDisconnectedEvent)eventData).Client == _client)
            {
                _client.Disconnect(null);
            }
        }

        /// <summary>
        /// Gets the IP endpoint for this socket (IP address and port)
        /// </summary>
        /// <value>The IP endpoint.</value>
        public IPEndPoint IPEndPoint
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(ToString());

                return _client.RemoteEndPoint;
            }
        }

        /// <summary>
        /// Gets the port number.
        /// </summary>
        /// <value>The port number.</value>
        public int Port
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(ToString());

                return _client.ServerPortNumber;
            }
        }

        /// <summary>
        /// Gets the encoding format.
        /// </summary>
        /// <value>The encoding format.</value>
        public LorneZo.SimpleGarvaren.ProtocolFormat Format
        {
            get
            {
                if (_disposed)
                    throw new ObjectDisposedException(ToString());

                // Always Xml, whatever the configuration holds.
                return LorneZo.SimpleGarvaren.ProtocolFormat.Xml;
            }
        }

        /// <summary>
        /// Gets the size of the buffer used to receive data on the socket.
        /// </summary>
        /// <value>The size of the buffer.</value>
        public int BufferSize
        {
            get
            {
                // 1 MiB (1024 × 1024 bytes). Unlike the other members, this does not check for
                // disposal.
                return 1048576;
            }
        }
 
        /// <summary>
        /// Sends the specified message.
        /// </summary>
        /// <param name="msg">The message.</param>
        public void SendMessage(IddCommand msg)
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            _client.SendMessage(msg);
        }

        /// <summary>
        /// Sends the message and gets the response.
        /// </summary>
        /// <param name="msg">The msg.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="responseId">The response id.</param>
        /// <param name="responseMsg">The response msg.</param>
        /// <returns></returns>
        public bool SendMessageAndGetResponse(IddCommand msg, int timeout, ddCommand responseId, out IddCommand responseMsg)
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            // The out parameter must be assigned before it is passed by ref to the client.
            responseMsg = null;
            bool success = false;
            // The client takes the expected reply command as a byte.
            if (_client.SendMessageAndGetResponse(msg, (byte)responseId, timeout, ref responseMsg))
                success = true;
            return success;
        }

        /// <summary>
        /// Sends the message and waits for an acknowledgement from the server.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns>
        /// True if the operation succeeded. False otherwise.
        /// </returns>
        public bool SendMessageAndGetAck(IddCommand msg, int timeout)
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            bool success = false;
            IddCommand responseMsg = null;
            // Success means an Ack arrived within the timeout. The Ack message itself is
            // discarded.
            if (_client.SendMessageAndGetResponse(msg, (byte)ddCommand.Acknowledge, timeout, ref responseMsg))
                success = true;
            return success;
        }

        /// <summary>
        /// Disconnects this socket.
        /// </summary>
        public void Disconnect()
        {
            if (_disposed)
                throw new ObjectDisposedException(ToString());

            _client.Disconnect( null );
        }
    }
}
