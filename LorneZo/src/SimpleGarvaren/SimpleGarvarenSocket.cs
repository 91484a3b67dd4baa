using System;
using System.Net;
using System.Threading;
using Brarimex.Communications;
using Brarimex.Messaging;

namespace LorneZo.SimpleGarvaren
{
	/// <summary>
	/// Implements IGarvarenProxy methods to talk to VFD via a TCP/IP aka an "ethernet card" emulator.
	/// </summary>
	public class SimpleGarvarenSocket : IGarvarenProxy, IDisposable
	{
		SimpleGarvarenSocketClient _client;
		ISimpleGarvarenConfig _config;
		bool _disposed;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="serverIpAddress">IP address of the ethernet card emulator</param>
		/// <param name="config">Configuration used by the socket client</param>
		public SimpleGarvarenSocket(string serverIpAddress, ISimpleGarvarenConfig config)
		{
			_config = config;
			_client = new SimpleGarvarenSocketClient(serverIpAddress, _config);
			_client.ReceivedMessage	+= OnReceivedMessage;
			_client.SentMessage		+= OnSentMessage;

			_client.ReaderThreadPriority = ThreadPriority.Normal;
			_client.WriterThreadPriority = ThreadPriority.Normal;

			EventManager.Register(this);
			EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, OnClientDiconnected);
		}

		/// <summary>
		/// Constructor 2
		/// </summary>
		/// <param name="client">simple garvaren socket client</param>
		/// <param name="config">Configuration used by the socket client</param>
		public SimpleGarvarenSocket(SimpleGarvarenSocketClient client, ISimpleGarvarenConfig config)
		{
			_config = config;
			_client = client;
			_client.ReceivedMessage += OnReceivedMessage;
			_client.SentMessage += OnSentMessage;
			_client.ReaderThreadPriority = ThreadPriority.Normal;
			_client.WriterThreadPriority = ThreadPriority.Normal;

		}

		#region IDisposable Members

