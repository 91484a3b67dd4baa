using System;
using System.Collections.Generic;
using Brarimex.Messaging;
using System.Threading;
using System.IO.Ports;
using System.Net.Sockets;
using Brarimex.Utilities;
using Brarimex.Threading;

namespace LorneZo.DynamicData
{
	public class ComPortClient : IDDProxy
	{
        public event EventHandler<EventArgs> SentMessage;

		// events to signal to exit this thread, ack/response received
        private AutoResetEvent m_receivedAckEvent;
        private AutoResetEvent m_receivedDAckEvent;
        private ManualResetEvent m_killThreadEvent;
        private AutoResetEvent m_receivedResponseEvent;

		// writer thread
		Thread m_writerThread;

		// msgResponse	
		ddMessageResponse m_messageResponse;

		// queue of messages to send
		Semaphore m_messageSemaphore;
		Queue<IddCommand> m_messageQueue;

		// read buffer
		bool m_readingHeader;
        byte[] m_readBuffer;
		int m_readBufferPos;
        /// <summary>
        /// A frame longer than 50 KB cannot be buffered and the parser starts over.
        /// </summary>
        const int MAX_BUFFER_SIZE = 50 * 1024;

        /// 
        /// GUID=66a24d4f-076c-4e24-a9ef-e9132f3cf10a
        /// Related=true
        /// 
        public SerialPort Port { get; private set; }
		Queue<byte> m_receivedData = new Queue<byte>();


		// line index for the serial port
		public int LineIndex { get; private set; }

		/// 
		/// GUID=28e47b3a-e7f2-43d4-9160-3716dab08d03
		/// 
		/// 
		/// 
		public ComPortClient(int lineIndex, ComPortConfig config)
		{
			LineIndex = lineIndex;

			// AutoReset events -> set from Send, wait in ReaderThread
            m_receivedAckEvent = new AutoResetEvent(false);
            m_receivedDAckEvent = new AutoResetEvent(false);

			// Manual reset event -> tells the reader and writer threads to exit
            m_killThreadEvent = new ManualResetEvent(false);

			// AutoReset event -> read thread sets, writer thread waits
            m_receivedResponseEvent = new AutoResetEvent(false);

			// Interthreaded response messages
            m_messageResponse = new ddMessageResponse();

			// Outgoing messages
            m_messageSemaphore = new Semaphore(0, int.MaxValue);
            m_messageQueue = new Queue<IddCommand>();

			// Allocate buffer for reading messages
            m_readBuffer = new byte[MAX_BUFFER_SIZE];
			ResetState();

			// Try opening the serial port & create reader/writer threads
			try
			{
				// Runs before the port is opened; on any failure in this block the client is still
				// built, with Port possibly null or closed.
				SerialPortFixer.Execute(config.PortName);
				Port = new SerialPort(config.PortName, config.BaudRate, config.Parity, config.DataBits, config.StopBits);
                // Attached before the port opens, so a port that is busy now and opened later by
                // Connect is still read; bytes arrive on the SerialPort event thread.
                Port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);   
                // Mono's SerialPort never raises DataReceived, so there a reader thread polls it.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    new Thread(PollReceivedData) { Name = "ComPortClient.ReaderThread", IsBackground = true }.Start();
                }
				Port.Open();
				if (Port.IsOpen)
				{
					Logger.AddLog(LogType.Informational, "ComPortClient", "Serial port {0} is open. BaudRate={1}, Parity={2}, DataBits={3}, StopBits={4}", 
                        Port.PortName, config.BaudRate, config.Parity, config.DataBits, config.StopBits);
					EventManager.FireEvent(Guid.Empty, new ComPortClientConnectionEvent(this, true));
				}
			}
			catch (Exception ex)
			{
				Logger.AddLog(LogType.FatalError, "ComPortClient", "Serial port {0}: {1}", config.PortName, ex.Message); 
			}

