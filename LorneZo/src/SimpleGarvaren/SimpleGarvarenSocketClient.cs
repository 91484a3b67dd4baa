using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Brarimex.Communications;
using Brarimex.Messaging;
using Brarimex.Utilities;

using LorneZo.Utilities;
using System.Collections.Generic;
using Brarimex.Threading;

namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// This is a socket client wrapper class
    /// </summary>
    public class SimpleGarvarenSocketClient : ISocketClient
    {
        #region public properties

        #region Events

        // Called when message received
        public event EventHandler<EventArgs> ReceivedMessage;

        public event EventHandler<EventArgs> SentMessage;

        #endregion Events

        /// <summary> Returns this server IpAddress </summary>
        public string ServerIpAddress
        {
            get
            {
                return m_serverIpAddress;
            }
        }

        /// <summary> Returns this server Port </summary>
        public int ServerPortNumber
        {
            get
            {
                return m_serverPort;
            }
        }

        /// <summary>
        /// Returns the RemoteEndedPoint to this connection.
        /// If no endpoint exists it will return (0.0.0.0:0)
        /// </summary>
        public IPEndPoint RemoteEndPoint
        {
            get
            {
                if (m_socket != null && m_socket.Connected)
                {
                    return m_socket.RemoteEndPoint as IPEndPoint;
                }
                else
                {
                    return new IPEndPoint(0, 0);
                }
            }
        }

        /// <summary>
        /// Returns or sets the priority value of the internal reader thread
        /// </summary>
        public ThreadPriority ReaderThreadPriority
        {
            get
            {
                return m_readerThreadPriority;
            }
            set
            {
                m_readerThreadPriority = value;
                if (m_readerThread != null)
                {
                    m_readerThread.Priority = m_readerThreadPriority;
                }
            }
        }

        /// <summary>
        /// Returns or sets the priority value of the internal writer thread
        /// </summary>
        public ThreadPriority WriterThreadPriority
        {
            get
            {
                return m_writerThreadPriority;
            }
            set
            {
                m_writerThreadPriority = value;
                if (m_writerThread != null)
                {
                    m_writerThread.Priority = m_writerThreadPriority;
                }
            }
        }

        #endregion public properties

        #region Constructors

        /// <summary>
        /// Constructor SimpleGarvarenSocketClient class accepting IP address of a server
        /// </summary>
        /// <param name="serverIpAddress">The IP address to access a TCP Socket from</param>
        /// <param name="config">Configuration values</param>
        public SimpleGarvarenSocketClient(string serverIpAddress, ISimpleGarvarenConfig config)
        {
            _config = config;
            // Init must run before the timeouts are set because it resets m_ackTimeout to 10000
            // and would overwrite the configured value.
            Init();
            // Watchdog timeout and ACK timeout both come from the configured push timeout, e.g. 30
            // seconds gives 30000 ms; this overrides the 30000 ms default the watchdog was built
            // with and the 10000 ms ACK default set by Init.
            _watchdog.SetTimeoutInMsec(config.DataPushTimeoutInSeconds * 1000);
            m_ackTimeout = config.DataPushTimeoutInSeconds * 1000;
            m_serverIpAddress = serverIpAddress;
            m_serverPort = _config.PortAscii;
        }

        /// <summary>
        /// Constructor for SimpleGarvarenSocketClient class accepting an existing socket
        /// </summary>
        /// <param name="socket">The socket to construct this connection from</param>
        /// <param name="config">Configuration values</param>
        public SimpleGarvarenSocketClient(Socket socket, ISimpleGarvarenConfig config)
        {
            _config = config;
            Init();
            _watchdog.SetTimeoutInMsec(config.DataPushTimeoutInSeconds * 1000);
            m_ackTimeout = config.DataPushTimeoutInSeconds * 1000;
            SetSocket(socket);
        }

        /// <summary>
        /// Constructor for SimpleGarvarenSocketClient used in server mode. The socket is
        /// handed over later through Startup().
        /// </summary>
        /// <param name="socket">The accepted socket.</param>
        /// <param name="config">Configuration values</param>
        /// <param name="keepAliveEnabled">Determines whether keep alives will be sent if no messages are sent.</param>
        public SimpleGarvarenSocketClient(Socket socket, ISimpleGarvarenConfig config, bool keepAliveEnabled)
        {
            // No socket is attached here; the reader and writer threads only start once Startup
            // hands over the accepted socket.
            _config = config;
            Init();
            _watchdog.SetTimeoutInMsec(config.DataPushTimeoutInSeconds * 1000);
            m_ackTimeout = config.DataPushTimeoutInSeconds * 1000;
            // Set after Init, which defaults keep-alives to enabled; the listener passes false
            // here so accepted clients send no keep-alives.
            m_keepAlivesEnabled = keepAliveEnabled;
        }

        /// <summary> When a connection is accepted create a new thread to read and create message classes </summary>
        /// <param name="socket"></param>
        public void Startup(Socket socket)
        {
            SetSocket(socket);
        }

        #endregion Constructors

        /// <summary>
        /// Class initialization
        /// </summary>
        private void Init()
        {
            // This will be empty if we are in server mode
            m_serverIpAddress = "";
            m_serverPort = 0;

            m_socket = null;

            m_connectThread = null;
            m_connectEvent = null;

            m_connected = false;

            m_readerThreadPriority = ThreadPriority.Normal;
            m_writerThreadPriority = ThreadPriority.Normal;
            m_ackTimeout = 10000;
            m_keepAlivesEnabled = true;

            m_receivedAckEvent = null;
            m_killThreadEvent = null;
            m_messageSemaphore = null;
            m_messageQueue = null;

            m_readerThread = null;
            m_writerThread = null;
            _watchdog.Reset();
        }

        /// <summary>
        /// Starts the connect thread
        /// </summary>
        private void StartConnectThread()
        {
            m_connectEvent = new AutoResetEvent(false);
            m_connectThread = new Thread(ConnectThread);
            m_connectThread.Name = "SimpleGarvarenSocketClient.ConnectThread";
            m_connectThread.IsBackground = true;
            m_connectThread.Start();
        }

        /// <summary>
        /// This function is used to coherently assign m_socket and start up the reader / writer threads.
        /// </summary>
        /// <param name="socket"></param>
        private void SetSocket(Socket socket)
        {
            // Marked connected before the threads start so the writer thread's first wait already
            // sees a live connection.
            m_connected = true;

            m_socket = socket;

            // Fresh events, semaphore and queue are created for every socket because Disconnect
            // closes and nulls them.
            m_killThreadEvent = new ManualResetEvent(false);
            m_receivedAckEvent = new AutoResetEvent(false);
            // Starts at zero so the writer blocks until SendMessage releases one count per queued
            // command.
            m_messageSemaphore = new Semaphore(0, int.MaxValue);
            m_messageQueue = new Queue<ISimpleGarvarenCommand>();
            m_messageResponse = new SimpleGarvarenMessageResponse();
            m_receivedResponseEvent = new AutoResetEvent(false);

            // The reader thread is started before the writer so incoming ACKs can be seen by the
            // time the writer sends its first command.
            m_readerThread = new Thread(ReaderThread);
            m_readerThread.Name = "SimpleGarvarenSocketClient.ReaderThread";
            m_readerThread.IsBackground = true;
            m_readerThread.Priority = m_readerThreadPriority;
            m_readerThread.Start();

            m_writerThread = new Thread(WriterThread);
            m_writerThread.Name = "SimpleGarvarenSocketClient.WriterThred";
            m_writerThread.IsBackground = true;
            m_writerThread.Priority = m_writerThreadPriority;
            m_writerThread.Start();
        }

        /// <summary>
        /// Loops until a connection is made, creating a new socket for each
        /// attempt and closing it again when the attempt times out.
        /// </summary>
        private void ConnectThread()
        {
            bool connectSocket = false;

            // Create a new end point for given port
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

            // Loop until we are connected
            while (!connectSocket)
            {
                // Create connection socket
                Socket sckt = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                // Now lets attempt to connect to new socket
                LingerOption lo = new LingerOption(false, 0);
                sckt.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
                sckt.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);//disable Nagel's algorithm
                IAsyncResult connectResult = sckt.BeginConnect(endPoint, new AsyncCallback(ConnectCallback), sckt);

                // This attempt's handle is signalled on both success and failure, so the socket's
                // connected state is checked as well.
                if (connectResult.AsyncWaitHandle.WaitOne(2000, false) && sckt.Connected)
                {
                    connectSocket = true;
                    SetSocket(sckt);
                }
                else
                {
                    // Close the socket, it failed or it timed out
                    sckt.Close();
                }
            }
        }

        /// <summary>
        /// This method is called when an asynchronous connect attempt completes
        /// </summary>
        /// <param name="ar"></param>
        private void ConnectCallback(IAsyncResult ar)
        {
            Socket sckt = ar.AsyncState as Socket;

            try
            {
                // EndConnect is only called when the socket reports connected; the event is still
                // set when it is not.
                if (sckt != null && sckt.Connected == true)
                {
                    sckt.EndConnect(ar);
                }

                // We have connected (or failed to)
                m_connectEvent.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Watch if we are disconnected, reads data into a byte array
        /// and hands it to the message parser
        /// </summary>
        private void ReaderThread()
        {
            bool killThread = false;
            byte[] buffer = new byte[BUFFER_SIZE];
            int bytesReceived;
            MessageParser parser = new MessageParser();

            // Keep going until we are told to stop
            while (!killThread)
            {
                // Checked before each blocking Receive, so an expired incomplete message is only
                // noticed once further data arrives or the receive returns.
                lock (_watchdog.SyncRoot)
                {
                    // expire watchdog if timeout occured
                    if(_watchdog.Expired)
                    {
                        // Partial bytes are discarded so the next message is parsed from a clean
                        // start.
                        parser.Reset();
                        //if this is the first time an error has occured
                        if (!_watchdog.Tag1)
                        {
                            ResultCmd resultCmd = new ResultCmd(false, ErrorType.Error, 1016, "Timeout");
                            Send(resultCmd);
                        }
                        _watchdog.Reset();
                    }
                }

                // Get some data
                try
                {
                    // Blocks until data arrives; a zero return means the peer closed the
                    // connection.
                    bytesReceived = m_socket.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                }
                catch (Exception)
                {
                    // Any receive error is treated the same as a closed connection and ends the
                    // thread.
                    bytesReceived = 0;
                }

                // If we got some data we need to send it off to our parent
                if (bytesReceived > 0)
                {
                    // Only the received bytes are copied, because the shared buffer is reused on
                    // the next read.
                    byte[] messageBuffer = new byte[bytesReceived];
                    Buffer.BlockCopy(buffer, 0, messageBuffer, 0, bytesReceived);
                    Port_ReceivedData(parser, messageBuffer);
                }
                else
                {
                    // We have been forced to disconnect, raise the Disconnected event
                    Logger.AddLog(LogType.Normal, clsName, "Lost socket connection because we read 0 bytes");
                    killThread = true;

                    // Raises a disconnect event rather than tearing down directly; cleanup happens
                    // through the event handlers.
                    OnDisconnected();
                }
            }
        }

        /// <summary>
        /// This is the thread function for the writer thread. It's sole responsibility
        /// is to pull commands off a queue and send them over a client prompt. 
        /// </summary>
        private void WriterThread()
        {
            WaitHandle[] eventArr = new WaitHandle[2];
            bool killThread = false;

            // Index 0 is the kill event and index 1 the semaphore, which is the order the result
            // of WaitAny is checked against below.
            eventArr[0] = m_killThreadEvent;
            eventArr[1] = m_messageSemaphore;

            while (!killThread)
            {
                // expire watchdog if timeout occured
                lock (_watchdog.SyncRoot)
                {
                    if (_watchdog.Expired)
                    {
                        ResultCmd resultCmd = new ResultCmd(false, ErrorType.Error, 1016, "Timeout");
                        Send(resultCmd);
                        // Flags the timeout as reported so the reader thread does not send a
                        // second timeout result before resetting.
                        _watchdog.Tag1 = true;
                    }
                }

                // Returns -1 when the keep-alive timeout elapses with nothing to send, 0 for the
                // kill event and 1 for a queued message.
                int which = ThreadUtil.WaitAny(eventArr, _config.KeepAliveTimeout, false);

                if (which == -1)
                {
                    // This was a timeout so if we are still connected we should 
                    // send a keep alive message
                    if (m_connected && m_keepAlivesEnabled)
                    {
                        ISimpleGarvarenCommand command = new KeepAliveCmd(Guid.NewGuid());
                        // Keep-alives go through the queue like any other command, so they are
                        // sent in order and wait for an ACK.
                        SendMessage(command);
                    }
                }
                else if (which == 0)
                {
                    // Kill thread event was signalled, we need to die
                    killThread = true;
                }
                else if (which == 1 && m_connected)
                {
                    // Send messages that are pending
                    ISimpleGarvarenCommand command = null;

                    lock (m_messageQueue)
                    {
                        // See if there is anything to send
                        if (m_messageQueue.Count > 0)
                        {
                            // One semaphore count matches one enqueued command, so each wake-up
                            // dequeues exactly one.
                            command = m_messageQueue.Dequeue();
                        }
                    }

                    if (command != null)
                    {
                        try
                        {
                            // Send the command
                            bool success = Send(command);

                            // Make sure we got the Ack
                            if (success && command.MessageID != 22)
                            {
                                // The reader thread signals this event when an ACK arrives; a
                                // missing ACK within the push timeout is treated as a lost
                                // connection.
                                if (!m_receivedAckEvent.WaitOne(m_ackTimeout, false))
                                {
                                    //Log for troubleshooting but do not tell the user since it would be confusing
                                    Logger.AddLog(LogType.Normal, "TcpSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", command.MessageID);
                                    OnDisconnected();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Logger.AddLog(LogType.Normal, clsName, "Lost socket connection due to exception");
                            OnDisconnected();
                        }
                    }
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// This rountine is used to close the socket and terminate threads.
        /// </summary>
        public void Dispose()
        {
            Disconnect(null);
        }

        /// <summary>
        /// Used to determine if client is connected
        /// </summary>
        /// <returns>TRUE if connected / FALSE is not connected</returns>
        public bool IsConnected()
        {
            return m_connected;
        }

        /// <summary>
        /// This routime is used to disconnect the client from the server. This function can be called
        /// by the calling thread or the receiving thread.
        /// </summary>
        /// <param name="callingThread">Thread object describing the calling thread</param>
        public void Disconnect(Thread callingThread)
        {
            try
            {
                lock (this)
                {
                    // Indicate to everyone that we are disconnected
                    m_connected = false;

                    // By setting the kill event to true, the send function will be smart enough to 
                    // sense that the socket was closed.
                    if (m_killThreadEvent != null)
                    {
                        m_killThreadEvent.Set();
                    }

                    // Gives the threads up to one ACK timeout to notice the kill event before they
                    // are aborted; this holds the lock for the whole wait.
                    Thread.Sleep(m_ackTimeout);

                    // Make sure we kill and reference our thread objects to null
                    if (callingThread == m_readerThread || callingThread == null)
                    {
                        if (m_writerThread != null)
                        {
                            try
                            {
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
                        if (m_readerThread != null)
                        {
                            try
                            {
                                m_readerThread.Abort();
                            }
                            catch (ThreadAbortException)
                            {

                            }

                            m_readerThread = null;
                        }
                    }

                    // Kill our events
                    if (m_killThreadEvent != null)
                    {
                        m_killThreadEvent.Close();
                        m_killThreadEvent = null;
                    }

                    // m_receivedAckEvent is not closed here; a pending ACK wait in the writer has
                    // already been ended by the abort above.
                    if (m_receivedResponseEvent != null)
                    {
                        m_receivedResponseEvent.Close();
                        m_receivedResponseEvent = null;
                    }

                    if (m_messageQueue != null)
                    {
                        lock (m_messageQueue)
                        {
                            m_messageQueue.Clear();
                        }
                    }

                    if (m_messageSemaphore != null)
                    {
                        m_messageSemaphore.Close();
                        m_messageSemaphore = null;
                    }

                    // Delete our socket
                    if (m_socket != null)
                    {
                        // Terminate the socket
                        m_socket.Close();
                        m_socket = null;
                    }
                    // Clearing state after the socket is closed means a later SetSocket starts
                    // with an empty buffer and an idle watchdog.
                    _largeCommand.Clear();
                    _watchdog.Reset();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Called when we get a packet/buffer of data
        /// This function is intended to examine the incoming buffer
        /// and parse out valid messages, which will be passed to this.OnReceivedMessage()
        /// </summary>
        /// <param name="data"></param>
        private void Port_ReceivedData(MessageParser parser, byte[] data)
        {
            try
            {
                List<Message> messages = new List<Message>();
                // Returns true only when at least one complete message was parsed; partial data
                // stays inside the parser for the next call.
                if (parser.AddBytes(data, messages))
                {
                    foreach (Message message in messages)
                    {
                        ISimpleGarvarenCommand command = null;
                        try
                        {
                            // 2097152 bytes is 2 × 1024 × 1024, the 2 MB limit; larger messages
                            // are acknowledged but never parsed.
                            if (message.Buffer.Length > 2097152) // 2 MB
                            {
                                //Only need to ack because there is a large xml command that we will not be parsing
                                AckCmd ackCmd = new AckCmd(Guid.Empty, Guid.Empty, message.GetAckName());
                                // The ACK is sent first so the peer's own ACK wait ends, then the
                                // error result tells it the job was rejected.
                                Send(ackCmd);
                    
                                ResultCmd resCmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.XML_JOB_EXCEEDS_2MB, "Job cannot be larger than 2 MB");
                                Send(resCmd);
                            }
                            else
                            {
                                SimpleGarvarenCommandFactory.ReadXmlBytes(message.Buffer, 0, out command);
                                // Records which peer sent the command so listeners can reply to
                                // it.
                                command.Source = m_socket.RemoteEndPoint as IPEndPoint;
                                OnReceivedMessage(command);   
                            }
                        }
                        catch (XmlException e)
                        {
                            // A parse error still gets an ACK so the sender is not left waiting,
                            // followed by an error result with the XML position.
                            AckCmd ackCmd = new AckCmd(Guid.Empty, Guid.Empty, message.GetAckName());
                            Send(ackCmd);

                            string err = string.Format(" LineNumber: {0}, LinePosition: {1}", e.LineNumber, e.LinePosition);
                            ResultCmd resCmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.INVALID_XML_ERROR, err);
                            Send(resCmd);

                            // Any remaining buffered bytes belong to the bad message, so the
                            // parser is cleared to resynchronise.
                            parser.Reset();
                        }
                        catch (ArgumentException e)
                        {
                            AckCmd ackCmd = new AckCmd(Guid.Empty, Guid.Empty, message.GetAckName());
                            Send(ackCmd);

                            ResultCmd resCmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.UNKNOWN_COMMAND, e.Message);
                            Send(resCmd);

                            parser.Reset();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // something bad happened when we were receiving new data
                ResultCmd resultCmd = new ResultCmd(false, ErrorType.Error, ErrorAndWarningCodes.UNEXPECTED_ERROR, ex.Message);
                Send(resultCmd);

                parser.Reset();
            }
            finally
            {
                // make sure the timeout watchdog is either stopped or started appropriately so as to reset the timeout
                if (!parser.IsEmpty())
                {
                    lock (_watchdog.SyncRoot)
                    {
                        if (!_watchdog.Started)
                            _watchdog.Start();
                    }
                }
                else
                {
                    lock (_watchdog.SyncRoot)
                    {
                        _watchdog.Reset();
                    }
                }
            }
        }

        // Raises the received messaged event
        internal void OnReceivedMessage(ISimpleGarvarenCommand command)
        {
            // Let the writer thread know we have gotten the ACK
            if (command.MessageID == 22)
            {
                // Wakes the writer thread that is waiting for an acknowledgement of its last
                // command.
                m_receivedAckEvent.Set();
            }
            else
            {
                // Acknowledge every message that is not itself an ACK
                AckCmd ackCmd = new AckCmd(Guid.Empty, Guid.Empty, command.Name);
                Send(ackCmd);
            }

            // Notify anyone listening
            if (ReceivedMessage != null)
            {
                ReceivedMessage(this, new AsciiMessageEventArgs() { Client = this, Command = command });
            }
            // ID 24 never completes a pending request, even when it matches the expected response
            // ID.
            if (command.MessageID != 24 && m_messageResponse.Waiting && command.MessageID == m_messageResponse.ResponseMessageID)
            {
                m_messageResponse.ResponseData = command;
                m_receivedResponseEvent.Set();
            }
        }

        /// <summary>
        /// This is used to send messages.
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessage(ISimpleGarvarenCommand msg)
        {
            // Locked because this is called from user threads and from the writer thread for
            // keep-alives while the writer dequeues.
            lock (m_messageQueue)
            {
                // Enqueue the message
                m_messageQueue.Enqueue(msg);
            }

            // Release our waiter thread
            if (m_messageSemaphore != null)
            {
                // One release per enqueue keeps the semaphore count equal to the queue length.
                m_messageSemaphore.Release(1);
            }
        }

        /// <summary>
        /// Sends a message and waits for the response with the given message id
        /// </summary>
        /// <param name="message"></param>
        /// <param name="responseMessageId"></param>
        /// <param name="timeout"></param>
        /// <param name="responseMsg"></param>
        /// <returns></returns>
        public bool SendMessageAndGetResponse(ISimpleGarvarenCommand message, uint responseMessageId, int timeout, ref ISimpleGarvarenCommand responseMsg)
        {
            // Returns false at once when disconnected, without queuing the message.
            if (!m_connected)
            {
                return false;
            }

            bool success = false;

            responseMsg = null;

            // The expected response ID is set before sending so a fast reply cannot arrive before
            // the reader knows to capture it.
            lock (m_messageResponse)
            {
                m_messageResponse.SentMessage = message;
                m_messageResponse.ResponseMessageID = responseMessageId;
                m_messageResponse.Waiting = true;
            }

            SendMessage(message);

            if (m_receivedResponseEvent.WaitOne(timeout, false))
            {
                lock(m_messageResponse)
                {
                    responseMsg = m_messageResponse.ResponseData;
                }

                // A fresh response object clears Waiting so later messages with the same ID are
                // not captured.
                m_messageResponse = new SimpleGarvarenMessageResponse();
                success = true;
            }
            else
            {
                lock (m_messageResponse)
                {
                    m_messageResponse = new SimpleGarvarenMessageResponse();
                }
            }

            return success;
        }

        /// <summary>
        /// The internal function that actually pushes the message through the socket
        /// </summary>
        /// <param name="msg"></param>
        private bool Send(ISimpleGarvarenCommand msg)
        {
            // Called from both the reader and writer threads; sends are not serialised with each
            // other.
            byte[] buffer = BaseCmd.SerializeToBytes(msg);

            bool success = true;

            // Send the message
            try
            {
                int bytesSent = m_socket.Send(buffer, SocketFlags.None);

                if (SentMessage != null)
                {
                    SentMessage(this, new AsciiMessageEventArgs() { Client = this, Command = msg });
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Normal, clsName, "Socket Send Exception ({0})!", ex.Message);
                success = false;
            }

            if (success == false)
            {
                Logger.AddLog(LogType.Normal, clsName + " (Send)", "Lost socket connection!");
                // A failed send only raises the disconnect event; the caller still receives false.
                OnDisconnected();
            }

            return success;
        }

        /// <summary>
        /// Connects to the configured server and starts the reader / writer threads
        /// if the connection is made within two seconds.
        /// </summary>
        public void Connect()
        {
            m_connectEvent = new AutoResetEvent(false);

            // Create a new end point for given port
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(m_serverIpAddress), m_serverPort);

            // Create connection socket
            Socket sckt = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Turn on Linger opions
            LingerOption lo = new LingerOption(false, 0);
            sckt.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);
            sckt.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            sckt.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);//disable Nagel's algorithm

            // Connect
            sckt.BeginConnect(endPoint, new AsyncCallback(ConnectCallback), sckt);

            // The callback also signals on failure, so the socket is only passed to SetSocket
            // when it reports connected.
            if (m_connectEvent.WaitOne(2000, false) && sckt.Connected)
            {
                // We are connected
                SetSocket(sckt);
            }
            else
            {
                sckt.Close();
            }
        }

        /// <summary>
        /// Called to kill our client if the parent has disconnected
        /// </summary>
        internal void OnDisconnected()
        {
            Logger.AddLog(LogType.Verbose, clsName + " (OnDisconnected)", "Lost socket connection!");
            // The server-level handler subscribes to this event and performs the actual Disconnect
            // and removal.
            EventManager.FireEvent(Guid.Empty, new ClientDisconnectedEvent(this));
        }

        #endregion Private Methods

        private List<byte> Flatten(byte[] data)
        {
            // Removes every carriage return (0x0D) and line feed (0x0A) byte; all other bytes keep
            // their order.
            List<byte> flat = new List<byte>(data.Length);
            foreach (byte b in data)
            {
                if (b != 0x0D && b != 0x0A)
                    flat.Add(b);
            }
            return flat;
        }

        #region Data
        /************************************************************************************/
        private const int INCOMPLETE_XML_TIMEOUT_IN_MSEC = 30000;
        private const int BUFFER_SIZE = 1024*13;
        private List<byte> _largeCommand = new List<byte>();
        private TimeoutWatchdog _watchdog = new TimeoutWatchdog(INCOMPLETE_XML_TIMEOUT_IN_MSEC);
        private ISimpleGarvarenConfig _config;
        string m_serverIpAddress;
        int m_serverPort;

        Socket m_socket;

        Thread m_connectThread;
        AutoResetEvent m_connectEvent;

        bool m_connected;
        bool m_keepAlivesEnabled;
        int m_ackTimeout;

        AutoResetEvent m_receivedAckEvent;

        ManualResetEvent m_killThreadEvent;

        Semaphore m_messageSemaphore;
        Queue<ISimpleGarvarenCommand> m_messageQueue;
        SimpleGarvarenMessageResponse m_messageResponse;
        AutoResetEvent m_receivedResponseEvent;

        Thread m_readerThread;
        ThreadPriority m_readerThreadPriority;

        Thread m_writerThread;
        ThreadPriority m_writerThreadPriority;

        private static readonly string clsName = typeof(SimpleGarvarenSocketClient).Name;
        #endregion Data
    }

    public class AsciiMessageEventArgs : EventArgs
    {
        public ISocketClient Client;
        public ISimpleGarvarenCommand Command;
    }

    public class TimeoutWatchdog
    {
        public object SyncRoot = new object();

        public TimeoutWatchdog(int timeoutInMsec)
        {
            _timeoutInMsec = timeoutInMsec;
        }

        public bool Started
        {
            get { return _startTime.HasValue; }
        }

        public void Start()
        {
            _startTime = DateTime.Now;
        }

        public void Reset()
        {
            _startTime = null;
            Tag1 = false;
        }

        public bool Expired
        {
            // Expires only after Start has been called and strictly more than the timeout has
            // passed; a reset watchdog never expires.
            get { return this.Started && DateTime.Now.Subtract((DateTime)_startTime).TotalMilliseconds > _timeoutInMsec; }
        }

        /// <summary>
        /// Set by the writer once it has reported a timeout, and cleared by Reset.
        /// </summary>
        public bool Tag1
        {
            get;
            set;
        }

        public void SetTimeoutInMsec(int timeoutInMsec)
        {
            // The logged value is in milliseconds despite the label naming seconds.
            Logger.AddLog(LogType.Debug, typeof(SimpleGarvarenSocketClient).Name, "DataPushTimeoutInSeconds = {0}", timeoutInMsec);
            _timeoutInMsec = timeoutInMsec;
        }

        private DateTime? _startTime;
        private int _timeoutInMsec;
    }
}
