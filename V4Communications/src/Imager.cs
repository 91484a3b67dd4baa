using System;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using Brarimex.Ports;
using Brarimex.IO;
using Brarimex.Utilities;
using Brarimex.Threading;
using Brarimex.Messaging;
using System.IO;


namespace V4Communications
{
    /// <summary>
    /// Represents imager connection, status and interface.
    /// </summary>
    public class Imager
    {
        #region public_events
        /// <summary>
        /// Event if imager is ready to print.
        /// </summary>
        public class ReadyToPrintEvent
        {
            /// <summary>
            /// Construct event which signals that imager is ready to Print.
            /// </summary>
            public ReadyToPrintEvent()
            {
            }
        }

        /// <summary>
        /// Event if imager is connected.
        /// </summary>
        public class ConnectedEvent
        {
            /// <summary>
            /// Construct event which signals that imager is connected.
            /// </summary>
            public ConnectedEvent()
            {
            }
        }

        /// <summary>
        /// Event if imager is disconnected.
        /// </summary>
        public class DisconnectedEvent
        {
            /// <summary>
            /// Construct event which signals that imager is disconnected.
            /// </summary>
            public DisconnectedEvent()
            {
            }
        }

        /// <summary>
        /// Power up event, response to a connection.
        /// </summary>
        public class PowerUpEvent
        {
            public V4Messages.PowerUpMsg PowerUpMsg { get; private set; }

            /// <summary>
            /// Constructs PowerUpEvent
            /// </summary>
            public PowerUpEvent(V4Messages.PowerUpMsg powerUpMsg)
            {
                PowerUpMsg = powerUpMsg;
            }
        }

        /// <summary>
        /// Event for I/O states.
        /// </summary>
        public class IoStatesEvent
        {
            private byte numInputsReported;
            private byte numOutputsReported;
            private byte[] inputs;
            private byte[] outputs;

            public byte NumInputsReported { get { return numInputsReported; } }
            public byte NumOutputsReported { get { return numOutputsReported; } }
            public byte[] Inputs { get { return inputs; } }
            public byte[] Outputs { get { return outputs; } }

            public IoStatesEvent(byte numInputs, byte numOutputs, byte[] input, byte[] output)
            {
                numInputsReported = numInputs;
                numOutputsReported = numOutputs;
                inputs = input;
                outputs = output;
            }

        }   // class IoStatesEvent


        /// <summary>
        /// Event for ACKs.
        /// </summary>
        public class ReceivedAckEvent
        {
            public byte messageID;
            public uint responseCode;
            public uint encoderCount;

            public ReceivedAckEvent (byte msgId, uint respCode, uint encoderValue)
            {
                messageID = msgId;
                responseCode = respCode;
                encoderCount = encoderValue;
            }

        }   // class ReceivedAckEvent 


        /// <summary>
        /// Event if imager sends a log message.
        /// </summary>
        public class ImagerLogEvent
        {
            private String m_logMessage;
            public String LogMessage { get { return m_logMessage; } }

            /// <summary>
            /// Constructs ImagerLogEvent.
            /// </summary>
            public ImagerLogEvent(String logMessage)
            {
                m_logMessage = logMessage;
            }
        }
        /// <summary>
        /// Event if imager sends an error.
        /// </summary>
        public class ImagerErrorEvent
        {
            public V4Messages.ImagerError ImagerError { get; private set; }
            public UInt32 ErrorCode { get { return ImagerError.ErrorCode; } }

            public ImagerErrorEvent(V4Messages.ImagerError imagerError)
            {
                ImagerError = imagerError;
            }
       }

        /// <summary>
        /// Event if imager sends a warning.
        /// </summary>
        public class ImagerWarningEvent
        {
            public V4Messages.ImagerWarning ImagerWarning { get; private set; }

            public ImagerWarningEvent(V4Messages.ImagerWarning imagerWarning)
            {
                ImagerWarning = imagerWarning;
            }
        }

        /// <summary>
        /// Event if imager sends a raster buffer ready notification.
        /// </summary>
        public class RasterBufferReadyForDataEvent
        {
            private byte ucBufferNum;
            private byte ucNumFPGABuffsRemaining;
            private uint uliPageNumber;

            private uint pen8000Ink;
            private uint penA000Ink;
            private uint penC000Ink;
            private uint penE000Ink;

            private uint encoderCount;

            private bool pagePrinted;

            // Constructs RasterBufferReadyEvent.
            public RasterBufferReadyForDataEvent(V4Messages.RasterBufferReadyForData info)
            {
                ucBufferNum = info.ucBufferNum;
                ucNumFPGABuffsRemaining = info.ucNumFPGABuffsRemaining;
                uliPageNumber = info.uliPageNumber;

                pen8000Ink = info.pen8000Ink;
                penA000Ink = info.penA000Ink;
                penC000Ink = info.penC000Ink;
                penE000Ink = info.penE000Ink;

                encoderCount = info.encoderCount;

                pagePrinted = info.pagePrinted;
            }

            public byte BufferNum { get { return ucBufferNum; } }
            public byte NumFPGABuffersRemaining { get { return ucNumFPGABuffsRemaining; } }
            public uint PageNumber { get { return uliPageNumber; } }

            public uint Pen8000Ink { get { return pen8000Ink; } }
            public uint PenA000Ink { get { return penA000Ink; } }
            public uint PenC000Ink { get { return penC000Ink; } }
            public uint PenE000Ink { get { return penE000Ink; } }

            public uint EncoderCount { get { return encoderCount; } }
            public bool PagePrinted { get { return pagePrinted; } }
        }

        /// <summary>
        /// Event if imager status is changed.
        /// </summary>
        public class ImagerStatusEvent
        {
            private ImagerStatus m_imagerStatus;

            /// <summary>
            /// Returns ImagerStatus.
            /// </summary>
            public ImagerStatus Status { get { return m_imagerStatus; } }

            /// <summary>
            /// Constructs ImagerStatusEvent.
            /// </summary>
            public ImagerStatusEvent(ImagerStatus status)
            {
                m_imagerStatus = status;
            }
        }

        /// <summary>
        /// Event to update imager with print jobs list.
        /// </summary>
        public class ImagerPrintJobsListEvent
        {
            private List<V4Messages.PrintJobsList.PrintJobId> printJobs;

            public List<V4Messages.PrintJobsList.PrintJobId> PrintJobs { get { return printJobs; } }

            // Constructs a new ImagerPrintJobsListEvent
            public ImagerPrintJobsListEvent(V4Messages.PrintJobsList info)
            {
                printJobs = info.printJobs;
            }
        }

        /// <summary>
        /// Event to update imager with pen ids.
        /// </summary>
        public class ImagerPenIdsEvent
        {
            private List<V4Messages.PenIdsResponse.PenCartridgeId> penIds;

            public List<V4Messages.PenIdsResponse.PenCartridgeId> PenIds { get { return penIds; } }

            public ImagerPenIdsEvent(V4Messages.PenIdsResponse info)
            {
                penIds = info.PenIds;
            }
        }

        /// <summary>
        /// The READ_FPGA_DATA_FOR_HOST event.
        /// </summary>
        public class ReadFpgaDataForHostEvent
        {
            public UInt32 fpgaAddress;
            public UInt32 fpgaData;

            // Constructs a new ReadFpgaDataForHostEvent
            public ReadFpgaDataForHostEvent(V4Messages.ReadFpgaRegisterResponse info)
            {
                fpgaAddress = info.fpgaAddress;
                fpgaData = info.fpgaData;
            }
        }

        /// <summary>
        /// The READ_BULK_DATA_RETURN event..
        /// </summary>
        public class ReadBulkDataReturnEvent
        {
            public UInt32 startAddress;
            public UInt32 readLength;
            public UInt32[] data;

            // Constructs a new ReadBulkDataReturnEvent
            public ReadBulkDataReturnEvent(V4Messages.ReadBulkDataReturn info)
            {
                startAddress = info.startAddress;
                readLength = info.readLength;
                data = info.data;
            }
        }

        /// <summary>
        /// Event if to process a returned embedded database file
        /// </summary>
        public class ImagerEmbeddedDatabaseFileEvent
        {
            private String dataFilePath;
            private Int64 totalLength;

            public String DataFilePath { get { return dataFilePath; } }
            public Int64 TotalLength { get { return totalLength; } }
            public ImagerEmbeddedDatabaseFileEvent(String file, Int64 length)
            {
                dataFilePath = file;
                totalLength = length;
            }
        }
        
        /// <summary>
        /// Event for Record Count from Imager
        /// </summary>
        public class ImagerRecordCountEvent
        {
            private UInt32 recordCount;

            public UInt32 RecordCount { get { return recordCount; } }

            public ImagerRecordCountEvent(UInt32 count)
            {
                recordCount = count;
            }
        }

        /// <summary>
        /// Event for PageLoadedNotification from Imager
        /// </summary>
        public class ImagerPageLoadedNotificationEvent
        {
            private UInt32 m_encoderCount;
            private UInt32 m_numBuffersRemaining;
            private UInt32 m_pageNumber;

            public UInt32 EncoderCount { get { return m_encoderCount; } }
            public UInt32 NumBuffersRemaining { get { return m_numBuffersRemaining; } }
            public UInt32 PageNumber { get { return m_pageNumber; } }

            public ImagerPageLoadedNotificationEvent(UInt32 encoderCount, UInt32 numBuffersRemaining, UInt32 pageNumber)
            {
                m_encoderCount = encoderCount;
                m_numBuffersRemaining = numBuffersRemaining;
                m_pageNumber = pageNumber;
            }
        }