		/// <summary>
		/// Destructor
		/// </summary>
		~SimpleGarvarenSocket()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);

			// The finalizer is suppressed only after cleanup has run, so the object is never
			// disposed twice.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of this object.
		/// </summary>
		/// <param name="disposing">If true is passed to this method, it is safe to access the 
		/// state of other managed objects, sockets, devices etc. Otherwise, if false is passed,
		/// the state of other managed objects is NOT guaranteed to be safe, and all the dispoable
		/// objects will be taken care of by the garbage collector.</param>
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing. On the finalizer path only the
			// flag is set, because the client may already have been finalized.
			if (!_disposed)
			{
				if (disposing)
				{
					// The handler is detached before the client is disposed, so messages received
					// during shutdown raise no events from this object.
					_client.ReceivedMessage -= OnReceivedMessage;
					_client.Dispose();
					EventManager.Unregister(this);
				}
				// Indicate that the instance, and all it's members have been disposed.
				_disposed = true;
			}
		}
		#endregion

		#region IGarvarenProxy Members

		/// <summary>
		/// Connects the client if it is not already connected.
		/// </summary>
		/// <returns>true if connected, false otherwise</returns>
		public bool Connect()
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			// The state is read again after the attempt, so false means the client is still not
			// connected.
			if (!_client.IsConnected())
			{
				_client.Connect();
			}
			return _client.IsConnected();
		}
		/// <summary>
		/// Determines if the portal is connected or not.
		/// </summary>
		/// <returns>true if connected, false otherwise</returns>
		public bool IsConnected()
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			return _client.IsConnected();
		}
		public void OnReceivedMessage(object sender, EventArgs e)
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			// This handler expects AsciiMessageEventArgs. Any other EventArgs makes args null, and
			// the next line then throws.
			AsciiMessageEventArgs args = e as AsciiMessageEventArgs;
			// Sent and received messages raise the same SimpleGarvarenEvent, so the event type alone
			// does not say which direction a command travelled.
			EventManager.FireEvent(Guid.Empty, new SimpleGarvarenEvent(args.Command, this));
		}
		public void OnSentMessage(object sender, EventArgs e)
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			AsciiMessageEventArgs args = e as AsciiMessageEventArgs;
			EventManager.FireEvent(Guid.Empty, new SimpleGarvarenEvent(args.Command, this));
		}

		private void OnClientDiconnected(object eventData)
		{
			// Only a disconnect of this instance's own client triggers a shutdown; events for
			// other clients reaching this shared subscription are ignored.
			if (((ClientDisconnectedEvent)eventData).Client == _client)
			{
				_client.Disconnect(null);
			}
		}

		/// <summary>
		/// Gets the property representing the port number we are connecting to. Read Only.
		/// </summary>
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
		/// Gets the property representing the emulation format used.
		/// </summary>
		public ProtocolFormat Format
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());
				// Always reports Xml, whatever the configuration holds.
				return ProtocolFormat.Xml;
			}
		}
		/// <summary>
		/// Gets the buffer size of this device
		/// </summary>
		public int BufferSize
		{
			// 1024 * 1024 = 1,048,576 bytes. Unlike the other members, this does not check for
			// disposal.
			get { return 1024*1024; }
		}
		/// <summary>
		/// Sends an GARVAREN message with no return value expected.
		/// Response from the portal if any is passed to you via an event.
		/// </summary>
		/// <param name="endPoint">end point representing the machine you are sending this message to.</param>
		/// <param name="msg">SimpleGarvarenCommand (like "IDTD" or "ICRC") the command to send.</param>
		public void SendMessage(IPEndPoint endPoint, ISimpleGarvarenCommand msg)
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			_client.SendMessage(msg);
		}

		/// <summary>
		/// Send a message to the network, and blocks until the response command message comes back (expectedResponseId).
		/// </summary>
		/// <param name="endPoint">Port and ip of the VFD </param>
		/// <param name="msg">GARVAREN message</param>
		/// <param name="timeout">Not used; a fixed timeout of 10 seconds is applied</param>
		/// <param name="responseId">Response ID</param>
		/// <param name="responseMsg">Response message</param>
		/// <returns>TRUE if succuess, FALSE otherwise.</returns>
		public bool SendMessageAndGetResponse(IPEndPoint endPoint, ISimpleGarvarenCommand msg, int timeout, 
				SimpleGarvarenCommand responseId, out ISimpleGarvarenCommand responseMsg)
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			responseMsg = null;
			bool status = false;
			// The response id is narrowed to a byte, so only the low eight bits of its value are
			// matched. The wait is 10000 ms, which is 10 seconds.
			if (_client.SendMessageAndGetResponse(msg, (byte)responseId, 10000, ref responseMsg))
			{
				status = true;
			}
			return status;
		}
		/// <summary>
		/// Sends a message and waits for an acknowledgement.
		/// </summary>
		/// <param name="endPoint">Port and ip of the VFD</param>
		/// <param name="msg">GARVAREN message</param>
		/// <param name="timeout">Timeout in milliseconds to wait</param>
		/// <returns>TRUE if acknowledged, FALSE otherwise.</returns>
		public bool SendMessageAndGetAck(IPEndPoint endPoint, ISimpleGarvarenCommand msg, int timeout)
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			bool status = false;
			ISimpleGarvarenCommand responseMessage = null;
			// Success only means an ACK arrived within the timeout; the ACK message itself is
			// dropped.
			if (_client.SendMessageAndGetResponse(msg, (byte)SimpleGarvarenCommand.Ack, timeout, ref responseMessage))
				status = true;
			return status;
		}


		/// <summary>
		/// Disconnect and shutdown all threads. 
		/// </summary>
		public void Disconnect()
		{
			if (_disposed)
				throw new ObjectDisposedException(ToString());
			_client.Disconnect(null);
		}

		#endregion
	}
}