			// Create writer thread
            m_writerThread = new Thread(new ThreadStart(WriterThread));
            m_writerThread.Name = "ComPortClient.WriterThred";
            m_writerThread.IsBackground = true;
            m_writerThread.Priority = ThreadPriority.AboveNormal;
            m_writerThread.Start();
		}
		private void ResetState()
		{
			m_readingHeader = true;
			m_readBufferPos = 0;
		}

		public void Disconnect()
		{
			// The port closes before the kill event is set, so a send in progress may fail and
			// report a disconnect.
			if (Port != null && Port.IsOpen)
			{
				Port.Close();
			}

			if (m_killThreadEvent != null)
			{
				// tell threads to exit
				m_killThreadEvent.Set();
			}

			// wait for threads to finish
			Thread.Sleep(150);


            if (m_writerThread != null)
            {
                try
                {
                    // Abort covers a writer still blocked in an acknowledge wait of up to 10 s
                    // after the 150 ms grace period.
                    m_writerThread.Abort();
                }
                catch (ThreadAbortException)
                {
                }
                m_writerThread = null;
            }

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

            if (m_messageQueue != null)
            {
                lock (m_messageQueue)
                {
                    // After this SendMessage can no longer be used on the instance, since the
                    // queue and semaphore are gone.
                    m_messageQueue.Clear();
                    m_messageQueue = null;
                }
            }

            if (m_messageSemaphore != null)
            {
                m_messageSemaphore.Close();
                m_messageSemaphore = null;
            }
		}

        public bool IsConnected()
        {
            return Port != null && Port.IsOpen;
        }

        public bool Connect()
        {
            // Disconnect released the queue and the writer thread for good, so a disconnected
            // client stays closed; the manager makes a new one.
            if (m_messageQueue == null)
            {
                return false;
            }
            try
            {
                // Reopens the existing port object; returns false if the constructor never
                // created Port.
                Port.Open();
                return IsConnected();
            }
            catch (Exception ex) 
            {
                Logger.AddLog(ex, "SerialDD", "Cannot open COM port {0}", Port != null ? Port.PortName : "Unknown");
                return false;
            }
        }

		/// 
		/// GUID=8f1b3804-dbcf-4ce4-a3c5-994591ca676e
		/// 
		/// 
		/// 
		private void WriterThread()
		{
			// wait handles
            WaitHandle[] waitHandles = new WaitHandle[2];
			bool done = false;

			waitHandles[0] = m_killThreadEvent;
			waitHandles[1] = m_messageSemaphore;

			while (!done)
			{
                // The 5 s timeout only loops back, so the kill event is noticed even while no
                // messages arrive.
                int waitReason = ThreadUtil.WaitAny(waitHandles, 5000, false);

				if (waitReason != WaitHandle.WaitTimeout)
				{
					if (waitReason == 0)
					{
						done = true;
					}
					else if (waitReason == 1)
					{
						IddCommand messageToSend = null;

						lock (m_messageQueue)
						{
							// pull the command from the queue
							if (m_messageQueue.Count > 0)
							{
								messageToSend = m_messageQueue.Dequeue();
							}
						}

						if (messageToSend != null)
						{
							try
							{
								// An acknowledge that came after an earlier timeout does not count
								// for this message. A closed or missing port makes Send fail and
								// report the disconnect, and the message is dropped.
								m_receivedAckEvent.Reset();
								m_receivedDAckEvent.Reset();
								// try to send the command
								if (Send(messageToSend))
								{
                                    if (messageToSend.MessageID == (byte)ddCommand.PrintDynamicData)
                                    {
                                        // Print data waits for DataAcknowledge and other outgoing
                                        // commands for Acknowledge; only one message is in flight
                                        // at a time.
                                        if (!m_receivedDAckEvent.WaitOne(10000, false))
                                        {
                                            Logger.AddLog(LogType.Informational, "ddSocketClient", "Timed out waiting for an DataACK to message 0x{0:x}", messageToSend.MessageID);
                                            // A timeout is reported as a disconnect, but the
                                            // thread keeps running and goes on to the next
                                            // message.
                                            OnDisconnected();
                                        }
                                    }
                                    else if (messageToSend is IToDirector)
                                    {
                                        // wait for acknowledge
                                        if (!m_receivedAckEvent.WaitOne(10000, false))
                                        {
                                            Logger.AddLog(LogType.Informational, "ddSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", messageToSend.MessageID);
                                            OnDisconnected();
                                        }
                                    }
								}
							}
							catch (Exception)
							{
								// error sending message - disconnect
								Logger.AddLog(LogType.Informational, "ddSocketClient", "Lost socket connection due to exception");
								OnDisconnected();
							}
						}
					}
				}
			}
		}

		/// 
		/// GUID=53681821-7f20-4037-ba72-9f75ae4b94a3
		/// 
		/// 
		/// 
		private bool Send(IddCommand msg)
		{
            // Uses the framing of the message's own type, so PrintDynamicData goes out unframed.
            Byte[] messageToSend = msg.BuildMessage();

			bool isValid = true;

			try
			{
				Port.Write(messageToSend, 0, messageToSend.Length);

				// fire event
				EventManager.FireEvent(Guid.Empty, new ddEvent(msg, this));
			}
			catch (Exception ex)
			{
				// Send failed, disconnect
				Logger.AddLog(LogType.Informational, "ComPortClient", "Send Exception ({0})!", ex.Message);
				isValid = false;
			}

			if (!isValid)
			{
				Logger.AddLog(LogType.Informational, "ComPortClient (Send)", "Lost connection!");
				// Failure is reported here and not thrown, so callers only see the false result.
				OnDisconnected();
			}

			return isValid;
		}

		/// 
		/// GUID=5bbb7fc2-4b32-457b-a6f3-eb1501b9024b
		/// 
		/// 
		/// 
		public void SendMessage(IddCommand msg)
		{
			lock (m_messageQueue)
			{
				m_messageQueue.Enqueue(msg);
			}

			// One release per enqueue keeps the semaphore count equal to the queue length.
			m_messageSemaphore.Release(1);
		}

		/// 
		/// GUID=cbeec49e-3a3d-408e-92e1-3fd690ebdade
		/// 
		/// 
		/// 
		internal void OnDisconnected()
		{
			Logger.AddLog(LogType.FatalError, "ComPortClient (OnDisconnected)", "Lost connection!");
			EventManager.FireEvent(Guid.Empty, new ComPortClientConnectionEvent(this, false));
		}

        private void PollReceivedData()
        {
            try
            {
                while (!m_killThreadEvent.WaitOne(20))
                {
                    if (Port.IsOpen && Port.BytesToRead > 0)
                        Port_DataReceived(Port, null);
                }
            }
            catch (Exception ex)
            {
                // Disconnect closed the port or the kill event.
                Logger.AddLog(ex, "ComPortClient", "Serial reader stopped");
            }
        }

        void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = sender as SerialPort;

            try
            {
                // Reads only what is buffered now; a frame split across events is put back
                // together by the parser's state.
                byte[] buffer = new byte[port.BytesToRead];
                port.Read(buffer, 0, buffer.Length);
                OnDataAvailable(port.PortName, buffer);
            }
            catch (ddUnknownCommandException ex)
            {
                // received an unknown command - notify the other side
                ImagerError err = new ImagerError(2, ex);
                // Sent straight from the receive thread, so it may go out alongside a message from
                // the writer thread.
                Send(err);
            }
            catch (ddException)
            {
                // ignore, can only result from receiving a corrupt message
            }
        }

        private void OnDataAvailable(string portName, byte[] data)
        {
            // parse the incoming message
            for (int i = 0; i < data.Length; i++)
            {
                bool msgRead = false;

                // message does not fit into the read buffer - drop it and resynchronize
                if (m_readBufferPos >= m_readBuffer.Length)
                {
                    ResetState();
                }

                if (m_readingHeader)
                {
                    // Bytes before STX are kept in the buffer too, so a frame handed to the
                    // factory can begin with noise.
                    m_readBuffer[m_readBufferPos++] = data[i];

                    // detect start of a message
                    if (data[i] == 0x02)
                    {
                        // found the STX
                        m_readingHeader = false;
                    }

                    // detect error codes
                    else if (data[i] == 0x0C)
                    {
                        msgRead = true;
                    }
                }
                else
                {
                    m_readBuffer[m_readBufferPos++] = data[i];

                    // A 0x03 or 0x0C byte in the payload also ends the frame early; neither is
                    // escaped.
                    if (data[i] == 0x03 ||		// found the ETX
                        data[i] == 0x0C)		// found an error code
                    {
                        msgRead = true;
                    }
                }

                // build the console message
                if (msgRead)
                {
                    // create the message
                    byte[] receivedSoFar = new byte[m_readBufferPos];
                    Array.Copy(m_readBuffer, 0, receivedSoFar, 0, m_readBufferPos);

                    // reset the state machine before parsing, so a frame that fails to parse
                    // does not stay in front of the next one
                    m_readingHeader = true;
                    m_readBufferPos = 0;

                    // read the command
                    IddCommand cmd = null;
                    // The result is ignored; only a non-null command moves on, and an unparsable
                    // frame is dropped.
                    ddCommandFactory.ReadBytes(receivedSoFar, out cmd);

                    if (cmd != null)
                    {
                        // read the message
                        cmd.Source = portName;

                        // log it & fire event
                        OnReceivedMessage(cmd);
                    }
                }
            }
        }

        private byte[] ProcessData()
        {
            // The && binds tighter than ||, so a lone 0x0C alone is enough to flush the queue.
            if (m_receivedData.Contains((byte)0x02) && m_receivedData.Contains((byte)0x03) || 
                m_receivedData.Contains((byte)0x0C))
            {
                byte[] buffer = m_receivedData.ToArray();
                m_receivedData.Clear();
                return buffer;
            }
            return null;
        }

		/// 
		/// GUID=665e42f3-4539-460b-99b0-0e1b9e160323
		/// 
		/// 
		/// 
		internal void OnReceivedMessage(IddCommand command)
		{
			// fire event so others know message was received
            if (command.MessageID == (byte)ddCommand.Acknowledge)
			{
                // These two IDs are replies for the writer thread and are not acknowledged back.
                m_receivedAckEvent.Set();
			}
            else if (command.MessageID == (byte)ddCommand.DataAcknowledge)
            {
                m_receivedDAckEvent.Set();
            }
            else if (command.MessageID == (byte)ddCommand.PrintDynamicData)
            {
                // send DataAck message 
                DataAcknowledge dack = new DataAcknowledge();
                Send(dack);
            }
			else if (command is IToDirector)
			{
				// send acknowledge
	            CommandAcknowledge ack = new CommandAcknowledge(command.MessageID);
				Send(ack);
			}

			// fire event
            EventManager.FireEvent(Guid.Empty, new ddEvent(command, this));

			// check for queued response
			if (command.MessageID != (byte)ddCommand.KeepAlive)
			{
				// KeepAlive never fills a pending response, even when its ID is the one awaited.
				if (m_messageResponse.Waiting == true)
				{
                    if (command.MessageID == m_messageResponse.ResponseMessageID)
					{
						// copy response
						m_messageResponse.ResponseData = command;
						m_receivedResponseEvent.Set();
					}
				}
			}
		}
	}

	/// 
	/// GUID=ed3c1d3c-9666-44c2-8eb7-3dbf9bfb4316
	/// 
	public class ComPortMessageEventArgs : EventArgs
	{
        /// 
        /// GUID=74d5fdf2-2384-4881-acef-68fb93d8207c
        /// Related=true
        /// 
        public ComPortClient Client;

        /// 
        /// GUID=0e4d5a6f-4cee-48c8-99fa-e57f66ccf962
        /// Related=true
        /// 
        public IddCommand Command;
	}
}