        /// <summary>
        /// Event if imager sends an input state change
        /// </summary>
        public class ImagerInputChangedEvent
        {
            private int m_inputIndex;
            private bool m_newValue;
            private uint m_encoderTicks;

            public int InputIndex { get { return m_inputIndex; } }
            public bool NewValue { get { return m_newValue; } }
            public uint EncoderTicks { get { return m_encoderTicks; } }

            /// <summary>
            /// Constructs input change event args.
            /// </summary>
            public ImagerInputChangedEvent(int inputIndex, bool newValue, uint encoderTicks)
            {
                m_inputIndex = inputIndex;
                m_newValue = newValue;
                m_encoderTicks = encoderTicks;
            }
        }

        /// <summary>
        /// Event for Imager Requires a Firmware Upgrade
        /// </summary>
        public class ImagerRequiresFirmwareUpgradeEvent
        {
            public Imager Imager { get; set; }
            public Int64 PrinterFirmwareVersion { get; set; }
            public Int64 DirectorFirmwareVersion { get; set; }
        } 

        #endregion

        #region private_classes
        private class ResponseInfo
        {
            private bool m_waiting;
            private Message m_sentMessage;
            private object m_receivedMessage;

            public bool Waiting { get { return m_waiting; } set { m_waiting = value; } }
            public Message SentMessage { get { return m_sentMessage; } set { m_sentMessage = value; } }
            public object ReceivedMessage { get { return m_receivedMessage; } set { m_receivedMessage = value; } }

            public ResponseInfo()
            {
                m_waiting = false;
                m_sentMessage = null;
                m_receivedMessage = null;
            }
        }
        #endregion private_classes

        /// <summary>
        /// The TCP connection port timeout in milliseconds.
        /// </summary>
        private const int CONNECT_TIMEOUT = 1500;

        private string                  m_name;
        private Guid                    m_id;
        private bool                    m_online = false;
        private int                     m_imagerNumber;
        private int                     m_keepAlivePeriod;
        private System.Net.IPAddress    m_ipAddress;
        private bool                    m_useEmulator;
        private ImagerPort              m_transmitPort;
        private ImagerPort              m_receivePort;
        private ImagerPort              m_statusPort;

        /// <summary>
        ///  Used to control Keep Alives while loading CSI Firmware
        /// </summary>
        private bool                    m_keepAlivesEnabled = true;

        private bool                    m_imagePreviewEnabled = false;

        private ManualResetEvent        m_hKillThreadEvent = null;
        private AutoResetEvent          m_receivedAckEvent = null;
        private AutoResetEvent          m_receivedResponseEvent = null;
        private Semaphore               m_messageSemaphore = null;
        private Queue<Message>          m_queue = new Queue<Message>();
        private Thread                  m_messageQueueThread = null;
        private bool                    m_messageQueueThreadRunning = false;
        private int                     m_ackTimeout = 15000;
        private ResponseInfo            m_responseInfo = null;
        private ImagerStatus            m_status;

        // Used in the processing of timed keepalive messages 
        private DateTime m_lastRequestStatusTime = DateTime.MinValue;

        // Public properties 
        public String Name { get { return m_name; } }
        public Guid Id { get { return m_id; } }
        public bool Online { get { return m_online; } }
        public bool EnableKeepAliveMessages { get { return m_keepAlivesEnabled; } set { m_keepAlivesEnabled = value; } }

        /// <summary>
        /// The time between sending keep alive messages in milliseconds.
        /// </summary>
        public int KeepAlivePeriod { get { return m_keepAlivePeriod; } set { m_keepAlivePeriod = value; } }


        // The most recently received status.
        public ImagerStatus Status { get { return m_status; } }
        public UInt32 VersionNumber { get; private set; }

        /// <summary>
        /// Constructs an ImagerComm object with the given name.
        /// </summary>
        public Imager(String name, int imagerNumber)
        {
            m_online = false;
            m_name = name;
            m_id = Guid.NewGuid();
            m_imagerNumber = imagerNumber;
            m_keepAlivePeriod = 2500; // 2500-milliseconds default 

            m_receivePort = null;
            m_transmitPort = null;
            m_statusPort = null;

            m_keepAlivesEnabled = true;

            m_lastRequestStatusTime = DateTime.MinValue;

            m_queue = new Queue<Message>();

            m_messageSemaphore = null;
            m_hKillThreadEvent = null;
            m_receivedAckEvent = null;
            m_messageQueueThread = null;
            m_ackTimeout = 15000;

            m_receivedResponseEvent = null;
            m_responseInfo = null;
            m_status = new ImagerStatus();

        }   // Imager::Imager


        object m_syncRoot = new object();


        /// <summary>
        /// Open two TCP ports connecting to the specified imager. Emulator
        /// uses different port numbers than imager.
        /// </summary>
        /// <returns>
        /// True if the connection is successfully opened.
        /// </returns>
        public bool Connect(System.Net.IPAddress ipAddress, bool useEmulator)
        {
            bool connected = false;
            lock (this)
            {
                m_online = false;

                m_ipAddress = ipAddress;
                m_useEmulator = useEmulator;

                Port port;
                Port port2;
                Port port3;
                if (useEmulator)
                {
                    // Emulator ports are derived from the imager number so several emulated
                    // imagers can share one host. For imager 1 the ports are 20000, 20001 and
                    // 30001; for imager 3 they are 20004, 20005 and 30003.
                    port = new TcpPort(ipAddress, 20000 + (2 * (m_imagerNumber - 1)));
                    port2 = new TcpPort(ipAddress, 20000 + (2  * m_imagerNumber) - 1);
                    port3 = new TcpPort(ipAddress, 30000 + m_imagerNumber);
                }
                else
                {
                    // A real imager always listens on the fixed ports 10000, 10001 and 10002,
                    // whatever the imager number.
                    port = new TcpPort(ipAddress, 10000);
                    port2 = new TcpPort(ipAddress, 10001);
                    port3 = new TcpPort(ipAddress, 10002);
                }

                // Every port feeds the same ProcessMessage handler, so an incoming message is
                // decoded the same way whichever socket it arrives on.
                m_transmitPort = new ImagerPort(port);
                m_transmitPort.ReceivedMessage += ProcessMessage;
                m_transmitPort.LostConnection += OnLostConnection;
                m_receivePort = new ImagerPort(port2);
                m_receivePort.ReceivedMessage += ProcessMessage;
                m_receivePort.LostConnection += OnLostConnection;

                m_statusPort = new ImagerPort(port3);
                m_statusPort.ReceivedMessage += ProcessMessage;
                m_statusPort.LostConnection += OnLostConnection;

                // Only the transmit and receive ports decide whether the connection succeeded. The
                // status port is never connected here, so SendRequestStatus depends on the
                // ImagerPort behind it.
                if (port.Connect(CONNECT_TIMEOUT) && port2.Connect(CONNECT_TIMEOUT))
                {
                    m_online = true;
                    // The queue, the wait handles and the worker thread are created together under
                    // m_syncRoot, so the worker never sees a half-built set.
                    lock (m_syncRoot)
                    {
                        m_queue.Clear();

                        // The semaphore starts at zero and allows up to int.MaxValue. Each
                        // Release(1) in AddMessage therefore lets exactly one queued message
                        // through.
                        m_messageSemaphore = new Semaphore(0, int.MaxValue);
                        m_hKillThreadEvent = new ManualResetEvent(false);
                        m_receivedAckEvent = new AutoResetEvent(false);
                        m_receivedResponseEvent = new AutoResetEvent(false);
                        m_responseInfo = new ResponseInfo();

                        m_messageQueueThread = new Thread(MessageQueueThread);
                        m_messageQueueThread.IsBackground = true;
                        m_messageQueueThread.Priority = ThreadPriority.AboveNormal;
                        m_messageQueueThread.Name = "ImagerMessageQ_" + m_name;
                        m_messageQueueThread.Start();
                    }

                    // This is queued after the worker starts, so it is the first message sent on a
                    // new connection. It asks for error messages over Ethernet and nothing on
                    // stdio.
                    SendLoggingRequest(ImagerLogLevels.ErrorMessages, ImagerLogLevels.None);

                    connected = true;
                }

                // Disconnect runs while this lock is still held. C# locks are reentrant, so the
                // nested lock(this) in Disconnect does not deadlock.
                if (!connected)
                {
                    Disconnect();
                    return (false);
                }

                // connection successful; tell interested parties
                EventManager.FireEvent(m_id, new ConnectedEvent());
            }

            return (true);
        }

        /// <summary>
        /// Open two TCP ports connecting to the specified imager. Emulator
        /// uses different port numbers than imager.
        /// </summary>
        /// <returns>
        /// True if the connection is successfully opened.
        /// </returns>
        public bool Connect(String ipAddress, bool useEmulator)
        {
            return Connect(System.Net.IPAddress.Parse(ipAddress), useEmulator);
        }

