using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarimex.Messaging;
using Brarimex.IO;
using Brarimex.Utilities;
using Brarimex.Threading;

namespace Brarimex.Communications
{
    #region BrarimexSocketClient Class

    /// <summary>
    /// TCP client for the framed protocol: a reader thread parses frames and a writer thread sends
    /// queued messages one at a time, waiting for an ACK after each.
    /// </summary>
    public class BrarimexSocketClient : ISocketClient
    {
        #region Constants

        /// <summary>
        /// Both the receive chunk size and the upper bound for one incoming frame's header plus
        /// data.
        /// </summary>
        private const int BUFFER_SIZE = 10 * 1024;
        /// <summary>
        /// The writer sends a keep-alive after this many milliseconds with no queued message.
        /// </summary>
        private const Int32 KEEP_ALIVE_PERIOD = 5 * 1000;

        #endregion

        #region Received Message Event

        public event EventHandler<EventArgs> ReceivedMessage;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the IP Address of the client that this class represents.
        /// </summary>
        public string ServerIpAddress
        {
            get { return m_serverIpAddress; }
        }

        /// <summary>
        /// Gets the remote (client) end point of the socket.
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                if (m_socket != null && m_socket.Connected)
                    return m_socket.RemoteEndPoint as IPEndPoint;
                else
                    return new IPEndPoint(0, 0);
            }
        }

        /// <summary>
        /// Gets/Sets the reader thread's priority.
        /// </summary>
        public ThreadPriority ReaderThreadPriority
        {
            get { return m_readerThreadPriority; }
            set
            {
                m_readerThreadPriority = value;
                // Applies to a running thread immediately; otherwise it takes effect when the
                // thread is created.
                if (m_readerThread != null) m_readerThread.Priority = m_readerThreadPriority;
            }
        }

        /// <summary>
        /// Gets/Sets the writer thread's priority.
        /// </summary>
        public ThreadPriority WriterThreadPriority
        {
            get { return m_writerThreadPriority; }
            set
            {
                m_writerThreadPriority = value;
                if (m_writerThread != null) m_writerThread.Priority = m_writerThreadPriority;
            }
        }

        /// <summary>
        /// Gets whether or not the reader thread is alive.
        /// </summary>
        public bool ReaderAlive
        {
            get
            {
                if ((m_readerThread != null) && (m_readerThread.IsAlive))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Gets whether or not the writer thread is alive.
        /// </summary>
        public bool WriterAlive
        {
            get
            {
                if ((m_writerThread != null) && (m_writerThread.IsAlive))
                    return true;
                else
                    return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor. Use this constructor to connect as a client.
        /// </summary>
        /// <param name="serverIpAddress">The server to connect to.</param>
        /// <param name="port">The port on the server.</param>
        public BrarimexSocketClient(string serverIpAddress, int port)
        {
            Init();

            m_serverIpAddress = serverIpAddress;
            m_serverPort = port;
        }

        /// <summary>
        /// Constructor. Use this constructor when TCP Socket Servers create BRARIMEX Socket Clients
        /// for their connections.
        /// </summary>
        /// <param name="socket">Socket created by a connection.</param>
        public BrarimexSocketClient(Socket socket)
        {
            Init();

            // An accepted socket is already connected, so the worker threads start right away.
            SetSocket(socket);
        }

        /// <summary>
        /// Constructor. Use this constructor when TCP Socket Servers attach their handlers before
        /// the accepted socket is handed on through Startup.
        /// </summary>
        public BrarimexSocketClient()
        {
            Init();
        }

        #endregion

        #region Private Data Members

        private string m_serverIpAddress;
        private int m_serverPort;

        private Socket m_socket;

        private Thread m_connectThread = null;               // Worker thread to handle connecting to the server.
        private AutoResetEvent m_connectEvent = null;        // Used to signal that a connect has occurred.
        private bool m_connected;                            // Flag to desginate whether or not we're connected.

        private bool m_keepAlivesEnabled;                    // Flag to determine whether or not the client is sending periodic messages.

        private int m_ackTimeout;                            // Timeout to wait for an ACK after sending a message.
        private AutoResetEvent m_receivedAckEvent = null;    // Used to signal that we received an ACK.

        private ThreadPriority m_readerThreadPriority;       // Reader thread priority.
        private ManualResetEvent m_killThreadEvent = null;   // Used to signal the worker threads to teardown.

        private Thread m_writerThread = null;                // Worker thread to send messages.
        private ThreadPriority m_writerThreadPriority;       // Writer thread priority.
        private Semaphore m_messageSemaphore = null;         // Used to signal that there is a message to send.
        private Queue<Message> m_messageQueue = null;        // Queue of messages to be sent.

        private MessageResponse m_messageResponse;           // Used to receive responses.
        private AutoResetEvent m_receivedResponseEvent = null; // Used to signal that we received a response we were waiting for.

        private Thread m_readerThread = null;                // Worker thread to receive messages.

        private BrarimexSocketMessages.Header m_currentHeader;    // Current header received.
        /// <summary>
        /// Pre-incremented before each send, so the first frame carries 1 and the value wraps after
        /// 255.
        /// </summary>
        private byte m_sequenceNumber;                       // next outgoing sequence number
        private readonly object m_sendLock = new object();   // Serialises sequence numbering and socket sends.

        private bool m_readingHeader;                        // Flag for reading the header or the data section of the message.
        private byte[] m_readBuffer;                         // Buffer for reading a message.
        private int m_readBufferPos;                         // Position of insertion into the read buffer.
        private int m_dataSize;                              // Size of the expected data section of the current message.

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializing method.
        /// </summary>
        private void Init()
        {
            m_serverIpAddress = "";
            m_serverPort = 0;
            m_socket = null;

            m_connectThread = null;
            m_connectEvent = null;
            m_connected = false;

            m_readerThreadPriority = ThreadPriority.Normal;
            m_writerThreadPriority = ThreadPriority.Normal;

            // Milliseconds the writer waits for an ACK before it reports a lost connection.
            m_ackTimeout = 10 * 1000;
            m_keepAlivesEnabled = true;

            m_receivedAckEvent = null;
            m_killThreadEvent = null;
            m_messageSemaphore = null;
            m_messageQueue = null;

            m_readerThread = null;
            m_writerThread = null;

            m_readingHeader = true;
            m_readBufferPos = 0;
            m_dataSize = 0;
            m_readBuffer = new byte[BUFFER_SIZE];
            m_sequenceNumber = 0;
        }

        /// <summary>
        /// Starts the ConnectThread.
        /// </summary>
        private void StartConnectThread()
        {
            // Must exist before ConnectThread runs, because ConnectCallback signals it.
            m_connectEvent = new AutoResetEvent(false);

            m_connectThread = new Thread(new ThreadStart(ConnectThread));
            m_connectThread.Name = "BrarimexSocketClient.Connect";
            m_connectThread.IsBackground = true;
            m_connectThread.Start();
        }

        /// <summary>
        /// Sets the internal socket.
        /// </summary>
        /// <param name="socket">Socket to use.</param>
        private void SetSocket(Socket socket)
        {
            // Set before the threads start, so the writer does not skip queued messages while not
            // yet flagged as connected.
            m_connected = true;
            m_socket = socket;

            m_killThreadEvent = new ManualResetEvent(false);
            m_receivedAckEvent = new AutoResetEvent(false);

            // The count matches the number of queued messages; the maximum is effectively
            // unbounded.
            m_messageSemaphore = new Semaphore(0, System.Int32.MaxValue);
            m_messageQueue = new Queue<Message>();

            m_messageResponse = new MessageResponse();
            m_receivedResponseEvent = new AutoResetEvent(false);

            m_readerThread = new Thread(new ThreadStart(ReaderThread));
            m_readerThread.IsBackground = true;
            m_readerThread.Name = "BrarimexSC.Reader_" + m_serverIpAddress;
            m_readerThread.Priority = m_readerThreadPriority;
            m_readerThread.Start();

            m_writerThread = new Thread(new ThreadStart(WriterThread));
            m_writerThread.IsBackground = true;
            m_writerThread.Name = "BrarimexSC.Writer_" + m_serverIpAddress;
            m_writerThread.Priority = m_writerThreadPriority;
            m_writerThread.Start();
        }

        #endregion

        #region Threads

        /// <summary>
        /// Thread for connecting.
        /// </summary>
        private void ConnectThread()
        {
            bool connected = false;
            // IPAddress.Parse throws on a malformed address, which ends this thread.
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

            // Retries every two seconds until a connection succeeds; a new socket is made on each
            // attempt.
            while (!connected)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                LingerOption lingerOption = new System.Net.Sockets.LingerOption(false, 0);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

                socket.BeginConnect(remoteEndPoint, new AsyncCallback(ConnectCallback), socket);

                if (m_connectEvent.WaitOne((2 * 1000), false))
                {
                    connected = true;
                    SetSocket(socket);
                }
                else
                {
                    // Closing abandons the pending attempt; its callback then fails in EndConnect
                    // and does not signal.
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// Completes an asynchronous connect and signals a successful connection.
        /// </summary>
        /// <param name="result">Result of the asynchronous connect.</param>
        private void ConnectCallback(IAsyncResult result)
        {
            Socket socket = (Socket)result.AsyncState;

            try
            {
                socket.EndConnect(result);
                // Only a successful EndConnect signals; failures are swallowed so the waiting side
                // simply times out.
                m_connectEvent.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Thread for reading incoming data.
        /// </summary>
        private void ReaderThread()
        {
            bool isStopped = false;
            byte[] buffer = new byte[BUFFER_SIZE];

            while (!isStopped)
            {
                int readBytes = 0;

                try
                {
                    // Blocks until data arrives; zero bytes means the peer closed the connection.
                    readBytes = m_socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                }
                catch (Exception e)
                {
                    Logger.AddLog(LogType.Diag, "BrarimexSocketClient", String.Format("Socket Exception: {0}", e.Message));
                    readBytes = 0;
                }

                if (readBytes > 0)
                {
                    byte[] newBuffer = new byte[readBytes];
                    // Copies only the bytes actually read, so the parser never sees stale data
                    // from earlier reads.
                    Array.Copy(buffer, 0, newBuffer, 0, readBytes);
                    try
                    {
                        Port_ReceivedData(newBuffer);
                    }
                    catch (InvalidDataException e)
                    {
                        Logger.AddLog(LogType.Diag, "BrarimexSocketClient", String.Format("Lost socket connection due to invalid data: {0}", e.Message));
                        isStopped = true;
                        // Parser state was already reset before the throw, but the reader stops
                        // anyway.
                        OnDisconnected();
                    }
                }
                else
                {
                    Logger.AddLog(LogType.Diag, "BrarimexSocketClient", "Lost socket connection because we read 0 bytes");
                    isStopped = true;
                    OnDisconnected();
                }
            }
        }

        /// <summary>
        /// Thread for writing data to the client.
        /// </summary>
        private void WriterThread()
        {
            WaitHandle[] signals = new WaitHandle[2];
            bool exitThread = false;

            signals[0] = (WaitHandle)m_killThreadEvent;
            signals[1] = (WaitHandle)m_messageSemaphore;

            while (!exitThread)
            {
                // -1 means the keep-alive period elapsed with neither signal set.
                int index = ThreadUtil.WaitAny(signals, KEEP_ALIVE_PERIOD, false);
                if (index == -1)
                {
                    if (m_connected && m_keepAlivesEnabled)
                    {
                        Brarimex.Communications.BrarimexSocketMessages.KeepAliveMsg msg = new BrarimexSocketMessages.KeepAliveMsg();
                        Message message = new Message((uint)BrarimexSocketMessages.BrarimexSocketRequests.KeepAliveMsg, msg);
                        // Queued like any other message, so it goes through the same ACK wait.
                        SendMessage(message);
                    }
                }
                else if (index == 0)
                {
                    exitThread = true;
                }
                else if (index == 1 && m_connected)
                {
                    Message msg = null;
                    // Shares the lock with SendMessage and Disconnect, which also touch the queue.
                    lock (m_messageQueue)
                    {
                        if (m_messageQueue.Count > 0)
                        {
                            msg = m_messageQueue.Dequeue();
                        }
                    }
                    if (msg != null)
                    {
                        try
                        {
                            if (Send(msg))
                            {
                                // ACK frames are not themselves acknowledged, so waiting for one
                                // is skipped; every other message blocks further sends until its
                                // ACK or the timeout.
                                if ((msg.MessageId != (uint)BrarimexSocketMessages.BrarimexSocketRequests.AcknowledgeMsg)
                                    && (!m_receivedAckEvent.WaitOne(m_ackTimeout, false)))
                                {
                                    Logger.AddLog(LogType.Error, "TcpSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", msg.MessageId);
                                    OnDisconnected();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Logger.AddLog(LogType.Diag, "BrarimexSocketClient", "Lost socket connection due to exception");
                            OnDisconnected();
                        }
                    }
                }
            }
        }

        // ************************** Cleanup Methods ************************* //

        /// <summary>
        /// Disposing of the BRARIMEX Socket Client will do the same thing as disconnecting, that is allow it
        /// to be re-used.
        /// </summary>
        public void Dispose()
        {
            Disconnect(null);
        }

        public bool IsConnected()
        { 
            return m_connected;
        }

        /// <summary>
        /// Disconnects and teardown the worker responsibilities of an instance of this class.
        /// </summary>
        public void Disconnect(Thread callingThread)
        {
            try
            {
                lock(this)
                {
                    // Set the connected flag.
                    m_connected = false;

                    // Wakes the writer's wait so it can exit before the Join below gives up.
                    if (m_killThreadEvent != null)
                        m_killThreadEvent.Set();

                    if (callingThread == m_readerThread || callingThread == null)
                    {
                        // Kill the writer thread.
                        if (m_writerThread != null)
                        {
                            try
                            {
                                // Allows the writer 500 ms to finish by itself before it is
                                // aborted.
                                if (!m_writerThread.Join(500))
                                    m_writerThread.Abort();
                            }
                            catch (ThreadAbortException)
                            {
                            }

                            m_writerThread = null;
                        }
                    }

                    if (callingThread == m_writerThread || callingThread == null)
                    {
                        // Kill the reader thread.
                        if (m_readerThread != null)
                        {
                            try
                            {
                                // The reader blocks in Receive, so it is aborted rather than
                                // joined.
                                m_readerThread.Abort();
                            }
                            catch (ThreadAbortException)
                            {
                            }

                            m_readerThread = null;
                        }
                    }

                    // Close handles to worker threads.
                    if (m_killThreadEvent != null)
                    {
                        m_killThreadEvent.Close();
                        m_killThreadEvent = null;
                    }
                    if (m_receivedResponseEvent != null)
                    {
                        m_receivedResponseEvent.Close();
                        m_receivedResponseEvent = null;
                    }

                    // Clear the message queue.
                    if (m_messageQueue != null)
                    {
                        lock (m_messageQueue)
                        {
                            m_messageQueue.Clear();
                        }
                    }
                    if (m_messageSemaphore != null)
                        m_messageSemaphore.Close();

                    // Close the socket connection.
                    if (m_socket != null)
                    {
                        // Dropping the socket reference means Send or Receive on a stale thread
                        // would then hit null.
                        m_socket.Close();
                        m_socket = null;
                    }
                }
            }
            catch (Exception) { /* Do Nothing */ }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Incremental frame parser: input may split or join frames arbitrarily, so state persists
        /// between calls.
        /// </summary>
        private void Port_ReceivedData(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (m_readingHeader)
                {
                    // Add the data to the read buffer.
                    m_readBuffer[m_readBufferPos++] = data[i];

                    // If we have a full header, load it.
                    if (m_readBufferPos == BrarimexSocketMessages.Header.Size)
                    {
                        // Read the header.
                        MemoryStream stream = new MemoryStream(m_readBuffer);
                        BrarimexBinaryReader reader = new BrarimexBinaryReader(stream, false);
                        m_currentHeader = new BrarimexSocketMessages.Header();
                        m_currentHeader.Read(reader);
                        reader.Close();
                        stream.Close();

                        // Determine if we're going to read the data region.
                        m_dataSize = ((int)m_currentHeader.numBytesToFollow) - 6;

                        // Rejects frames that would overrun the 10 KB buffer and resets state
                        // before throwing so parsing starts fresh.
                        if (m_dataSize > m_readBuffer.Length - BrarimexSocketMessages.Header.Size)
                        {
                            int messageSize = m_dataSize;

                            m_readingHeader = true;
                            m_readBufferPos = 0;
                            m_dataSize = 0;

                            throw new InvalidDataException(String.Format("Message data size {0} exceeds the read buffer", messageSize));
                        }

                        if (m_dataSize > 0)
                        {
                            // We have a data region to read.
                            m_readingHeader = false;
                        }
                        else
                        {
                            // No data region to read.
                            OnReceivedMessage(m_currentHeader.messageID, null);

                            m_readingHeader = true;
                            m_readBufferPos = 0;
                            m_dataSize = 0;
                        }
                    }
                }
                else
                {
                    // Add the data to the read buffer.
                    m_readBuffer[m_readBufferPos++] = data[i];

                    // If we have all the data, load it.
                    if ((m_readBufferPos - BrarimexSocketMessages.Header.Size) == m_dataSize)
                    {
                        byte[] data2 = new byte[m_dataSize];
                        Array.Copy(m_readBuffer, BrarimexSocketMessages.Header.Size, data2, 0, m_dataSize);

                        OnReceivedMessage(m_currentHeader.messageID, data2);

                        m_readingHeader = true;
                        m_readBufferPos = 0;
                        m_dataSize = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Worker function to handle a received message.
        /// </summary>
        /// <param name="commandId">The command that was received.</param>
        /// <param name="data">The binary data that was sent with the command.</param>
        internal void OnReceivedMessage(uint commandId, byte[] data)
        {
            // Handle the received message.
            if (commandId == (uint)BrarimexSocketMessages.BrarimexSocketRequests.AcknowledgeMsg)
            {
                // Releases the writer thread waiting for this ACK.
                m_receivedAckEvent.Set();
            }
            else
            {
                BrarimexSocketMessages.AcknowledgeMsg ackMsg = new BrarimexSocketMessages.AcknowledgeMsg();
                ackMsg.CommandID = commandId;
                Message message = new Message((uint)BrarimexSocketMessages.BrarimexSocketRequests.AcknowledgeMsg, ackMsg);
                // Sent directly from the reader thread, bypassing the queue so the ACK is not held
                // behind a message awaiting its own ACK.
                Send(message);
            }

            // Keep-alives are acknowledged but never delivered to the application.
            if (commandId != (uint)BrarimexSocketMessages.BrarimexSocketRequests.KeepAliveMsg)
            {
                // Only a reply with the awaited command ID completes a pending request; anything
                // else goes to the event.
                if (m_messageResponse.Waiting &&
                            commandId == m_messageResponse.SentMessage.ResponseCommandId)
                {
                    m_messageResponse.ResponseData = data;
                    m_receivedResponseEvent.Set();
                }
                else
                {
                    ReceivedMessageEventArgs args;

                    args = new ReceivedMessageEventArgs();
                    args.Client = this;
                    args.CommandID = commandId;
                    args.Data = data;

                    if (ReceivedMessage != null)
                        ReceivedMessage(this, args);
                }
            }
        }

        /// <summary>
        /// Sends the specified message to a host.
        /// </summary>
        /// <param name="messageId">Message ID.</param>
        public void SendMessage(uint messageId)
        {
            SendMessage(new Message(messageId));
        }

        /// <summary>
        /// Sends the specified message to a host.
        /// </summary>
        /// <param name="messageId">Message ID.</param>
        /// <param name="msg">Data, an object implementating IBinaryReadWrite.</param>
        public void SendMessage(uint messageId, IBinaryReadWrite msg)
        {
            SendMessage(new Message(messageId, msg));
        }

        /// <summary>
        /// Sends the specified message to a host.
        /// </summary>
        /// <param name="messageId">Message ID.</param>
        /// <param name="msg">Data, an object implementating IBinaryReadWrite.</param>
        /// <param name="dataBuffer">Data buffer.</param>
        public void SendMessage(uint messageId, IBinaryReadWrite msg, Byte[] dataBuffer)
        {
            SendMessage(new Message(messageId, msg, dataBuffer));
        }

        /// <summary>
        /// Sends the specified message to a host.
        /// </summary>
        /// <param name="msg">Message to send.</param>
        private void SendMessage(Message msg)
        {
            lock (m_messageQueue)
            {
                m_messageQueue.Enqueue(msg);
            }
            // Released after the enqueue so the writer always finds a message when it wakes.
            m_messageSemaphore.Release(1);
        }

        /// <summary>
        /// Sends the specified message to a host and gets the response in a blocking manner.
        /// </summary>
        /// <param name="messageId">Message ID.</param>
        /// <param name="msg">Data, an object implementating IBinaryReadWrite.</param>
        /// <param name="responseMessageId">The ID of the message we expect the client to send us in response.</param>
        /// <param name="timeout">The amount of time to wait for the response.</param>
        /// <param name="responseData">The response data.</param>
        /// <returns>Returns true if the response has been received.</returns>
        public bool SendMessageAndGetResponse(uint messageId,
            IBinaryReadWrite msg,
            uint responseMessageId,
            int timeout,
            ref byte[] responseData)
        {
            Message messageToSend = new Message(messageId, msg);
            messageToSend.SetResponseInfo(responseMessageId, timeout);

            return SendMessageAndGetResponse(messageToSend, ref responseData);
        }

        /// <summary>
        /// Sends the specified message to a client and gets the response in a blocking manner.
        /// </summary>
        /// <param name="message">Message to send.</param>
        /// <param name="responseData">The response data.</param>
        /// <returns>Returns true if the response has been received.</returns>
        private bool SendMessageAndGetResponse(Message message, ref byte[] responseData)
        {
            if (!IsConnected())
            {
                return false;
            }

            bool success = false;
            // Left null when the call returns false.
            responseData = null;

            lock (m_messageResponse)
            {
                m_messageResponse.SentMessage = message;
                // Must be set before sending so a fast reply is matched rather than raised as an
                // event.
                m_messageResponse.Waiting = true;
            }

            SendMessage(message);

            // Wait for the response.
            if (m_receivedResponseEvent.WaitOne((int)(message.ResponseTimeout), false))
            {
                lock (m_messageResponse)
                {
                    responseData = m_messageResponse.ResponseData;
                }

                // Resets for the next request; only one request may wait at a time.
                m_messageResponse = new MessageResponse();
                success = true;
            }
            else
            {
                lock (m_messageResponse)
                {
                    m_messageResponse = new MessageResponse();
                }
            }

            return success;
        }

        /// <summary>
        /// Sends the specified message to a specified socket.
        /// </summary>
        /// <param name="msg">Message to send.</param>
        /// <returns>Returns true if the specified message has been sent successfully.</returns>
        private bool Send(Message msg)
        {
            bool success = true;

            lock (m_sendLock)
            {
                // get our sequence number
                msg.CommandBuffer[6] = (byte)++m_sequenceNumber;

                try
                {
                    m_socket.Send(msg.CommandBuffer);
                }
                catch (Exception e)
                {
                    Logger.AddLog(LogType.Error, "BrarimexSocketClient", "Socket Send Exception ({0})!", e.Message);
                    success = false;
                }
            }

            if (!success)
            {
                Logger.AddLog(LogType.Diag, "BrarimexSocketClient (Send)", "Lost socket connection!");
                // A failed send reports disconnection itself, so callers need only check the
                // result.
                OnDisconnected();
            }

            return success;
        }

        #endregion

        #region Connect && Disconnect

        /// <summary>
        /// Connects to the specified host and port.
        /// </summary>
        public void Connect()
        {
            // Unlike ConnectThread, this makes one attempt of two seconds and returns without an
            // error if it times out.
            m_connectEvent = new AutoResetEvent(false);

            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            LingerOption lingerOption = new System.Net.Sockets.LingerOption(false, 0);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

            socket.BeginConnect(remoteEndPoint, new AsyncCallback(ConnectCallback), socket);

            int timeOut = 2 * 1000;
            if (m_connectEvent.WaitOne(timeOut, false))
            {
                SetSocket(socket);
            }
            else
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Socket was disconnected somehow. 
        /// This means it's time to notify the app and 
        /// shutdown the socket client.
        /// </summary>
        internal void OnDisconnected()
        {
            Logger.AddLog(LogType.Error, "BrarimexSocketClient (OnDisconnected)", "Lost socket connection!");

            // Only raises the event; stopping the threads and closing the socket are left to
            // Disconnect.
            Brarimex.Messaging.EventManager.FireEvent(Guid.Empty, new ClientDisconnectedEvent(this));
        }

        #endregion

        #region ISocketClient Members

        public void Startup(System.Net.Sockets.Socket socket)
        {
            SetSocket(socket);
        }

        #endregion
    }

    #endregion
}
