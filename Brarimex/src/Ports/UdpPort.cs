using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace Brarimex.Ports
{
	/// <summary>
	/// Binds and starts both threads in the constructor; Connect only reports whether the socket
	/// exists.
	/// </summary>
	public class UdpPort : Port
	{
		private class qItem
		{
			public IPEndPoint EndPoint			{ get; set; }
			public byte[] Buffer				{ get; set; }

			public qItem(IPEndPoint ep, byte[] buffer)
			{
				EndPoint = ep;
				Buffer = buffer;
			}
		}

		public delegate void ReceivedDataHandler(byte[] data, IPEndPoint remoteEndPoint);

		public event ReceivedDataHandler ReceivedData;

		UdpClient m_socket;
		/// <summary>
		/// Receiving and raising events are split, so a slow ReceivedData handler delays events but
		/// does not hold up reading the socket.
		/// </summary>
		Thread m_readerThread, m_notifierThread;	// rdr sets while in rdv. event notification thd fires rdv event.
		private bool m_readerThreadRunning;
		private bool m_notifierThreadRunning;
		
		public bool Running 
		{
			get {
				if (_disposed)
					throw new ObjectDisposedException(this.ToString());
				if (m_socket != null &&
					m_notifierThread != null &&	m_notifierThreadRunning &&
					m_readerThread != null && m_readerThreadRunning)
					return true;
				else 
					return false;
			}
		}

		public System.Net.EndPoint LocalEndPoint
		{
			get 
			{
				if (_disposed)
					throw new ObjectDisposedException(this.ToString());
				return m_socket.Client.LocalEndPoint;
			}
		}

		private object m_syncRoot = new object();
		private Queue<qItem> m_q = new Queue<qItem>(8);

//*********************************************************************************

		public UdpPort(int port)
		{
			m_socket = new UdpClient();
			// Must be set before Bind; lets other sockets bind the same port.
			m_socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			// IPAddress.Any receives on every interface; with port 0 the OS picks one, readable
			// from LocalEndPoint.
			m_socket.Client.Bind(new IPEndPoint(IPAddress.Any, port));
			m_notifierThread = new Thread(NotifierThread);
			m_notifierThread.Name = "UDPNotifier_" + port;
			m_notifierThread.IsBackground = true;	// So that when main thd exits, so will this.
			m_notifierThread.Start();

			m_readerThread = new Thread(new ThreadStart(ReaderThread));
			m_readerThread.Name = "UDPReader_" + port;
			m_readerThread.IsBackground = true;	// So that when main thd exits, so will this.
			m_readerThread.Priority = ThreadPriority.Highest;
			m_readerThread.Start();
		}

		~UdpPort()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool _disposed = false;
		///<summary>
		/// Canonical to Dispose, do not change it.
		///</summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			if (disposing)
			{
				// Close runs only on an explicit Dispose; the finalizer leaves the threads and
				// socket alone.
				this.Close();
			}

			_disposed = true;
		}
		
		public override bool Connect(int timeout)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.ToString());
			
			return IsConnected();
		}

		public override bool IsConnected()
		{
			if (_disposed)
				throw new ObjectDisposedException(this.ToString());
			if (m_socket != null)
				return true;
			else
				return false;
		}

		private void ReaderThread()
		{
			m_readerThreadRunning = true;
			IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				while (true)
				{
					byte[] buffer;
					try
					{
						buffer = m_socket.Receive(ref remote);
					}
					catch (SocketException ex)
					{
						// A reset reported for an earlier send does not close the socket.
						if (ex.SocketErrorCode == SocketError.ConnectionReset)
							continue;
						throw;
					}
					// An empty datagram ends the reader for good; nothing more is received on this
					// instance.
					if (buffer.Length == 0)
						break;
					// The queue is shared with the notifier thread, so enqueue and dequeue both
					// hold m_syncRoot.
					lock (m_syncRoot)
					{
						m_q.Enqueue(new qItem(remote, buffer));
					}
				}
			}
			catch (Exception /* unused, socket closed hence notifier thd should also exit */) { }
			finally
			{
				m_readerThreadRunning = false;
			}
		}

		// Retrieve events and Fire, since the Reader thd sets the data and only some one needs to fire
		// This is a seperate thread which fires the events.
		private void NotifierThread()
		{
			m_notifierThreadRunning = true;
			qItem q;
			try
			{
				while (true)
				{
					if (m_q.Count > 0)
					{
						lock (m_syncRoot)
						{
							q = m_q.Dequeue();
						}
						// Handlers run on this thread, not the UI thread; an exception from a
						// handler is ignored and later events are still raised.
						try
						{
							OnReceivedData(q.Buffer, q.EndPoint);
						}
						catch (Exception /* unused, handler failure */) { }
					}
					else
					{
						//idle
						Thread.Sleep(30);
					}
				}
			}
			catch (Exception /* unused, socket closed hence reader thd should also exit */) { }
			finally
			{
				m_notifierThreadRunning = false;
			}
		}

		protected void OnReceivedData(byte[] data, IPEndPoint remoteEndPoint)
		{
			if (ReceivedData != null)
				ReceivedData(data, remoteEndPoint);
		}

		public override bool Send(byte[] data)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.ToString());
			bool result = true;
			try
			{
				m_socket.Send(data, data.Length);
			}
			catch (Exception /* unused */) 
			{
				result = false;
			}
			return result;
		}

		public override bool Send(byte[] data, int length)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.ToString());
			bool result = true;
			try
			{
				m_socket.Send(data, length);
			}
			catch (Exception /* unused */)
			{
				result = false;
			}
			return result;
		}

		public override void Close()
		{
			// Can be called repeatedly before Dispose, since each member is nulled once released.
			if (_disposed)
				throw new ObjectDisposedException(this.ToString());
			if (m_notifierThread != null)
			{
				// The notifier stops first, so datagrams still queued are never raised.
				m_notifierThread.Abort();
				m_notifierThread = null;
			}
			if (m_readerThread != null)
			{
				m_readerThread.Abort();
				m_readerThread = null;
			}
			if (m_socket != null)
			{
				m_socket.Close();
				m_socket = null;
			}
		}

		public void Send(byte[] data, IPEndPoint endPoint)
		{
			if (_disposed)
				throw new ObjectDisposedException(this.ToString());
			try
			{
				m_socket.Send(data, data.Length, endPoint);
			}
			catch (Exception /* unused */) { }
		}
	}
}