        /// <summary>
        /// Disconnects from both ports on the imager.
        /// </summary>
        public void Disconnect()
        {
            // The status port is neither disconnected nor cleared here. A later Connect replaces
            // it without closing the old one.
            lock (this)
            {
                m_online = false;

                if (m_receivePort != null)
                {
                    m_receivePort.Disconnect();
                    m_receivePort = null;
                }

                if (m_transmitPort != null)
                {
                    m_transmitPort.Disconnect();
                    m_transmitPort = null;
                }

                // This lock is on m_queue, not on m_syncRoot, which the worker holds while it
                // waits for an ACK. Clearing the queue therefore does not wait for an exchange
                // already in progress.
                lock (m_queue)
                {
                    m_queue.Clear();
                }
                if (m_messageQueueThread != null)
                {
                    // Stop the background thread
                    try
                    {
                        // The kill event is index 0 in the worker's wait array, so it wins over a
                        // signalled semaphore. The worker gets one second to finish before it is
                        // aborted.
                        m_hKillThreadEvent.Set();
                        // The worker holds m_syncRoot for a whole ACK wait, which can last 15 to
                        // 60 seconds. In that case the join times out and the thread is aborted.
                        if (!m_messageQueueThread.Join(1000))
                        {
                            m_messageQueueThread.Abort();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // This is okay; thread is now dead.
                    }

                    m_messageQueueThread = null;

                    // The handles are closed only after the worker has stopped or been aborted.
                    // Closing them while it still waits on them would make its wait fail.
                    m_hKillThreadEvent.Close();
                    m_hKillThreadEvent = null;

                    m_messageSemaphore.Close();
                    m_messageSemaphore = null;

                    m_receivedAckEvent.Close();
                    m_receivedAckEvent = null;

                    m_receivedResponseEvent.Close();
                    m_receivedResponseEvent = null;

                    m_responseInfo = null;
                }
            }
        }

        /// <summary>
        /// This thread in dedicated to handling the message queue
        /// between the host controller and the imager.
        /// </summary>
        private void MessageQueueThread()
        {
            // Only DebugStatus reads this flag. It is set here and cleared in the finally block,
            // whatever way the thread ends.
            m_messageQueueThreadRunning = true;
            WaitHandle[] waitHandles = new WaitHandle[2];
            bool kill = false;

            // Set up the wait handles - NOTE: order is important here!
            waitHandles[0] = m_hKillThreadEvent;
            // WaitAny returns the lowest signalled index. With the kill event at index 0, a
            // shutdown request takes precedence over pending messages.
            waitHandles[1] = m_messageSemaphore;

            try
            {

                while (!kill)
                {
                    // Waith for the kill thread wait handle to be set...
                    int result = ThreadUtil.WaitAny(waitHandles, m_keepAlivePeriod, false);

                    // All queue traffic, including the whole send, ACK wait and response wait,
                    // runs under m_syncRoot. Only one command is ever in flight.
                    lock (m_syncRoot)
                    {
                        // A timeout means the host sent nothing for KeepAlivePeriod milliseconds,
                        // so a keep-alive is queued. The AddMessage call releases the semaphore,
                        // and the next loop pass sends it.
                        if (result == -1) // Timed out...
                        {
                            if (m_online && m_keepAlivesEnabled)
                            {
                                this.AddMessage((byte)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG);
                                m_lastRequestStatusTime = DateTime.UtcNow;
                            }
                        }
                        else if (result == 0)
                        {
                            // A kill ends the loop. Messages still queued at that point are never
                            // sent.
                            kill = true;
                        }
                        else if (result == 1) // Semaphore signaled...
                        {
                            // While offline, a semaphore signal uses up one release without
                            // dequeuing anything. The message stays in the queue with fewer
                            // releases left than queued items.
                            if (m_online)
                            {
                                // Hack with forced status
                                TimeSpan timeSinceLastRequest = DateTime.UtcNow - m_lastRequestStatusTime;

                                // Under a steady stream of commands the wait never times out. This
                                // check makes sure a keep-alive still goes out at least once every
                                // KeepAlivePeriod. The keep-alive joins the back of the queue
                                // rather than going first.
                                if (timeSinceLastRequest.TotalMilliseconds > KeepAlivePeriod)
                                {
                                    this.AddMessage((byte)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG);
                                    m_lastRequestStatusTime = DateTime.UtcNow;
                                }

                                Message msg = null;
                                lock (m_queue)
                                {
                                    if (m_queue.Count > 0)
                                    {
                                        msg = m_queue.Dequeue();
                                    }
                                }

                                if (msg != null)
                                {
                                    // SentMessage is recorded before Send. When the ACK comes in,
                                    // ProcessMessage reads SentMessage to decide whether to log it
                                    // and whether to raise an event.
                                    lock (m_responseInfo)
                                    {
                                        m_responseInfo.SentMessage = msg;
                                        // A ResponseCommandId of zero means only an ACK is
                                        // expected. Otherwise, after the ACK the worker also waits
                                        // up to ResponseTimeout for a separate response.
                                        if (msg.ResponseCommandId != 0)
                                        {
                                            m_responseInfo.Waiting = true;
                                        }
                                    }
                                    // on the host side, keep alive messages are processed slightly differently than other messages
                                    if ((msg.CommandId != (int)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG) && (msg.CommandId != (int)V4Messages.MessageIDs.COMM_REQUEST_STATUS))
                                    {
                                        Logger.AddLog(LogType.Debug, m_name, "Sending message 0x{0:x} ({1}) to imager", msg.CommandId, V4Messages.GetMessageName((byte)msg.CommandId));
                                    }
                                    // When Send fails, no ACK wait happens and nothing is
                                    // reported. The message has already been removed from the
                                    // queue and is dropped.
                                    if (m_transmitPort.Send(msg))
                                    {
                                        // Wait for Ack...
                                        int waitTime = m_ackTimeout;
                                        switch (msg.CommandId)
                                        {
                                            case (int)V4Messages.MessageIDs.COMM_START_PRINT:

                                                // With image preview enabled, m_ackTimeout itself is
                                                // raised to 60000 ms. It stays raised for every
                                                // later command until an IMAGE_PREVIEW_DATA message
                                                // sets it back to 15000.
                                                if (m_imagePreviewEnabled == true)
                                                {
                                                    m_ackTimeout = 60000;
                                                    waitTime = m_ackTimeout;
                                                }
                                                break;
                                            // Only this one send uses 30000 ms. m_ackTimeout is
                                            // left unchanged.
                                            case (int)V4Messages.MessageIDs.COMM_LOAD_COMMUNICATIONS_CONFIG: waitTime = 30000; break;
                                        }
                                        // Log the time out message...
                                        if (msg.CommandId != (int)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG)
                                        {
                                            Logger.AddLog(LogType.Debug, m_name, "Waiting for ack - timeout = {0} MsgID = 0x{1:x}", waitTime, msg.CommandId);
                                        }

                                        // Wait for an ack (or timeout)
                                        if (m_receivedAckEvent.WaitOne(waitTime, false) == true)
                                        {
                                            if (msg.CommandId != (int)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG)
                                            {
                                                Logger.AddLog(LogType.Debug, m_name, "ACK received for 0x{0:x}", msg.CommandId);
                                            }

                                            // ProcessMessage sets m_receivedResponseEvent when
                                            // the awaited response arrives; on a timeout
                                            // ProcessResponse receives null.
                                            if (m_responseInfo.Waiting == true)
                                            {
                                                // Wait for response to be received (or timeout)
                                                ResponseInfo response = null;
                                                if (m_receivedResponseEvent.WaitOne(msg.ResponseTimeout, false) == true)
                                                {
                                                    lock (m_responseInfo)
                                                    {
                                                        response = m_responseInfo;
                                                        // A fresh ResponseInfo replaces the old one for the
                                                        // next message. The object used as the lock is
                                                        // swapped inside its own lock, and the next
                                                        // lock(m_responseInfo) uses the new instance.
                                                        m_responseInfo = new ResponseInfo();
                                                    }
                                                }
                                                else
                                                {
                                                    // timed out waiting for response
                                                    lock (m_responseInfo)
                                                    {
                                                        m_responseInfo = new ResponseInfo();
                                                    }
                                                }
                                                ProcessResponse(msg, response);
                                            }
                                        } // m_receivedAckEvent.WaitOne ( )
                                        else
                                        {
                                            // A missing ACK is reported as a lost connection. The
                                            // worker keeps running and keeps the queue, and it
                                            // does not set m_online to false.
                                            Logger.AddLog(LogType.Info, m_name, "(Imager.cs) Timed out waiting for an ACK to 0x{0:x}", msg.CommandId);
                                            this.OnLostConnection();
                                        }
                                    } // m_transmitPort.Send
                                }
                            }
                        }
                    }
                }   // while
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and the worker thread. Queued messages are not sent
                // after that until Disconnect and Connect build a new worker.
                Logger.AddLog(LogType.Critical, m_name, "Unhandled exception in message queue {0}: {1}", m_name, ex.Message);
                Logger.AddLog(LogType.Critical, m_name, "Unhandled exception in message queue {0}: {1}", m_name, ex.StackTrace);
            }
            finally 
            { 
                m_messageQueueThreadRunning = false;
            }

        }   // Imager::MessageQueueThread

        /// <summary>
        /// Allows deserialization of message object from incoming data.
        /// </summary>
        private void ReadObject(byte[] data, IBinaryReadWrite imagerMessage)
        {
            // ReadObject swallows every read error. A short or malformed payload leaves the
            // message with whatever fields were read before the error, and it is still published.
            MemoryStream stream = new MemoryStream(data);
            BrarimexBinaryReader br = new BrarimexBinaryReader(stream, true);
            try
            {
                imagerMessage.Read(br);
            }
            catch (Exception)
            {
            }
            br.Close();
            stream.Close();
        }

        /// <summary>
        /// Processes incoming ethernet message from imager.
        /// </summary>
        private void ProcessMessage(int commandId, byte[] data, int partialMessageSequenceNumber, bool endPartialMessage)
        {
            // This runs on the port's receive thread, not on the queue worker. Events are
            // therefore fired from that thread, and shared fields such as m_ackTimeout and
            // m_status are written here without m_syncRoot.
            // The response a sent message waits for is stored and wakes the worker; it is still
            // handled below like any other message.
            // Before Connect and after Disconnect there is no ResponseInfo.
            ResponseInfo responseInfo = m_responseInfo;
            if (responseInfo != null)
            {
                lock (responseInfo)
                {
                    if (responseInfo.Waiting && responseInfo.SentMessage.ResponseCommandId == commandId)
                    {
                        responseInfo.ReceivedMessage = data;
                        m_receivedResponseEvent.Set();
                    }
                }
            }
            switch (commandId)
            {
                #region Non
                /*-----------------------------------------------*\
                |                    POWER_UP_MSG                 |
                | Message ID: 1, Size: V4Messages.PowerUpMsg.Size|
                \*-----------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_POWER_UP_MSG:
                    {
                        V4Messages.PowerUpMsg powerUpMsg = new V4Messages.PowerUpMsg();
                        ReadObject(data, powerUpMsg);
                        // VersionNumber drives IsSupportedByFirmware. It stays 0 until a POWER_UP
                        // message arrives, and with 0 the preview-command check finds no V4
                        // hardware and lets IMAGE_PREVIEW through.
                        VersionNumber = powerUpMsg.FirmwareRevision;
                        Logger.AddLog(LogType.Info, m_name, String.Format("Received POWER_UP_MSG, FW:{0}", powerUpMsg.FirmwareRevision));
                        EventManager.FireEvent(m_id, new PowerUpEvent(powerUpMsg));
                        break;
                    }

                #region Non
                /*---------------------------------------------*\
                |                    ACK                       |
                | Message ID: 9, Size: V4Messages.AckMsg.Size  |
                \*---------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_ACKNOWLEDGE:
                    {
                        V4Messages.AcknowledgeMsg ackMsg = new V4Messages.AcknowledgeMsg();
                        ReadObject(data, ackMsg);

                        // Check m_responseInfo.SentMessage first as it is a rather frequent occurance.
                        if (m_responseInfo.SentMessage.CommandId != (int)V4Messages.MessageIDs.COMM_REQUEST_STATUS)
                        {
                            if (m_responseInfo.SentMessage.CommandId != (int)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG)
                            {
                                Logger.AddLog(LogType.Debug, m_name, "Received ACK for message 0x{0:x} ({1}) from imager", ackMsg.messageID, V4Messages.GetMessageName(ackMsg.messageID));
                            }

                            // ACKs publish a ReceivedAckEvent only for LOAD_EMBEDDED_DATABASE. All
                            // other ACKs just release the waiting worker.
                            switch (ackMsg.messageID)
                            {
                                case (int)V4Messages.MessageIDs.COMM_LOAD_EMBEDDED_DATABASE:
                                    EventManager.FireEvent(
                                        m_id,
                                        new ReceivedAckEvent(ackMsg.messageID, ackMsg.responseCode, ackMsg.encoderCount));
                                    break;
                                default:
                                    break;
                            }
                        }  

                        // Setting the AutoResetEvent wakes the worker's ACK wait. ACKs for status
                        // and keep-alive messages skip the logging above but still reach this
                        // line.
                        m_receivedAckEvent.Set();
                        break;
                    }

                #region Non
                /*--------------------------------------------------*\
                |                   RASTER_BUFFER_READY_FOR_DATA     |
                | Message ID: 6, Size: V4Messages.RasterBufferMemoryState |
                \*--------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_RASTER_BUFFER_READY_FOR_DATA:
                    {
                        V4Messages.RasterBufferReadyForData readyMsg = new V4Messages.RasterBufferReadyForData();
                        ReadObject(data, readyMsg);
                        Logger.AddLog(LogType.Debug, m_name, "Received RASTER_BUFFER_READY_FOR_DATA: bnum({0}), remain({1}), printed({2}), last({3})",
                            readyMsg.ucBufferNum, readyMsg.ucNumFPGABuffsRemaining, readyMsg.pagePrinted, readyMsg.uliPageNumber);
                        EventManager.FireEvent(m_id, new RasterBufferReadyForDataEvent(readyMsg));
                        break;
                    }

                #region Non
                /*------------------------------------------------*\
                |                     READY_TO_PRINT             |
                | Message ID: 38, Size: NA                        |
                \*------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_READY_TO_PRINT:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received READY_TO_PRINT from imager");
                        EventManager.FireEvent(m_id, new ReadyToPrintEvent());
                        break;
                    }

                #region Non
                /*----------------------------------------------------*\
                |                       IMAGER_LOG                   |
                | Message ID: 73, Size: V4Message.ImagerLogMessage   |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_IMAGER_LOG:
                    {
                        V4Messages.ImagerLogMessage logMsg = new V4Messages.ImagerLogMessage();
                        ReadObject(data, logMsg);

                        try
                        {
                            Logger.AddLog(LogType.Important, m_name, "Imager log message: " + logMsg.logMessage);
                        }
                        catch (Exception)
                        {
                        }

                        EventManager.FireEvent(m_id, new ImagerLogEvent(logMsg.logMessage));
                        break;
                    }

                #region Non
                /*--------------------------------------------*\
                |                     IO_STATES              |
                | Message ID: 102, Size: V4Messages.IoStates |
                \*--------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_IO_STATES:
                    {
                        V4Messages.IoStates ioMsg = new V4Messages.IoStates();
                        ReadObject(data, ioMsg);

                        Logger.AddLog(LogType.Debug, m_name, "Received IO_STATES from imager");
                        EventManager.FireEvent(m_id, new IoStatesEvent(
                                ioMsg.numInputsReported, ioMsg.numOutputsReported,
                                ioMsg.inputs, ioMsg.outputs));
                        break;
                    }

                #region Non
                /*----------------------------------------------------*\
                |                       IMAGER_ERROR                   |
                | Message ID: 52, Size: V4Message.ImagerError         |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_IMAGER_ERROR:
                    {
                        V4Messages.ImagerError errorMsg = new V4Messages.ImagerError();
                        ReadObject(data, errorMsg);

                        Logger.AddLog(LogType.Error, m_name, "Received IMAGER_ERROR : {0} - {1}", errorMsg.ErrorCode, errorMsg.ErrorData);

                        EventManager.FireEvent(m_id, new ImagerErrorEvent(errorMsg));
                    }
                    break;

                #region Non
                /*----------------------------------------------------*\
                |                       IMAGER_WARNING                 |
                | Message ID: 104, Size: V4Message.ImagerWarning       |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_IMAGER_WARNING:
                    {
                        V4Messages.ImagerWarning warningMsg = new V4Messages.ImagerWarning();
                        ReadObject(data, warningMsg);
                        Logger.AddLog(LogType.Warning, m_name, "Received IMAGER_WARNING : {0}", warningMsg.ToString());
                        // An ImagerBufferEmpty warning is logged but not published as an event.
                        if (warningMsg.warningCode == (UInt32)ImagerWarnings.ImagerBufferEmpty)
                        {
                            // Ignore this, because it seems to always happen when a pag eis finished.
                            break;
                        }
                        EventManager.FireEvent(m_id, new ImagerWarningEvent(warningMsg));
                        break;
                    }

                #region Non
                /*----------------------------------------------------*\
                |                       IMAGER_INPUT_CHANGED           |
                | Message ID: 71, Size: V4Message.InputLevelChanged    |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_INPUT_LEVEL_CHANGED:
                    {
                        V4Messages.InputLevelChanged inputLevelChanged = new V4Messages.InputLevelChanged();
                        ReadObject(data, inputLevelChanged);

                        // Input indexes in the event are zero-based positions in inputStates. One
                        // event fires for each input flagged as changed, and all of them share the
                        // message's encoder tick count.
                        for (int i = 0; i < inputLevelChanged.inputStates.Length; ++i)
                        {
                            if (inputLevelChanged.inputStates[i].inputChanged)
                            {
                                bool value = inputLevelChanged.inputStates[i].inputstate != 0;
                                EventManager.FireEvent(m_id, new ImagerInputChangedEvent(i, value, inputLevelChanged.encoderTicks));
                            }
                        }
                        break;
                    }

                #region Non
                /*--------------------------------------------*\
                |                     IMAGER_STATUS          |
                | Message ID: 142, Size: V4Messages.ImagerStatus |
                \*--------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_IMAGER_STATUS:
                    {
                        V4Messages.ImagerStatus imagerStatus = new V4Messages.ImagerStatus();
                        ReadObject(data, imagerStatus);

                        // The cached ImagerStatus instance is updated in place and passed along
                        // with the event. Every ImagerStatusEvent refers to the same object, which
                        // later messages overwrite.
                        m_status.UpdateStatus(imagerStatus);
                        EventManager.FireEvent(m_id, new ImagerStatusEvent(m_status));
                        break;
                    }

                #region Non
                /*----------------------------------------------------*\
                |                       IMAGER_PRINT_JOBS_ID           |
                | Message ID: 117, Size: V4Message.PrintJobsList       |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_PRINT_JOBS_LIST:
                    {
                        V4Messages.PrintJobsList printJobs = new V4Messages.PrintJobsList();
                        ReadObject(data, printJobs);
                        EventManager.FireEvent(m_id, new ImagerPrintJobsListEvent(printJobs));
                        break;
                    }

                #region Non
                /*------------------------------------------------*\
                |                     PURGE_DONE                 |
                | Message ID: 25, Size: NA                        |
                \*------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_PURGE_DONE:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received PURGE_DONE");
                        EventManager.FireEvent(m_id, new V4Messages.PurgeDone());
                        break;
                    }

                #region Non
                /*------------------------------------------------*\
                |                     INK_LEVEL_ALERT            |
                | Message ID: 136, Size: ???                      |
                \*------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_INK_LEVEL_ALERT:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received INK_LEVEL_ALERT");
                        break;
                    }

                #region Non
                /*----------------------------------------------------*\
                |                       PEN_IDS                        |
                | Message ID: 131, Size: V4Messages.PenIdsResponse     |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_PEN_IDS:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received PEN_IDS");
                        V4Messages.PenIdsResponse penIds = new V4Messages.PenIdsResponse();
                        ReadObject(data, penIds);
                        EventManager.FireEvent(m_id, new ImagerPenIdsEvent(penIds));
                        break;
                    }

                #region Non
                /*--------------------------------------------------------*\
                |                       READ_FPGA_DATA_FOR_HOST            |
                | Message ID: 18, Size: V4Messages.ReadFpgaRegisterResponse|
                \*--------------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_READ_FPGA_DATA_FOR_HOST:
                    {
                        V4Messages.ReadFpgaRegisterResponse readFpgaResponse = new V4Messages.ReadFpgaRegisterResponse();
                        ReadObject(data, readFpgaResponse);
                        Logger.AddLog(LogType.Debug, m_name, "Received READ_FPGA_REGISTER response from imager:  address=0x{0:x8}, data=0x{1:x8}",
                            readFpgaResponse.fpgaAddress, readFpgaResponse.fpgaData);
                        EventManager.FireEvent(m_id, new ReadFpgaDataForHostEvent(readFpgaResponse));
                        break;
                    }
                #region Non
                /*----------------------------------------------------*\
                |                   EMBEDDED_DATABASE_FILE             |
                | Message ID: 157, Size: V4Messages.RequestEmbeddedDatabaseResponse |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_REQUEST_EMBEDDED_DATABASE_RESPONSE:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received EMBEDDED_DATABASE_FILE");
                        // The partial-message sequence and end flag are passed to the reader. Each
                        // chunk is appended to a file, and the event fires only on the final
                        // chunk.
                        V4Messages.RequestEmbeddedDatabaseResponse dataFile = new V4Messages.RequestEmbeddedDatabaseResponse(partialMessageSequenceNumber, endPartialMessage);
                        ReadObject(data, dataFile);
                        Logger.AddLog(LogType.Debug, m_name, "Received EMBEDDED_DATABASE_FILE, Seq: {0}, DataLength: {1}, endOfMessage: {2}", partialMessageSequenceNumber, dataFile.data.Length, endPartialMessage.ToString());
                        this.SaveEmbeddedDataFile(dataFile.data, partialMessageSequenceNumber, endPartialMessage);
                        break;
                    }

                #region Non
                /*----------------------------------------------------*\
                |                   RECORD_COUNT                       |
                | Message ID: 160, Size: V4Messages.RequestRecordCountResponse      |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_REQUEST_RECORDS_RESPONSE:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received RECORD_COUNT");
                        V4Messages.RequestRecordCountResponse recordCount = new V4Messages.RequestRecordCountResponse();
                        ReadObject(data, recordCount);
                        EventManager.FireEvent(m_id, new ImagerRecordCountEvent(recordCount.recordCount));
                        break;
                    }
                #region Non
                /*----------------------------------------------------*\
                |                   PAGE_LOADED_NOTIFICATION           |
                | Message ID: 135, Size: V4Messages.PageLoadedNotification      |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_PAGE_LOADED_NOTIFICATION:
                    {
                        V4Messages.PageLoadedNotification pageLoadedMessage = new V4Messages.PageLoadedNotification();
                        ReadObject(data, pageLoadedMessage);
                        EventManager.FireEvent(m_id, new ImagerPageLoadedNotificationEvent(pageLoadedMessage.encoderCount, pageLoadedMessage.ucNumBuffersRemaining, pageLoadedMessage.uliPageNumber));
                        break;
                    }
                #region Non
                /*----------------------------------------------------*\
                |                   READ_BULK_DATA_RETURN              |
                | Message ID: 162, Size: V4Messages.ReadBulkDataReturn  |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_READ_BULK_DATA_RETURN:
                    {
                        V4Messages.ReadBulkDataReturn readBulkDataReturn = new V4Messages.ReadBulkDataReturn();
                        ReadObject(data, readBulkDataReturn);
                        Logger.AddLog(LogType.Debug, m_name, "Received READ_BULK_DATA_RETURN response from imager:  address=0x{0:x8}, data count = {1}",
                           readBulkDataReturn.startAddress, readBulkDataReturn.data.Length);
                        EventManager.FireEvent(m_id, new ReadBulkDataReturnEvent(readBulkDataReturn));
                        break;
                    }
                #region Non
                /*----------------------------------------------------*\
                |                   IMAGE_PREVIEW_DATA                 |
                | Message ID: 180, Size: V4Messages.ImagePreviewData  |
                \*----------------------------------------------------*/
                #endregion Non
                case (int)V4Messages.MessageIDs.COMM_IMAGE_PREVIEW_DATA:
                    {
                        V4Messages.ImagePreviewData newImagePreviewData = new V4Messages.ImagePreviewData();
                        ReadObject(data, newImagePreviewData);

                        // Restore the default ACK timeout.
                        m_ackTimeout = 15000;

                        Logger.AddLog(LogType.Info, m_name, "Received IMAGE_PREVIEW_DATA response from imager: PageNumber {0}, Image {1}x{2} pixels.",
                           newImagePreviewData.PageNumber, newImagePreviewData.M_Width_Pixels, newImagePreviewData.M_Height_Pixels);

                        EventManager.FireEvent(m_id, newImagePreviewData);
                        break;
                    }
                default:
                    {
                        Logger.AddLog(LogType.Debug, m_name, "Received unknown message 0x{0:x}", commandId);
                        break;
                    }
            }   // switch (msgID)
        }   // Imager::ProcessMessage

        /// <summary>
        /// Adds a message to the internal imager message queue.
        /// </summary>
        private void AddMessage(byte commandId)
        {
            AddMessage(new Message(commandId));
        }
        /// <summary>
        /// Adds a message to the internal imager message queue.
        /// </summary>
        private void AddMessage(byte commandId, IBinaryReadWrite msg)
        {
            AddMessage(new Message(commandId, msg));
        }
        /// <summary>
        /// Adds a message to the internal imager message queue.
        /// </summary>
        private void AddMessage(byte commandId, IBinaryReadWrite msg, byte[] dataBuffer)
        {
            AddMessage(new Message(commandId, msg, dataBuffer));
        }
        /// <summary>
        /// Adds a message to the internal imager message queue.
        /// </summary>
        private void AddMessage(Message msg)
        {
            // Unsupported commands are dropped with a warning and no error, so callers get no
            // failure signal.
            if (!IsSupportedByFirmware(msg.CommandId))
            {
                Logger.AddLog(LogType.Warning, m_name, "Imager {0}(Firmware protocol {1}) does not support command {2}", Name, VersionNumber, msg.CommandId);
                return;
            }
            lock (m_queue)
            {
                m_queue.Enqueue(msg);
            }

            // Before Connect or after Disconnect the semaphore is null. Messages still queue but
            // are not signalled, and the next Connect clears the queue.
            if (m_messageSemaphore != null)
            {
                // This will signal the background thread that a command has been
                // added to its queue.
                m_messageSemaphore.Release(1);
            }
        }

        /// <summary>
        /// Sends PEN_CONFIG message to imager. This configures the imager for all
        /// eight head data (pen), lense magnification, head stacking configuration,
        /// resulution, print modes, start delays, and other machine dependent
        /// parameters.
        /// </summary>
        public void SendPenConfiguration(V4Messages.SetPenConfiguration penConfig)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_PEN_CONFIG, penConfig);
        }

