/*
 * Updates a network board's firmware over UDP by driving a small request/acknowledge state
 * machine. BeginFirmwareUpdate checks the running and new firmware versions against a
 * compatibility XML file, takes a password from it, subscribes to a UDP port shared by all loaders
 * and starts a worker thread. Each SendPacket builds one UpdateDataRecord for the current
 * LoaderState, sends it and releases a semaphore, and the worker then waits up to m_ackTimeout for
 * a matching reply. Replies arrive on the UDP callback, ProcessPacket advances the state and sends
 * the next packet, and EndFirmwareUpdate stops the worker and raises a FirmwareUpdateDoneEvent
 * under m_id.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Brarimex;
using Brarimex.IO;
using Brarimex.Messaging;
using Brarimex.Ports;
using Brarimex.Threading;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace V4Communications
{
    /// <summary>
    /// One instance handles one update session. Call BeginFirmwareUpdate once after construction,
    /// and call Dispose afterwards to detach from the shared port and stop the worker.
    /// </summary>
    public class V4FirmwareLoader : IDisposable
    {
        /// <summary>
        /// Static, so every loader listens on the same local port 20034 and receives every
        /// datagram. Instances sort out their own replies by sender endpoint and by
        /// m_dwRandomValue, and all sends and subscription changes lock on this object.
        /// </summary>
        static private UdpPort m_udpPort = new UdpPort(UDP_NETBURNERID_PORT);

        /// <summary>
        /// Wire record for both directions. It has a 20-byte header (uint, four bytes, three uints)
        /// followed by an optional payload. Replies from the board reuse the action byte to carry
        /// an UpdateResult and thisAddress to report progress.
        /// </summary>
        public class UpdateDataRecord : IBinaryReadWrite
        {
            public uint idKey;
            public byte netburnerPktType;
            public byte action;
            public byte extra1;
            public byte extra2;
            public uint randomRecordNum;
            public uint thisAddress;
            public uint thisLength;
            public byte [] data;

            public UpdateDataRecord()
            {
                this.data = null;
            }

            #region IBinaryReadWrite Members

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(this.idKey);
                writer.Write(this.netburnerPktType);
                writer.Write(this.action);
                writer.Write(this.extra1);
                writer.Write(this.extra2);
                writer.Write(this.randomRecordNum);
                writer.Write(this.thisAddress);
                writer.Write(this.thisLength);
                // A null payload writes the header only, which is how the Execute and Reboot
                // records are sent.
                if (data != null)
                {
                    writer.Write(data, false);
                }
            }

            public void Read(BrarimexBinaryReader reader)
            {
                this.idKey = reader.ReadUInt32();
                this.netburnerPktType = reader.ReadByte();
                this.action = reader.ReadByte();
                this.extra1 = reader.ReadByte();
                this.extra2 = reader.ReadByte();
                this.randomRecordNum = reader.ReadUInt32();
                this.thisAddress = reader.ReadUInt32();
                this.thisLength = reader.ReadUInt32();
                // Whatever follows the 20-byte header becomes the payload. It may be empty.
                this.data = reader.ReadBytes((int)reader.BytesRemaining);
            }

            #endregion
        }

        /// <summary>
        /// Result published through EventManager under the loader's Id when a session ends, whether
        /// it succeeded or failed.
        /// </summary>
        public class FirmwareUpdateDoneEvent
        {
            private bool m_errorOccurred;
            private string m_errorMessage;

            public bool ErrorOccurred
            {
                get { return m_errorOccurred; }
            }

            public string ErrorMessage
            {
                get { return m_errorMessage; }
            }

            public FirmwareUpdateDoneEvent(bool error, string errorMessage)
            {
                m_errorOccurred = error;
                m_errorMessage = errorMessage;
            }
        }

        /// <summary>
        /// Values written into UpdateDataRecord.action for outgoing records. Start is 1, so the
        /// values run 1 to 4.
        /// </summary>
        public enum UpdateAction
        {
            Start = 1,
            Data,
            Execute,
            Reboot
        }

        /// <summary>
        /// Values read back from the action byte of replies, starting at 0 for Ack.
        /// </summary>
        public enum UpdateResult
        {
            Ack = 0,
            AuthNeeded,
            AuthFailed,
            NoMem,
            ShutdownFailed,
            RecordMismatch,
            CheckSumFailed,
            OutOfSequence,
            Error
        }

        /// <summary>
        /// Packs four ASCII characters into one uint, with the first character in the low byte.
        /// This marks packets sent to the board, and the next constant marks the opposite
        /// direction.
        /// </summary>
        private const uint VERIFY_FROM_PC_TO_NDK = ('N') + (('R' << 8)) + (('U' << 16)) + (('B' << 24));
        private const uint VERIFY_FROM_NDK_TO_PC = ('B') + (('T' << 8)) + (('E' << 16)) + (('N' << 24));
        /// <summary>
        /// Used both as the local listening port and as the board's destination port.
        /// </summary>
        private const int UDP_NETBURNERID_PORT = 20034;

        private const Byte NBAUTO_UPDATE = 65;
        /// <summary>
        /// Largest payload, in bytes, of one Data record. The last block of an image may be
        /// shorter.
        /// </summary>
        private const int MAX_DATABLOCK = 470;
        /// <summary>
        /// This value, 23 and 5 are only used in the version gate inside BeginFirmwareUpdate.
        /// </summary>
        private const Byte Unknown_Board = 0;
        private const UInt32 X23_FIRMWARE_VERSION = 23;
        private const int V5_V6_BOARD_IDENTIFIER = 5;

        /// <summary>
        /// The normal order is Starting, then NeedPassword if the board asks for it, then
        /// SendingData, then RebootWait or Programming, then Complete. ErrorOccurred ends the
        /// session.
        /// </summary>
        private enum LoaderState
        {
            Starting = 0,
            NeedPassword,
            AuthFailed,
            SendingData,
            Programming,
            RebootWait,
            Complete,
            ErrorOccurred
        }

        private Guid m_id;
        private string m_plateFormName;
        private byte[] m_imageData;
        private UInt32 m_baseAddress;
        private UInt32 m_recordLen;
        private UInt32 m_checksum;
        /// <summary>
        /// Read and changed both by the UDP receive callback (ProcessPacket) and by the worker
        /// thread's timeout path.
        /// </summary>
        private LoaderState m_state;
        /// <summary>
        /// Address of the next byte the board expects, taken from its last Ack. Data blocks are
        /// always built from here, so a lost packet is sent again from the same address.
        /// </summary>
        private UInt32 m_currentAckedAddr;
        private UInt32 m_currentSentAddr;
        /// <summary>
        /// Per-session tag copied into every outgoing record. Replies carrying a different value
        /// are ignored, which keeps loaders that share the static port apart.
        /// </summary>
        private UInt32 m_dwRandomValue;
        /// <summary>
        /// Set true in Init, so after the last data block the Reboot action is used rather than
        /// Execute.
        /// </summary>
        private bool m_reboot;
        private int m_percentComplete;
        private string m_errorMessage;
        private byte m_boardType;
        private byte m_boardVersion;
        private UInt32 m_imagerMajorVersion;
        private UInt32 m_imagerMinorVersion;
        private UInt32 m_newImagerMajorVersion;
        private UInt32 m_newImagerMinorVersion;
        private string m_compatibilityFilename;
        private XmlDocument m_compatibilityXML;
        /// <summary>
        /// Milliseconds the worker waits for any valid reply after each send before it fails the
        /// update.
        /// </summary>
        private int m_ackTimeout;

        private ManualResetEvent m_killThreadEvent;
        private AutoResetEvent m_receivedAckEvent;
        /// <summary>
        /// Each SendPacket that transmits adds one count, and the worker takes one count per ack
        /// wait. Its maximum is int.MaxValue, so releases never overflow in practice.
        /// </summary>
        private Semaphore m_messageSemaphore;
        private Thread m_firmwareUpdateThread;
        private IPEndPoint m_endPoint;
        private string m_sUser;
        private string m_sPass;

        public Guid Id
        {
            get { return m_id; }
        }
        public int PercentCompleted
        {
            get { return m_percentComplete; }
        }

        /// <summary>
        /// Init runs first, so every field starts from a known value before the image and version
        /// data are copied in. A missing or unparsable compatibility file leaves m_compatibilityXML
        /// null, and BeginFirmwareUpdate reports that later.
        /// </summary>
        public V4FirmwareLoader(FirmwareImage image, UInt32 imagerFirmwareVersion, Byte boardType, Byte boardVersion)
        {
            Init();
            
            this.m_id = Guid.NewGuid();
            m_plateFormName = image.PlateFormName;
            m_imageData = image.ImageData;
            m_baseAddress = image.BaseAddress;
            m_recordLen = image.RecordLen;
            m_checksum = image.Checksum;
            // Splits a packed version number. For example, 5230123 gives major 523 (divide by
            // 10000) and minor 123 (remainder by 1000). The new image's version is split the same
            // way.
            m_imagerMajorVersion = imagerFirmwareVersion / 10000;
            m_imagerMinorVersion = imagerFirmwareVersion % 1000;
            m_newImagerMajorVersion = image.Version / 10000;
            m_newImagerMinorVersion = image.Version % 1000;
            m_boardType = boardType;
            m_boardVersion = boardVersion;
            m_compatibilityFilename = Application.StartupPath;
            // The file is looked for in a Firmware folder next to the parent of the application's
            // startup directory, not inside the startup directory itself.
            m_compatibilityFilename = System.IO.Path.GetDirectoryName(m_compatibilityFilename) + @"\Firmware\Firmware_Compatibility.xml";
            if (System.IO.File.Exists(m_compatibilityFilename))
            {
                try
                {
                    m_compatibilityXML = new XmlDocument();
                    m_compatibilityXML.Load(m_compatibilityFilename);
                }
                catch (Exception ex)
                {
                    m_compatibilityXML = null;
                }
            }
            else
            {
                m_compatibilityXML = null;
            }
        }

        /// <summary>
        /// Resets the session fields to their defaults. It does not touch m_state, m_sUser or the
        /// version and board fields.
        /// </summary>
        private void Init()
        {
            m_plateFormName = "";
            m_imageData = null;
            m_baseAddress = 0;
            m_recordLen = 0;
            m_checksum = 0;
            m_currentAckedAddr = 0;
            m_currentSentAddr = 0;
            m_dwRandomValue = 0;
            m_reboot = true;
            m_percentComplete = 0;
            m_errorMessage = "";
            m_ackTimeout = 30000;
            m_killThreadEvent = null;
            m_receivedAckEvent = null;
            m_messageSemaphore = null;
            m_firmwareUpdateThread = null;
            m_endPoint = null;
        }

        /// <summary>
        /// Returns once the worker thread has started; the outcome arrives later as a
        /// FirmwareUpdateDoneEvent. Each of the three early exits (no compatibility file, a
        /// compatible entry without a password, no compatible entry) shows a message box, sets
        /// ErrorOccurred and fires the done event with an error before any network traffic.
        /// Exceptions thrown by FireEvent are swallowed.
        /// </summary>
        public void BeginFirmwareUpdate(IPAddress jetEngineIPAddress)
        {
            string newVersionPassword = string.Empty;
            bool isNBHLFirmwareSupported = false;
            m_sPass = string.Empty;
            if (m_compatibilityXML == null)
            {
                m_errorMessage = Properties.Resources.MissingCompatibleFileMessage;
                MessageBox.Show(m_errorMessage, Properties.Resources.MissingCompatibleFileCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_state = LoaderState.ErrorOccurred;
                try
                {
                    EventManager.FireEvent(m_id, new FirmwareUpdateDoneEvent(true, m_errorMessage));
                }
                catch (Exception ex)
                {
                }
                return;
            }

            // Only top-level children with a boardtype attribute equal to the board type are
            // searched. Convert.ToByte throws on a non-numeric attribute, and nothing here catches
            // that.
            XmlNodeList platforms = m_compatibilityXML.DocumentElement.ChildNodes;
            if (platforms.Count > 0)
            {
                foreach (XmlNode node in platforms)
                {
                    if (node.Attributes != null)
                    {
                        XmlAttribute boardTypeAttribute = node.Attributes["boardtype"];

                        if (boardTypeAttribute != null && Convert.ToByte(boardTypeAttribute.Value) == m_boardType)
                        {
                            XmlNodeList firmwares = node.ChildNodes;
                            if (firmwares.Count > 0)
                            {
                                foreach (XmlNode supportedFirmware in firmwares)
                                {
                                    string newPassword = string.Empty;

                                    // With major 523 this gives a firmware number of 23 and a
                                    // platform ID of 5. The new image's major is reduced to its
                                    // last two digits in the same way.
                                    UInt32 firmwareMajorVersion = m_imagerMajorVersion % 100;
                                    UInt32 newFirmwareMajorVersion = m_newImagerMajorVersion % 100;
                                    UInt32 platformID = m_imagerMajorVersion / 100;

                                    // The entry is skipped only when all four hold at once: the
                                    // board type is 0, the running firmware number is at least 23,
                                    // the new one is below 23, and the platform ID is 5. In that
                                    // case isNBHLFirmwareSupported stays false for it.
                                    if (m_boardType != Unknown_Board || firmwareMajorVersion < X23_FIRMWARE_VERSION || newFirmwareMajorVersion >= X23_FIRMWARE_VERSION || platformID != V5_V6_BOARD_IDENTIFIER)
                                    {
                                        // The result is ORed across all entries, so one matching
                                        // entry for the new version is enough.
                                        isNBHLFirmwareSupported |= IsSupportedFirmware(supportedFirmware, true, ref newPassword);
                                        // Checking the running version writes newVersionPassword
                                        // only for entries whose range matches, so a later match
                                        // overwrites an earlier one. This value becomes m_sPass.
                                        IsSupportedFirmware(supportedFirmware, false, ref newVersionPassword);
                                    }
                                   
                                }
                            }
                        }
                    }
                }
            }

            // An x23 firmware has the password in the config file for it and the new firmware
            // checked, but an empty password was found instead
            if (isNBHLFirmwareSupported && newVersionPassword.Equals(string.Empty))
            {
                m_errorMessage = Properties.Resources.MissingCompatibleFileMessage;
                MessageBox.Show(m_errorMessage, Properties.Resources.MissingCompatibleFileCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_state = LoaderState.ErrorOccurred;
                try
                {
                    EventManager.FireEvent(m_id, new FirmwareUpdateDoneEvent(true, m_errorMessage));
                }
                catch (Exception ex)
                {
                }
                return;
            }

            if (isNBHLFirmwareSupported)
            {
                m_sPass = newVersionPassword;
            }
            else
            {
                m_errorMessage = Properties.Resources.IncompatibleFirmwareMessage;
                MessageBox.Show(m_errorMessage, Properties.Resources.IncompatibleFirmwareCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_state = LoaderState.ErrorOccurred;
                try
                {
                    EventManager.FireEvent(m_id, new FirmwareUpdateDoneEvent(true, m_errorMessage));
                }
                catch (Exception ex)
                {
                }
                return;
            }

            // The handler is added under the shared port's lock and stays attached until Dispose
            // removes it.
            lock (m_udpPort)
            {
                m_udpPort.ReceivedData += new UdpPort.ReceivedDataHandler(this.OnUdpPortReceivedData);
            }

            m_endPoint = new IPEndPoint(jetEngineIPAddress, UDP_NETBURNERID_PORT);
            m_state = LoaderState.Starting;
            m_currentAckedAddr = m_baseAddress;
            m_currentSentAddr = m_baseAddress;
            // Only the low 32 bits of the tick count are kept, which is enough to tell sessions
            // apart.
            m_dwRandomValue = (UInt32)DateTime.Now.Ticks;
            m_percentComplete = 0;

            // The handles are created before the thread starts, because FirmwareUpdateThread waits
            // on them right away.
            m_killThreadEvent = new ManualResetEvent(false);
            m_messageSemaphore = new Semaphore(0, int.MaxValue);
            m_receivedAckEvent = new AutoResetEvent(false);

            m_firmwareUpdateThread = new Thread(new ThreadStart(this.FirmwareUpdateThread));
            m_firmwareUpdateThread.Name = "FirmwareUpdateThread";
            m_firmwareUpdateThread.IsBackground = true;
            m_firmwareUpdateThread.Priority = ThreadPriority.Normal;
            m_firmwareUpdateThread.Start();
        }

        /// <summary>
        /// Called from the worker on timeout and from the UDP callback on success or board errors.
        /// Setting the kill event lets the worker's loop exit. The event reports an error for any
        /// state other than Complete.
        /// </summary>
        private void EndFirmwareUpdate()
        {
			// Only takes and releases the port lock; the receive handler stays subscribed until
			// Dispose.
			if (m_udpPort != null)
			{
				lock (m_udpPort)
				{
				}
			}

            m_killThreadEvent.Set();
            bool isError = (m_state == LoaderState.Complete) ? false : true;
            try
            {
                EventManager.FireEvent(m_id, new FirmwareUpdateDoneEvent(isError, m_errorMessage));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends the first Start record itself; every later packet is sent from ProcessPacket on
        /// the UDP callback. The loop exits when keepRunning becomes true on the kill event. A -1
        /// result from WaitAny is skipped and the wait starts again.
        /// </summary>
        private void FirmwareUpdateThread()
        {
            try
            {
                WaitHandle [] handles = new WaitHandle[2];
                bool keepRunning = false;

                handles[0] = m_killThreadEvent;
                handles[1] = m_messageSemaphore;

                SendPacket();
                while (!keepRunning)
                {
                    int signal = ThreadUtil.WaitAny(handles);
                    if (signal != -1)
                    {
                        if (signal == 0)
                        {
                            keepRunning = true;
                        }
                        else if (signal == 1)
                        {
                            // A semaphore count means a packet went out, so one reply must arrive
                            // within m_ackTimeout. Any accepted reply sets the auto-reset event,
                            // even one that only makes the loader send the same data again.
                            if (!m_receivedAckEvent.WaitOne(m_ackTimeout, false))
                            {
                                m_errorMessage = "Programming Failed with Timeout.";
                                m_state = LoaderState.ErrorOccurred;
                                EndFirmwareUpdate();
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
            }
        }

        /// <summary>
        /// Builds the record for the current m_state and sends it. In Complete state it ends the
        /// session instead and neither sends nor releases the semaphore, so the worker does not
        /// start another ack wait.
        /// </summary>
        private void SendPacket()
        {
            UpdateDataRecord record = new UpdateDataRecord();
            record.idKey = VERIFY_FROM_PC_TO_NDK;
            record.netburnerPktType = NBAUTO_UPDATE;
            record.randomRecordNum = m_dwRandomValue;
            byte[] packet;

            switch (m_state)
            {
                case LoaderState.Starting:
                    {
                        record.action = (byte)UpdateAction.Start;
                        record.thisAddress = m_baseAddress;
                        record.thisLength = m_recordLen;
                        // The Start record carries a single zero byte as payload.
                        record.data = new byte[1];
                        record.data[0] = (byte)0;
                        break;
                    }
                // The payload is the user name, a zero byte, the password and a terminating zero.
                // For a 7-byte user and a 5-byte password the size is 14, with zeros at index 7
                // and 13. The user and password together must fit the 512-byte buffer.
                case LoaderState.NeedPassword:
                    {
                        record.action = (byte)UpdateAction.Start;
                        record.thisAddress = m_baseAddress;
                        record.thisLength = m_recordLen;

                        byte[] sUser = System.Text.Encoding.ASCII.GetBytes(m_sUser.ToString());
                        byte[] Result = new byte[512];
                        Array.Copy(sUser, Result, sUser.Length);

                        int Location = sUser.Length;
                        Result[Location] = (byte)0;

                        byte[] sPass = System.Text.Encoding.ASCII.GetBytes(m_sPass.ToString());
                        Array.Copy(sPass, 0, Result, Location + 1, sPass.Length);

                        int Size = Location + sPass.Length + 2;

                        record.data = new byte[Size];
                        Array.Copy(Result, record.data, Size);
                        break;
                    }
                // A block starts at the last acknowledged address. For example, with base 0x1000
                // and recordLen 1000, blocks of 470, 470 and finally 60 bytes are sent as each Ack
                // moves the address forward.
                case LoaderState.SendingData:
                    {
                        record.action = (byte)UpdateAction.Data;
                        record.thisAddress = m_currentAckedAddr;

                        if (record.thisAddress + MAX_DATABLOCK > m_baseAddress + m_recordLen)
                        {
                            record.thisLength = m_baseAddress + m_recordLen - record.thisAddress;
                        }
                        else
                        {
                            record.thisLength = MAX_DATABLOCK;
                        }
                        record.data = new byte[record.thisLength];
                        
                        // The image array is indexed from 0, so the device address is converted to
                        // an offset by subtracting the base address.
                        Array.Copy(m_imageData, record.thisAddress - m_baseAddress, record.data, 0, record.thisLength);
                        m_currentSentAddr = m_currentAckedAddr + record.thisLength;
                        break;
                    }
                // Execute and Reboot both point at the end address of the image and carry the
                // checksum in the length field instead of a length.
                case LoaderState.Programming:
                    {
                        record.action = (byte)UpdateAction.Execute;
                        record.thisAddress = m_baseAddress + m_recordLen;
                        record.thisLength = m_checksum;
                        break;
                    }
                case LoaderState.RebootWait:
                    {
                        record.action = (byte)UpdateAction.Reboot;
                        record.thisAddress = m_baseAddress + m_recordLen ;
                        record.thisLength = m_checksum;
                        break;
                    }
                case LoaderState.Complete:
                    {
                        EndFirmwareUpdate();
                        return;
                    }
                default: break;
            }

            packet = CreateArray(record);
            // Sending happens under the shared port's lock, which orders it with other loaders'
            // sends and subscription changes.
            lock (m_udpPort)
            {
                m_udpPort.Send(packet, m_endPoint);
            }
            // Wakes the worker so it starts timing the reply to this packet.
            m_messageSemaphore.Release();
        }

        /// <summary>
        /// Runs on the port's receive callback for every datagram on the shared port. Only
        /// datagrams from this session's board address and port are passed on.
        /// </summary>
        private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint.Equals(m_endPoint) || (remoteEndPoint.Address.ToString() == m_endPoint.Address.ToString() && remoteEndPoint.Port == m_endPoint.Port))
            {
                ProcessPacket(data);
            }
        }

        /// <summary>
        /// Serializes any IBinaryReadWrite into a new byte array. MemoryStream.ToArray still
        /// returns the contents after the stream is closed.
        /// </summary>
        private byte[] CreateArray(IBinaryReadWrite msg)
        {
            MemoryStream memStream = new MemoryStream();
            BrarimexBinaryWriter writer = new BrarimexBinaryWriter(memStream, true);

            msg.Write(writer);

            memStream.Close();
            writer.Close();

            return memStream.ToArray();
        }

        /// <summary>
        /// Exceptions thrown by Read are swallowed. A short or malformed datagram leaves the
        /// remaining fields of the record at their defaults, and the random-value check in
        /// ProcessPacket then normally rejects it.
        /// </summary>
        private void ReadObject(byte[] data, IBinaryReadWrite message)
        {
            MemoryStream memStream = new MemoryStream(data);
            BrarimexBinaryReader reader = new BrarimexBinaryReader(memStream, true);

            try
            {
                message.Read(reader);
            }
            catch (Exception ex)
            {
            }
            reader.Close();
            memStream.Close();
        }

        /// <summary>
        /// Filters replies, signals the worker that a reply arrived, and then advances the state
        /// machine. Each branch that continues the session calls SendPacket for the next record.
        /// </summary>
        private void ProcessPacket(byte[] data)
        {
            UpdateDataRecord updateDataRecord = new UpdateDataRecord();
            ReadObject(data, updateDataRecord);

            if (updateDataRecord.randomRecordNum != m_dwRandomValue)
            {
                return;
            }
            // A RecordMismatch reply is dropped without setting the ack event, so a run of them
            // ends in the ack timeout.
            if (updateDataRecord.action == (int)UpdateResult.RecordMismatch)
            {
                return;
            }
            m_receivedAckEvent.Set();

            switch (m_state)
            {
                case LoaderState.Starting:
                case LoaderState.NeedPassword:
                    {
                        switch ((UpdateResult)updateDataRecord.action)
                        {
                            // Ack to Start goes straight to sending data; AuthNeeded resends Start
                            // with the user name and password. The board errors end the session,
                            // and other results are ignored.
                            case UpdateResult.Ack:
                                m_state = LoaderState.SendingData;
                                SendPacket();
                                break;
                            case UpdateResult.AuthNeeded:
                                m_state = LoaderState.NeedPassword;
                                m_sUser = "fw.user";
                                SendPacket();
                                break;
                            case UpdateResult.AuthFailed:
                                m_errorMessage = Properties.Resources.InvalidPassword;
                                MessageBox.Show(m_errorMessage, Properties.Resources.InvalidPassword, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                m_state = LoaderState.ErrorOccurred;
                                EndFirmwareUpdate();
                                break;
                            case UpdateResult.NoMem:
                                m_errorMessage = "The Netburner Board has insufficient RAM to complete this operation";
                                m_state = LoaderState.ErrorOccurred;
                                EndFirmwareUpdate();
                                break;
                            case UpdateResult.ShutdownFailed:
                                m_errorMessage = "The Netburner Board refused to shutdown.";
                                m_state = LoaderState.ErrorOccurred;
                                EndFirmwareUpdate();
                                break;
                            default: break;
                        }
                        break;
                    }
                case LoaderState.SendingData:
                    {
                        if (updateDataRecord.action == (byte)UpdateResult.Ack)
                        {
                            // The board reports the next address it expects, so the next block
                            // starts there even if it differs from the last block sent.
                            m_currentAckedAddr = updateDataRecord.thisAddress;
                            if (m_currentAckedAddr >= m_baseAddress + m_recordLen)
                            {
                                if (m_reboot)
                                {
                                    m_state = LoaderState.RebootWait;
                                }
                                else
                                {
                                    m_state = LoaderState.Programming;
                                }
                                m_percentComplete = 99;
                            }
                            else
                            {
                                // Integer percentage of the image acknowledged. With recordLen
                                // 1000, acknowledging 470 bytes gives 47. The value 100 is only
                                // set once Complete is reached.
                                m_percentComplete = (int)(100 * (m_currentAckedAddr - m_baseAddress) / m_recordLen);
                            }
                            SendPacket();
                        }
                        else if (updateDataRecord.action == (int)UpdateResult.OutOfSequence)
                        {
                            // An out-of-sequence reply moves the send position back, or forward,
                            // to the address the board asks for.
                            m_currentAckedAddr = updateDataRecord.thisAddress;
                            SendPacket();
                        }
                        else
                        {
                            // Any other result sends the block at the current acknowledged address
                            // again.
                            SendPacket();
                        }
                        break;
                    }
                case LoaderState.Programming:
                case LoaderState.RebootWait:
                    {
                        // An Ack moves to Complete, and the following SendPacket call ends the
                        // session successfully. CheckSumFailed ends it with an error, and any
                        // other result is ignored.
                        if (updateDataRecord.action == (byte)UpdateResult.Ack)
                        {
                            m_state = LoaderState.Complete;
                            m_percentComplete = 100;
                            SendPacket();
                        }
                        else if (updateDataRecord.action == (byte)UpdateResult.CheckSumFailed)
                        {
                            m_errorMessage = "The Netburner Checksum Failed.";
                            m_state = LoaderState.ErrorOccurred;
                            EndFirmwareUpdate();
                        }
                        break;
                    }
                case LoaderState.AuthFailed:
                case LoaderState.Complete:
                case LoaderState.ErrorOccurred:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns whether this firmware element accepts the new version (checkNewVersion true) or
        /// the running version. It writes password only when the range matches and a pw attribute
        /// exists; otherwise the caller's value is left as it was.
        /// </summary>
        private bool IsSupportedFirmware(XmlNode supportedFirmware, bool checkNewVersion, ref string password)
        {
            bool supportedFirmwareInRange = false;
            UInt32 firmwareMajorVersion;
            UInt32 firmwareMinorVersion;

            if (checkNewVersion)
            {
                firmwareMajorVersion = m_newImagerMajorVersion;
                firmwareMinorVersion = m_newImagerMinorVersion;
            }
            else
            {
                firmwareMajorVersion = m_imagerMajorVersion;
                firmwareMinorVersion = m_imagerMinorVersion;
            }
            
            // The element name without its first character must equal the full major version, for
            // example 523. A remainder that is not a number makes Convert throw, and nothing in
            // this method catches it.
            if (Convert.ToUInt32(supportedFirmware.Name.Substring(1)) == firmwareMajorVersion)
            {
                int compatibilityTextMin, compatibilityTextMax;
                string compatibilityText = supportedFirmware.InnerText.ToLower();

                // Firmware Versions can only be all, M, or M-N (where M and N are firmware versions)
                if (string.Compare(compatibilityText, "all") == 0)
                {
                    supportedFirmwareInRange = true;
                }
                else
                {
                    try
                    {
                        // For text such as 100-200, a minor version of 123 is in range. A minor
                        // version of 100 passes 100-*. Text that does not split into exactly two
                        // parts leaves the result false, and a non-numeric bound is caught below
                        // and also gives false.
                        string[] minMax = compatibilityText.Split('-');
                        if (minMax.Length == 2)
                        {
                            compatibilityTextMin = int.Parse(minMax[0]);
                            if (string.Compare(minMax[1], "*") == 0)
                            {
                                // xx-* means that the NBVersion must be equal or greater than min
                                if (firmwareMinorVersion >= compatibilityTextMin)
                                {
                                    supportedFirmwareInRange = true;
                                }
                            }
                            else
                            {
                                // xx-xx means that the NBVersion must be equal or greater than min and
                                // equal or less than max
                                compatibilityTextMax = int.Parse(minMax[1]);
                                if ((firmwareMinorVersion >= compatibilityTextMin) && (firmwareMinorVersion <= compatibilityTextMax))
                                {
                                    supportedFirmwareInRange = true;
                                }
                            }
                        }
                    }
                    catch (FormatException)
                    {
                        supportedFirmwareInRange = false;
                    }
                    catch (OverflowException)
                    {
                        supportedFirmwareInRange = false;
                    }
                }

                try
                {
                    if (supportedFirmwareInRange)
                    {
                        if (supportedFirmware.Attributes != null)
                        {
                            XmlAttribute pwAttr = supportedFirmware.Attributes["pw"];
                            if (pwAttr != null)
                            {
                                // The attribute is Base64-decoded, 10 is subtracted from each byte
                                // (wrapping around below zero), and the result is read as UTF-8.
                                // An empty decode gives an empty password.
                                byte[] pw = Convert.FromBase64String(pwAttr.Value);
                                if (pw.Length > 0)
                                {
                                    for (int i = 0; i < pw.Length; i++)
                                    {
                                        pw[i] -= 10;
                                    }
                                    password = System.Text.Encoding.UTF8.GetString(pw, 0, pw.Length);
                                }
                                else
                                {
                                    password = string.Empty;
                                }
                            }
                        }
                    
                        
                    }
                }
                catch
                {
                    // Any failure here, such as invalid Base64, gives an empty password. It does
                    // not change the returned range result.
                    password = string.Empty;
                }
            }

            return supportedFirmwareInRange;
        }

        #region IDisposable Members

        /// <summary>
        /// Removing a new delegate for the same instance and method detaches the handler added in
        /// BeginFirmwareUpdate. Aborting the worker raises ThreadAbortException inside
        /// FirmwareUpdateThread, which catches it there.
        /// </summary>
        public void Dispose()
        {
			if (m_udpPort != null)
			{
				lock (m_udpPort)
				{
					m_udpPort.ReceivedData -= new UdpPort.ReceivedDataHandler(this.OnUdpPortReceivedData);
				}
			}
            
            if (m_firmwareUpdateThread != null)
            {
                try
                {
                    m_firmwareUpdateThread.Abort();
                }
                catch (ThreadAbortException ex)
                {
                }
                m_firmwareUpdateThread = null;
            }
        }

        #endregion
    }
}
