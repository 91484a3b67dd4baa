/*
 * Contract for a socket client: Startup takes an existing Socket, incoming data raises
 * ReceivedMessage, and Disconnect takes the calling thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Brarimex.Communications
{
	public delegate void ReceivedMessageHandler(ISocketClient client, uint commandId, byte[] data);

	public interface ISocketClient
	{
		event EventHandler<EventArgs> ReceivedMessage;

		IPEndPoint RemoteEndPoint { get; }
		string ServerIpAddress { get; }

		void Disconnect(Thread callingThread);
		void Startup(Socket socket);
	}
}