        /// <summary>
        /// Sends LOAD_STITCH_TABLE message to imager. This tells the imager how to deal
        /// with pen-to-pen (standard) stitching.
        /// </summary>
        public void SendLoadStitchTable(byte penId, uint tableLength, ushort[] table)
        {
            V4Messages.LoadStitchTable loadStitchTable = new V4Messages.LoadStitchTable();
            V4Messages.StitchTable stitchTable;
            stitchTable.penId = penId;
            stitchTable.tableLength = tableLength;
            stitchTable.table = table;
            loadStitchTable.stitchTable = stitchTable;
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_STITCH_TABLE, loadStitchTable);
        }
        public void SendLoadStitchTableZeroOffset(byte penId, uint tableLength, ushort[] table)
        {
            V4Messages.LoadStitchTable loadStitchTable = new V4Messages.LoadStitchTable();
            V4Messages.StitchTable stitchTable;
            stitchTable.penId = penId;
            stitchTable.tableLength = tableLength;
            stitchTable.table = table;
            loadStitchTable.stitchTable = stitchTable;
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_STITCH_TABLE_ZERO_OFFSET, loadStitchTable);
        }

        /// <summary>
        /// Sends SET_IMAGER_CONFIG_TIPS message to imager. This configures the
        /// print tips that do not deal with pens (things like keep alive timeout,
        /// timeout to shutdown, print settle time, etc.).
        /// </summary>
        public void SendImagerConfigurationTips(V4Messages.ImagerConfigurationTips imagerConfigTips)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_SET_IMAGER_CONFIG_TIPS, imagerConfigTips);
        }

        /// <summary>
        /// Sends POWER_UP message to imager. This will cause the imager to
        /// perform startup initialization and prepare the imager for printing. 
        /// This command should be sent after successfully opening the
        /// imager communications sockets.
        /// </summary>
        public void SendPowerUp()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_POWER_UP_MSG);
        }

        /// <summary>
        /// Sends CLEAR_ALL_IMAGE_BUFFERS to imager. This will cause all the
        /// raster buffers in imager memory to b e cleared.
        /// </summary>
        public void SendClearAllImageBuffers()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_CLEAR_ALL_IMAGE_BUFFERS);
        }

        /// <summary>
        /// Sends STOP_PRINTING message to imager to stop printing. Exactly what
        /// is meant by stop printing depends on the stop argument value.
        /// </summary>
        /// <param name="stopMethod">
        /// See the discussion about imager stop method types. This should be
        /// either StopPrintMethod.Normal or StopPrintMethod.Immediate.
        /// </param>
        public void SendStopPrinting(byte stopMethod)
        {
            V4Messages.StopPrinting stopPrinting = new V4Messages.StopPrinting();
            stopPrinting.stop_arg = stopMethod;
            AddMessage((byte)V4Messages.MessageIDs.COMM_STOP_PRINTING, stopPrinting);
        }

        /// <summary>
        /// Sends PAUSE_PRINTING message to imager. This will cause any printing
        /// in progress to pause. Printing can be resumed with a call to
        /// SendResumePrinting().
        /// </summary>
        public void SendPausePrinting()
        {
            V4Messages.SensorInputEnable sensorInputEnable = new V4Messages.SensorInputEnable();
            sensorInputEnable.stop_arg = 0;
            AddMessage((byte)V4Messages.MessageIDs.COMM_SENSOR_INPUT_ENABLE, sensorInputEnable);
        }
        /// <summary>
        /// Sends RESUME_PRINTING command to imager. This will cause a paused job
        /// to resume printing. This command will NOT resume a job terminated with a
        /// call to SendStopPrinting().
        /// </summary>
        public void SendResumePrinting()
        {
            V4Messages.SensorInputEnable sensorInputEnable = new V4Messages.SensorInputEnable();
            sensorInputEnable.stop_arg = 1;
            AddMessage((byte)V4Messages.MessageIDs.COMM_SENSOR_INPUT_ENABLE, sensorInputEnable);
        }

        /// <summary>
        /// Sends ENABLE_PRINTING command to imager.
        /// </summary>
        public void SendEnablePrinting()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENABLE_PRINTING);
        }

        /// <summary>
        /// Sends GUI_IS_SHUTTING_DOWN to imager. This command is advisory in
        /// nature, letting the imager shutdown any communications in progress
        /// and close imager server ports.
        /// </summary>
        public void SendGuiShutdown()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_GUI_SHUTDOWN);
        }

        /// <summary>
        /// Sends CLEAR_PRINTING_SYSTEM command to imager. This command will
        /// stop any currently executing job and clear all the queues and buffers
        /// associated with raster data.
        /// </summary>
        public void SendClearPrintingSystem()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_CLEAR_PRINTING_SYSTEM);
        }

        /// <summary>
        /// Sends SET_RTC command to imager. This command sets the imager real time
        /// clock to the specified UTC time.
        /// </summary>
        /// <param name="utcTime">UTC target time.</param>
        public void SendSetRtc(UInt32 utcTime)
        {
            V4Messages.Utc d = new V4Messages.Utc();
            d.utcTime = utcTime;
            AddMessage((byte)V4Messages.MessageIDs.COMM_SET_RTC, d);
        }

        /// <summary>
        /// Sends SHIFT_PEN_OFFSET command to imager. This command alters the pen
        /// sensor offset value in the CSI record data database. The change is limited
        /// to 31 add-pulse names per stepper.
        /// </summary>
        /// <param name="penStallId">
        /// The pen stall number (0-<#pens-heads>)
        /// </param>
        /// <param name="penSensorOffsetShift">
        /// Number of add-pulse names to increment the pen sensor offset.
        /// </param>
        public void SendShiftPenOffset(byte penStallId, int penSensorOffsetShift)
        {
            V4Messages.ShiftPenOffset shiftPenOffset = new V4Messages.ShiftPenOffset();
            shiftPenOffset.penStallId = penStallId;
            shiftPenOffset.penSensorOffsetShift = penSensorOffsetShift;
            AddMessage((byte)V4Messages.MessageIDs.COMM_SHIFT_PEN_OFFSET, shiftPenOffset);
        }

        /// <summary>
        /// Sends START_PRINT command to imager using the specified filename.
        /// A file of this name must already be stored on the Imager.
        /// </summary>
        /// <param name="fileName">
        /// Filename of print data on imager.
        /// </param>
        public void SendStartPrintWithFilename(string fileName)
        {
            V4Messages.StartPrint startPrint = new V4Messages.StartPrint();
            startPrint.fileName = fileName;
            startPrint.jobRecord = null;
            AddMessage((byte)V4Messages.MessageIDs.COMM_START_PRINT, startPrint);
        }

        /// <summary>
        /// Sends START_PRINT command to imager using the specified data.
        /// </summary>
        /// <param name="jobData">
        /// Serialized print job data.
        /// </param>
        public void SendStartPrintWithJobData(byte[] jobData)
        {
            V4Messages.StartPrint startPrint = new V4Messages.StartPrint();
            // The job bytes go as a trailing data buffer after an empty file name.
            startPrint.fileName = "";
            startPrint.jobRecord = null;
            AddMessage((byte)V4Messages.MessageIDs.COMM_START_PRINT, startPrint, jobData);
        }

        /// <summary>
        /// Sends START_PRINT command to imager using the specified job record data.
        /// </summary>
        /// <param name="jobRecord">
        /// Raw data job.
        /// </param>
        public void SendStartPrintWithJobRecord(V4Messages.JobRecord jobRecord)
        {
            V4Messages.StartPrint startPrint = new V4Messages.StartPrint();
            startPrint.fileName = null;
            startPrint.jobRecord = jobRecord;
            AddMessage((byte)V4Messages.MessageIDs.COMM_START_PRINT, startPrint);
        }

        /// <summary>
        /// Sends STORE_PRINT_JOB command to imager using the specified job record.
        /// </summary>
        /// <param name="jobRecord">Job data.</param>
        public void SendStorePrintJob(V4Messages.JobRecord jobRecord)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_STORE_JOB, jobRecord);
        }

        /// <summary>
        /// Sends STORE_PRINT_JOB command to imager using the specified job data.
        /// </summary>
        /// <param name="jobData">Job data.</param>
        public void SendStorePrintJob(byte[] jobData)
        {
            // NOTE: jobData already has the field identifier and length as the 
            // first 8 bytes of the buffer. When we pass the buffer, it will send 
            // my message id, size, etc. in front of it.  This SHOULD create a valid
            // message of USER_FILE_COMMAND, file-specifier, file-size, data
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_STORE_JOB, null, jobData);
        }

        /// <summary>
        /// Sends STORE_INTERNAL_RIP_FONT command to imager using specified font record.
        /// </summary>
        /// <param name="fontRecord">Font data.</param>
        public void SendStoreInternalRipFont(V4Messages.FontRecord fontRecord)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_STORE_INTERNAL_RIP_FONT, fontRecord);
        }

        /// <summary>
        /// Sends STORE_INTERNAL_RIP_BITMAP command to imager using specified bitmap record.
        /// </summary>
        /// <param name="bitmapRecord">Bitmap data.</param>
        public void SendStoreInternalRipBitmap(V4Messages.BitmapRecord bitmapRecord)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_STORE_INTERNAL_RIP_BITMAP, bitmapRecord);
        }

        /// <summary>
        /// Sends DELETE_PRINT_JOB command to imager using the specified file name.
        /// </summary>
        /// <param name="fileName">Job data.</param>
        public void SendDeletePrintJob(String fileName)
        {
            V4Messages.Filename filenameMsg = new V4Messages.Filename();
            filenameMsg.fileName = fileName;
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_DELETE_JOB, filenameMsg);
        }

        /// <summary>
        /// Sends DELETE_INTERNAL_RIP_FONT command to imager using the specified file name.
        /// </summary>
        /// <param name="fileName">Font data.</param>
        public void SendDeleteInternalRipFont(String fileName)
        {
            V4Messages.Filename filenameMsg = new V4Messages.Filename();
            filenameMsg.fileName = fileName;
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_DELETE_INTERNAL_RIP_FONT, filenameMsg);
        }

        /// <summary>
        /// Sends DELETE_INTERNAL_RIP_BITMAP command to imager using the specified file name.
        /// </summary>
        /// <param name="fileName">Bitmap data.</param>
        public void SendDeleteInternalRipBitmap(String fileName)
        {
            V4Messages.Filename filenameMsg = new V4Messages.Filename();
            filenameMsg.fileName = fileName;
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_DELETE_INTERNAL_RIP_BITMAP, filenameMsg);
        }

        /// <summary>
        /// Sends SET_DEFAULT_PRINT_JOB command to imager with the specified file name.
        /// </summary>
        public void SendSetDefaultPrintJob(String fileName)
        {
            V4Messages.Filename filenameMsg = new V4Messages.Filename();
            filenameMsg.fileName = fileName;
            AddMessage((byte)V4Messages.MessageIDs.COMM_ENG_SET_DEFAULT_JOB, filenameMsg);
        }

        /// <summary>
        /// Sends SAVE_CONFIGURATION message to imager.
        /// </summary>
        /// <param name="saveConfigData">False to save configuration data.</param>
        /// <param name="saveRasterBuffers">False to save raster buffers.</param>
        /// <param name="autoRun">True to run the saved confiruation on reboot.</param>
        public void SendSaveConfiguration(bool saveConfigData, bool saveRasterBuffers, bool autoRun)
        {
            V4Messages.SaveConfiguration msg = new V4Messages.SaveConfiguration();
            msg.saveConfigData = saveConfigData;
            msg.saveRasterBuffers = saveRasterBuffers;
            msg.autoRun = autoRun;
            Logger.AddLog(LogType.Info, m_name, "Sending SAVE_CONFIGURATION");
            AddMessage((byte)V4Messages.MessageIDs.COMM_SAVE_CONFIGURATION, msg);
        }

        /// <summary>
        /// Sends PRINT_RECORD message to imager with the specified data.
        /// </summary>
        /// <param name="bufferNum">Raster buffer number to use for send.</param>
        /// <param name="pageNumber">Rip generated page number.</param>
        /// <param name="generatePulse1">True to generate pulse 1.</param>
        /// <param name="generatePulse2">True to generate pulse 2.</param>
        /// <param name="recordData">Raster data.</param>
        public void SendPrintRecord(byte bufferNum, UInt32 pageNumber, byte generatePulse1, byte generatePulse2, byte[] recordData)
        {
            V4Messages.PrintRecord msg = new V4Messages.PrintRecord();
            msg.ucBufferNum = bufferNum;
            msg.uliPageNumber = pageNumber;
            msg.ucGeneratePulse_1 = generatePulse1;
            msg.ucGeneratePulse_2 = generatePulse2;
            msg.uliByteCount = (UInt32)recordData.Length;
            msg.recordBytes = recordData;
            AddMessage((byte)V4Messages.MessageIDs.COMM_PRINT_RECORD, msg);
        }

        /// <summary>
        /// Sends LOGGING_REQUEST message to imager with the specified filters.
        /// </summary>
        /// <param name="ethernetFilter">A combination of the flags passed.</param>
        /// <param name="stdioFilter">A combination of the flags passed.</param>
        public void SendLoggingRequest(ImagerLogLevels ethernetFilter, ImagerLogLevels stdioFilter)
        {
            V4Messages.LoggingRequest msg = new V4Messages.LoggingRequest();

            msg.ethernetFilter = (UInt32)ethernetFilter;
            msg.standardIoFilter = (UInt32)stdioFilter;
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOGGING_REQUEST, msg);
        }

        /// <summary>
        /// Sends SERVER_SEND_JOB command to imager using the specified filename. The
        /// specified filename must exist on the host controller and is opened and sent to
        /// the imager.
        /// </summary>
        /// <param name="fileName">
        /// Host filename.
        /// </param>
        public void SendJob(string fileName)
        {
            FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read);
            // The file contents are placed after 14 bytes left at zero, so the buffer is 14 bytes
            // longer than the file. A single Read call is used and its return value is not
            // checked.
            byte[] buffer = new byte[14 + stream.Length];
            BinaryReader br = new BinaryReader(stream);
            br.Read(buffer, 14, (Int32)stream.Length);
            br.Close();
            stream.Close();
            AddMessage((byte)V4Messages.MessageIDs.COMM_START_PRINT, null, buffer);
        }

        /// <summary>
        /// Requests IO status from imager. The response to this command will 
        /// be generated asynchronously from the imager.
        /// </summary>
        public void SendIoStatesRequest()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_REQUEST_IO_STATES);
        }

        /// <summary>
        /// Sends an empty request message directly on the status port, bypassing
        /// the message queue. This is used to ask the imager for status.
        /// </summary>
        public void SendRequestStatus()
        {
            Message msg = new Message((byte)V4Messages.MessageIDs.COMM_KEEP_ALIVE_MSG);
            // This goes straight to the status port. It skips the queue, the firmware check and
            // ACK handling, and it throws if called before Connect.
            m_statusPort.Send(msg);
        }

        /// <summary>
        /// Sends a Write FPGA register command.
        /// </summary>
        public void SendFpgaWriteCommand(uint address, uint data)
        {
            V4Messages.WriteFpgaRegister m = new V4Messages.WriteFpgaRegister();
            m.fpgaAddress = address;
            m.fpgaData = data;
            Logger.AddLog(LogType.Debug, m_name, "Writing to imager:  address=0x{0:x8}, data=0x{1:x8}", m.fpgaAddress, m.fpgaData);
            AddMessage((byte)V4Messages.MessageIDs.COMM_WRITE_FPGA_REGISTER, m);
        }

        /// <summary>
        /// Sends a Read FPGA register command.
        /// </summary>
        public void SendFpgaReadCommand(uint address, int timeout)
        {
            V4Messages.ReadFpgaRegister m = new V4Messages.ReadFpgaRegister();
            m.fpgaAddress = address;

            Message msg = new Message((byte)V4Messages.MessageIDs.COMM_READ_FPGA_REGISTER, m);

            // A timeout of zero or less sends a plain read that waits only for the ACK.
            if (timeout > 0)
            {
                msg.SetResponseInfo((byte)V4Messages.MessageIDs.COMM_READ_FPGA_DATA_FOR_HOST, timeout);
            }

            AddMessage(msg);
        }

        /// <summary>
        /// Sends a Get Pen IDs command.
        /// </summary>
        public void SendGetPenIds()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_GET_PEN_IDS);
        }

        /// <summary>
        /// This message processes a imager response to a specific message.
        /// </summary>
        private void ProcessResponse(Message msg, ResponseInfo response)
        {
            // This only logs. The response object, null after a timeout, is ignored.
            Logger.AddLog(LogType.Debug, m_name, "ProcessResponse:  message=0x{0:x8}", msg.CommandId);
        }

        /// <summary>
        /// Sends a List Print Jobs command.
        /// </summary>
        public void SendListPrintJobs()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_LIST_PRINT_JOBS);
        }

        /// <summary>
        /// Trigger an OnDisconnect event.
        /// </summary>
        private void OnLostConnection()
        {
            Logger.AddLog(LogType.Error, m_name, "Disconnect Detected!");
            // Several ports and the ACK timeout can each raise this, so subscribers may receive
            // more than one DisconnectedEvent for a single outage.
            EventManager.FireEvent(m_id, new DisconnectedEvent());
        }

        /// <summary>
        /// Sends the PURGE_INK command.
        /// </summary>
        public void SendTestPurge()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_TEST_PURGE);
        }

        /// <summary>
        /// Sends the STACK_LIGHT_CONTROL command.
        /// </summary>
        public void SendStackLightControl(byte outputSelect, byte requestedState)
        {
            V4Messages.StackLightControl m = new V4Messages.StackLightControl();
            m.outputSelect = outputSelect;
            m.requestedState = requestedState;
            AddMessage((byte)V4Messages.MessageIDs.COMM_STACK_LIGHT_CONTROL, m);
        }

        /// <summary>
        /// Sends the GENERATE_STITCHING_TABLE command.
        /// </summary>
        public void SendGenerateStitchingTable(V4Messages.StitchTableParams info)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_GENERATE_STITCHING_TABLE, info);
        }

        /// <summary>
        /// Sends STATIC_RECORD_DATA command.
        /// </summary>
        /// <param name="recordBytes">Raw record data buffer.</param>
        public void SendInitializeStaticRecordData(byte[] recordBytes)
        {
            V4Messages.PrintRecord msg = new V4Messages.PrintRecord();
            msg.ucBufferNum = (byte)0;
            msg.uliPageNumber = (UInt32)0;
            msg.ucGeneratePulse_1 = (byte)0;
            msg.ucGeneratePulse_2 = (byte)0;
            msg.uliByteCount = (UInt32)recordBytes.Length;
            msg.recordBytes = recordBytes;
            AddMessage((byte)V4Messages.MessageIDs.COMM_STATIC_RECORD_DATA, msg);
        }

        /// <summary>
        /// Sends ALPHA_CODES command.
        /// </summary>
        /// <param name="alphaCodeData">Alpha code data.</param>
        public void SendAlphaCodesTable(byte[] alphaCodeData)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_ALPHA_CODES, null, alphaCodeData);
        }

        /// <summary>
        /// Sends COMMUNICATIONS_CONFIGURATION command to imager.
        /// </summary>
        /// <param name="portCfg">Derived connection to be configured.</param>
        public void SendCommunicationsConfiguration(V4Messages.PortConfigBase portCfg)
        {
            Logger.AddLog(LogType.Info, m_name, "Sending LOAD_COMMUNICATIONS_CONFIG");
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_COMMUNICATIONS_CONFIG, portCfg);
        }

        /// <summary>
        /// Sends PROGRAM_FPGA command to imager.
        /// </summary>
        /// <param name="Data">record to be loaded to imager.</param>
        public void SendProgramFPGA(byte[] Data)
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_FPGA_BITSTREAM, null, Data);
        }

        /// <summary>
        /// Sends LOAD_EMBEDDED_DATABASE command to imager
        /// </summary>
        public void SendLoadEmbeddedDatabase(String databaseFile)
        {
            V4Messages.LoadEmbeddedDatabase msg = new V4Messages.LoadEmbeddedDatabase();
            msg.dataFile = databaseFile;
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_EMBEDDED_DATABASE, msg);
        }

        /// <summary>
        /// Sends REQUEST_EMBEDDED_DATABASE command to imager
        /// </summary>
        public void SendRequestEmbeddedDatabase()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_REQUEST_EMBEDDED_DATABASE);
        }

        /// <summary>
        /// Sends CLEAR_EMBEDDED_DATABASE command to imager
        /// </summary>
        public void SendClearEmbeddedDatabase()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_CLEAR_EMBEDDED_DATABASE);
        }

        /// <summary>
        /// Sends COMM_REQUEST_RECORDS command to imager
        /// </summary>
        public void SendRequestRecordCount()
        {
            AddMessage((byte)V4Messages.MessageIDs.COMM_REQUEST_RECORDS);
        }

        /// <summary>
        /// Save Embedded Database to a file
        /// </summary>
        public void SaveEmbeddedDataFile(byte[] data, int partialMessageSequenceNumber, bool endPartialMessage)
        {
            String tempPath = Utils.GetUserStorageFolder();
            tempPath = Path.Combine(tempPath, "Temp");

            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // The file name uses this object's Guid. Each Imager instance writes its own file and
            // overwrites it on each new transfer.
            String fileName = String.Format("DataFile_{0}.ijdb", Id.ToString());
            String path = Path.Combine(tempPath, fileName);

            FileStream f = null;
            BinaryWriter w = null;

            long totalLength = 0;

            try
            {
                // Sequence number 1 truncates the file and any later number appends to it. Chunks
                // are assumed to arrive in order, starting from 1.
                if (partialMessageSequenceNumber == 1)
                {
                    f = new FileStream(path, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    f = new FileStream(path, FileMode.Append, FileAccess.Write);
                }
                if (f != null)
                {
                    w = new BinaryWriter(f);
                    w.Write(data);

                    // The reported length is the whole file size after this chunk is written, not
                    // the size of the chunk.
                    totalLength = w.BaseStream.Length;
                }
            }
            catch (Exception e)
            {
                Logger.AddLog(LogType.Error, m_name, "Error retrieving embedded database file {0}: {1}", path, e.Message);
            }
            finally
            {
                if (w != null)
                {
                    w.Close();
                }
            }

            // The event fires even when writing failed. In that case the length is 0.
            if (endPartialMessage)
            {
                EventManager.FireEvent(m_id, new ImagerEmbeddedDatabaseFileEvent(path, totalLength));
            }
        }

        public void SendOutputControl(int outputIndex, byte delayMode, UInt32 delayDuration, byte delayMultiplier, byte pulseMode, UInt32 pulseDuration, byte pulseMultiplier)
        {
            V4Messages.PulseOutputConfigOld m = new V4Messages.PulseOutputConfigOld();
            m.ucChannelNumber = (byte)outputIndex;
            m.ucDelayMode = delayMode;
            m.uliDelayDuration = delayDuration;
            m.ucDelayMultiplier = delayMultiplier;
            m.ucPulseMode = pulseMode;
            m.uliPulseDuration = pulseDuration;
            m.ucPulseMultiplier = pulseMultiplier;

            // The output index is used both as the channel number and as the output assignment.
            m.ucOutputAssign = (byte)outputIndex;

            AddMessage((byte)V4Messages.MessageIDs.COMM_PULSE_OUTPUT_CONFIG, m);
        }

        public void SendOutputChannel(int outputNumber, bool value)
        {
            V4Messages.SetOutputChannel msg = new V4Messages.SetOutputChannel();
            // Callers pass one-based output numbers, and the wire uses zero-based ones. Output 1
            // becomes channel 0. Output 0 wraps to 255 after the byte cast.
            msg.outputChannelNum = (byte)(outputNumber - 1);
            msg.outputValue = (byte)(value ? 1 : 0);
            AddMessage((byte)V4Messages.MessageIDs.COMM_SET_OUTPUT_CHANNEL, msg);
        }
        public void SendTriggerPulseGenerator(int outputNumber)
        {
            V4Messages.TriggerPulseGenerator msg = new V4Messages.TriggerPulseGenerator();
            msg.outputChannelNum = (byte)(outputNumber - 1);
            AddMessage((byte)V4Messages.MessageIDs.COMM_TRIGGER_PULSE_GENERATOR, msg);
        }

        public void SendInputControl(int inputIndex, InputChangeNotificationType changeType)
        {
            V4Messages.InputControl m = new V4Messages.InputControl();
            m.inputIndex = (byte)inputIndex;
            m.changeDirection = (byte)changeType;
            AddMessage((byte)V4Messages.MessageIDs.COMM_INPUT_CONTROL, m);
        }

        public void SendLoadInkManagementTables(V4Messages.LoadInkManagementTables command)
        {
            Logger.AddLog(LogType.Info, m_name, "Sending LOAD_INK_MANAGEMENT_TABLES");
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_INK_MANAGEMENT_TABLES, command);
        }

        /// <summary>
        /// Sends COMM_READ_BULK_DATA command to imager.
        /// </summary>
        /// <param name="startAddress">The register address of the first 32 bit register of the bulk data query.</param>
        /// <param name="readLength">The number of 32 bit registers to read.</param>
        /// <param name="incrementAddress">Whether or not to increment the address while reading data.</param>
        public void SendReadBulkCommand(UInt32 startAddress, UInt32 readLength, bool incrementAddress)
        {
            Logger.AddLog(LogType.Info, m_name, "Sending READ_BULD_DATA");
            V4Messages.ReadBulkData msg = new V4Messages.ReadBulkData();
            msg.startAddress = startAddress;
            msg.readLength = readLength;
            msg.incrementAddress = (byte)(incrementAddress ? 1 : 0);

            AddMessage((byte)V4Messages.MessageIDs.COMM_READ_BULK_DATA, msg);
        }

        public void SendLoadInkDatabase(String databaseContents)
        {
            V4Messages.LoadInkDatabase msg = new V4Messages.LoadInkDatabase();
            msg.schemaRevision = 0;
            msg.contents = databaseContents;
            Logger.AddLog(LogType.Info, m_name, "Sending LOAD_INK_DATABASE");
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_USER_DATABASE, msg);
        }

        public string DebugStatus()
        {
            return string.Format("Message queue thread is {0}", m_messageQueueThreadRunning ? "ON" : "OFF");
        }

        public void SendImagePreview(bool enablePreview)
        {
            // This flag is set at once, but the 60000 ms ACK timeout only takes effect at the next
            // START_PRINT.
            m_imagePreviewEnabled = enablePreview;
            V4Messages.ImagePreview imagePreviewRequest = new V4Messages.ImagePreview();

            if (enablePreview)
            {
                imagePreviewRequest.Next_Buffer = 1;
                imagePreviewRequest.SendOnStaticChanges = 1;
            }
            else
            {
                imagePreviewRequest.Next_Buffer = 0;
                imagePreviewRequest.SendOnStaticChanges = 0;
                imagePreviewRequest.Page_ID = 0;
                imagePreviewRequest.BufferModulo = 0;
            }

            imagePreviewRequest.BufferFormat = 0;
            imagePreviewRequest.ImagerPolarity = 0;
            imagePreviewRequest.FormatData = 0;

            Logger.AddLog(LogType.Info, m_name, "Sending IMAGE_PREVIEW");
            AddMessage((byte)V4Messages.MessageIDs.COMM_IMAGE_PREVIEW, imagePreviewRequest);
        }

        public static JetEngineHardwareType GetHardwareType(UInt32 firmwareVersion)
        {
            JetEngineHardwareType hardwareType = JetEngineHardwareType.Unknown;

            // The thresholds are checked from highest to lowest, and each limit is exclusive. For
            // example, 9000000 maps to V5, 5000001 maps to V5, and 2000000 or less maps to
            // Unknown.
            if (firmwareVersion > 9000000)
            {
                hardwareType = JetEngineHardwareType.V7Hardware;
            }
            else if (firmwareVersion > 5000000)
            {
                hardwareType = JetEngineHardwareType.V5Hardware;
            }
            else if (firmwareVersion > 2000000)
            {
                hardwareType = JetEngineHardwareType.V4Hardware;
            }

            return hardwareType;
        }

        private bool IsSupportedByFirmware(int commandID)
        {
            FW_Version fwVersion = new FW_Version(VersionNumber);
            // Imager stand alone DCSs can't support the new data collection feature.
            // Their minor version is 17
            if (commandID == (int)V4Messages.MessageIDs.COMM_IMAGE_PREVIEW)
            {
                // IMAGE_PREVIEW is refused on V4 hardware and on firmware whose minor version is
                // 17. Every other command is always allowed.
                if (GetHardwareType(VersionNumber) == JetEngineHardwareType.V4Hardware || (fwVersion.Valid && fwVersion.Minor == 17) )
                {
                    return false;
                }
            }
            return true;
        }
        
        public void SendSetPenInkLevel(byte penID, Int64 count)
        {
            V4Messages.SetPenInkLevel cmd = new V4Messages.SetPenInkLevel();

            cmd.PenID = penID;
            // The 64-bit count is split into 32-bit halves. For example, 0x100000005 becomes
            // Lcount 5 and Ucount 1. A negative count keeps its sign bits in Ucount.
            cmd.Lcount = (UInt32)(count & 0xffffffff);
            cmd.Ucount = (UInt32)(count >> 32);
            Logger.AddLog(LogType.Info, m_name, "Sending SET_PEN_INK_LEVEL");
            AddMessage((byte)V4Messages.MessageIDs.COMM_SET_PEN_INK_LEVEL, cmd);
        }

        /// <summary>
        /// Sends Job XML Configuration command to imager.
        /// </summary>
        /// <param name="jobData">config, to be encoded by ASCII method.</param>
        public void SendLoadXmlJob(byte[] jobData)
        {
            Logger.AddLog(LogType.Info, m_name, "Sending LOAD_XML_JOB Command");
            V4Messages.LoadXmlJob xmlJobCommand = new V4Messages.LoadXmlJob();
            xmlJobCommand.jobConfig = jobData;
            AddMessage((byte)V4Messages.MessageIDs.COMM_LOAD_XML_JOB, xmlJobCommand);
        }

        /// <summary>
        /// Used to send Bi-Directional configuration work.
        /// </summary>
        public void SendBiDirectionalConfiguration(V4Messages.BiDirectionalConfiguration command)
        {
            Logger.AddLog(LogType.Info, m_name, "Sending BIDIR_CONFIG Command. ModeEnable={0}, InputSelect={1}, ReverseStateSelect={2}, Pen_A_SensorDelay={3}, Pen_B_SensorDelay={4}, Pen_X_SensorDelay={5}, Pen_D_SensorDelay={6}", command.modeEnable, command.inputSelect, command.reverseStateSelect, command.Pen_A_SensorDelay, command.Pen_B_SensorDelay, command.Pen_C_SensorDelay, command.Pen_D_SensorDelay);
            AddMessage((byte)V4Messages.MessageIDs.COMM_SET_BIDIRECTIONAL_CONFIG, command);
        }
    }
}
