using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarimex.Utilities;

namespace Brarimex.Ports
{
	/// <summary>
	/// ClientSocket provides a TCP Socket Class for bi-direction client<=>server Communications.
	/// </summary>
	public class TcpPort : Port 
	{
		#region Constants
		/// <summary>
		/// A single Receive returns at most this many bytes, so one device message may arrive split
		/// over several ReceivedData events.
		/// </summary>
		private const int BUFFER_SIZE = 10240;
		#endregion

		#region Private Data Members
		private Thread m_readerThread;
		private Socket m_socket;
		private string m_ipAddress;
		private int m_basePort;	//Hosting card's port.
		#endregion

		#region Constructors
		public TcpPort(IPAddress serverIpAddress, int serverPort)
		{
			m_socket = null;
			m_ipAddress = serverIpAddress.ToString();
			m_basePort = serverPort;

			m_readerThread = null;
		}

		public TcpPort(string serverIpAddress, int serverPort)
		{
			m_socket = null;
			m_ipAddress = serverIpAddress;
			m_basePort = serverPort;

			m_readerThread = null;
		}
		#endregion

		#region Public Methods
		

		/// <summary>
		/// To Send the data through the socket.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override bool Send(byte[] data)
		{
			bool result = true;
			try
			{
				m_socket.Send(data, SocketFlags.None);
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// To Send the data through the socket.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public override bool Send(byte[] data, int length)
		{
			bool result = true;
			try
			{
				m_socket.Send(data, length, SocketFlags.None);
			}
			catch
			{
				result = false;
			}			
			return result;
		}
		
		/// <summary>
		/// To Connect the remote device.(ex: Client IP Address and Port)
		/// </summary>
		/// <returns></returns>
		public override bool Connect(int timeout)
		{
			// Each call creates a new socket and reader thread; call Close before reconnecting so
			// the earlier ones stop.
			m_socket = new Socket(AddressFamily.InterNetwork,
				SocketType.Stream, ProtocolType.IP);			

			// IPAddress.Parse throws on a malformed address string outside the try, so that
			// reaches the caller instead of a false return.
			IPEndPoint hostEndPoint = new IPEndPoint(IPAddress.Parse(m_ipAddress) , m_basePort);

			try 
			{
				m_socket.Connect(hostEndPoint);   // make a connection to host card with target port number
				if(IsConnected())
				{	
					//create reader thread
					m_readerThread = new Thread(new ThreadStart(ReaderThread));
					m_readerThread.Priority = ThreadPriority.AboveNormal;
					m_readerThread.Name = "TcpPort.Reader." + m_ipAddress +":"+ m_basePort;
					// Background so the reader never keeps the process alive on exit.
					m_readerThread.IsBackground = true;
					m_readerThread.Start();
 
					int socket_size = (int) m_socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
			}
			catch(Exception) 
			{
				// Any connect failure drops the socket, so IsConnected, and thus the return value,
				// is false.
				m_socket = null;
			}//continue.

			return IsConnected();
		}

		/// <summary>
		/// To Close whole Networking objects.
		/// </summary>
		public override void Close()
		{
			if (m_readerThread != null)
			{
				m_readerThread.Abort();
				m_readerThread = null;
			}

			if(m_socket!=null) 
			{
				m_socket.Close();
				m_socket=null;
			}
		}

		/// <summary>
		/// To Check to see if the currently connected card is alive.
		/// </summary>
		/// <returns></returns>
		public override bool IsConnected()
		{
			// Socket.Connected reflects the last operation, so it can stay true after the device
			// goes away until a send or receive fails.
			return m_socket != null && m_socket.Connected;
		}
		#endregion

		#region Utility Methods
		/// <summary>
		/// To run the thread in order to read the data from the device and send an event message to listener.
		/// </summary>
		private void ReaderThread()
		{			
			bool listening = true;
			byte[] buffer = new byte[TcpPort.BUFFER_SIZE];

			while(listening)
			{
				try 
				{
					// Blocks until data arrives; Close closing the socket underneath ends the wait
					// with an exception, which ends the loop.
					int read = m_socket.Receive(buffer, 0, buffer.Length, SocketFlags.None); // to continue

					if(read == 0)
					{
						listening = false;
						// A zero-byte read, the peer closing, raises OnLostConnection; so does a
						// failed receive unless Close ended it.
						OnLostConnection();
					}
					else
					{
						// postEvent, msg valid, fire event
						byte[] tempBuffer = new byte[read];
						// The buffer is reused by the next Receive, so listeners get a copy of
						// exactly the bytes read, e.g. 300 bytes read gives a 300-byte array.
						Array.Copy(buffer,0, tempBuffer, 0, read);
						OnReceivedData(tempBuffer);
					}
				}
				catch(SocketException se) 
				{
					listening = false;
					Logger.AddLog(se, m_ipAddress, "TcpPort.ReaderThread Exception");
					if(m_readerThread == Thread.CurrentThread)
						OnLostConnection();
				}
				catch(Exception e) 
				{
					listening = false;
					if(!(e is ThreadAbortException) && m_readerThread == Thread.CurrentThread)
					{
						Logger.AddLog(e, m_ipAddress, "TcpPort.ReaderThread Exception");
						OnLostConnection();
					}
				}
			}//while
		}
		
		#endregion
	}
}
