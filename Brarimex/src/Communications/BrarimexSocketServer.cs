/*
 * Accepts TCP connections on a port from any local address and wraps each accepted socket in a
 * client object, which it keeps in a lock-protected set. The constructor starts a background
 * thread that loops on accept until Shutdown sets the stop flag and stops the listener, which
 * unblocks the pending accept. Messages from every client are forwarded through one
 * ReceivedMessage event. Connect and disconnect notices go out through EventManager under this
 * server's id. Clients leave the set when a ClientDisconnectedEvent reaches OnClientDiconnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using Brarimex.Messaging;
using Brarimex.Utilities;

namespace Brarimex.Communications
{
	/// <summary>
	/// Summary description for BrarimexSocketServer.
	/// </summary>
	public class BrarimexSocketServer
	{
		/// <summary>
		/// Raised on the receiving client's thread with the client as sender, for messages from
		/// every connected client.
		/// </summary>
		public event EventHandler< EventArgs > ReceivedMessage = null;

		const int MAX_NO_RESPONSE_COUNT = 3;
		const int CLIENT_STATUS_CHECK_PERIOD = 5000;
	   

		TcpListener		m_listener = null;
		Thread			m_listenThread = null;
		int				m_port;
		/// <summary>
		/// Used as a set, with each client as both key and value. It is locked on itself because
		/// the listener thread adds entries while event handlers remove them.
		/// </summary>
		Dictionary<ISocketClient, ISocketClient> m_connections;
		Guid			m_id;
		ManualResetEvent m_killThreadEvent = null;
		bool							m_shutingDown = false;
	
		public int Port{ get { return m_port; } }
		public Guid Id{	get { return m_id; } }
		public bool IsAlive
		{
			get
			{
				return (m_listenThread != null && m_listenThread.IsAlive);
			}
		}
		public BrarimexSocketServer( int port )
		{
			m_id = System.Guid.NewGuid();
			m_port = port;
			m_connections = new Dictionary<ISocketClient, ISocketClient>();
			m_shutingDown = false;
			m_listener = new TcpListener( IPAddress.Any, m_port );

			m_killThreadEvent = new ManualResetEvent( false );
			// Start listening...
			m_listenThread = new Thread( new ThreadStart( ListenerThread ) );
			// Background, so a server that is never shut down does not keep the process alive.
			m_listenThread.IsBackground = true;
			m_listenThread.Start();

			// Register with the EventManager system...
			EventManager.Register( this, m_id );
			EventManager.Subscribe( Guid.Empty, typeof( ClientDisconnectedEvent ), this, new EventManager.ProcessEventHandler( OnClientDiconnected ) );
		}

		public void Shutdown()
		{
			// Set before the listener is stopped, so that when the blocked accept throws, the loop
			// sees the flag and exits instead of accepting again.
			m_shutingDown = true;

			m_listener.Stop();
			if ( m_listenThread != null )
			{
				// Gives the loop up to one second to notice the flag before the thread is forced
				// to end.
				if ( !m_listenThread.Join( 1000 ) )
				{
					try
					{
						m_listenThread.Abort();
					}
					catch ( ThreadAbortException )
					{
						// Ignore, this happens when the Thread is aborted...
					}
				}
				m_listenThread = null;
			}
			EventManager.Unregister( m_id );


		}

		private void ListenerThread()
		{
			m_listener.Start();
			while ( !m_shutingDown )
			{
				try
				{
					// Stopping the listener makes this call throw. The catch below swallows that
					// and any other accept or setup failure, so the loop simply re-checks the
					// flag.
					Socket socket = m_listener.AcceptSocket();
					socket.Blocking = true;
					LingerOption lingerOption = new LingerOption( false, 0 );
					socket.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption );
					socket.SetSocketOption( SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, 1 );
					ISocketClient socketClient = new BrarimexSocketClient();
					socketClient.ReceivedMessage += new EventHandler< EventArgs >( ReceivedMessageFromClient );
					socketClient.Startup( socket );
	                
					// Protect...
					lock ( m_connections )
					{
						// The client is added only after Startup, so listed clients are already
						// running.
						m_connections.Add( socketClient, socketClient );
					}
	                
					Logger.AddLog( LogType.Release, "SocketServer", "Connected to client, IP:{0}", socket.RemoteEndPoint.ToString() );
	                
					EventManager.FireEvent( m_id, new ClientConnectedEvent( socketClient ) );
				}
				catch ( System.Exception )
				{
					// Ignore
				}
			}
			Logger.AddLog( LogType.Diag, "BrarimexSocketServer", "ListenerThread terminated!" );

		}

        private void ReceivedMessageFromClient(object sender, EventArgs e)
        {
            if (ReceivedMessage != null) 
                ReceivedMessage(sender, e);
        }

		public ArrayList GetConnections()
		{
			// Built under the lock as a copy, so callers can iterate it while clients connect or
			// disconnect.
			ArrayList retList = new ArrayList();
			lock ( m_connections )
			{
				foreach ( ISocketClient client in m_connections.Values )
				{
					retList.Add( client );
				}
			}
			return retList;
		}

		#region Event Handlers
		void OnClientDiconnected( object eventData )
		{
			// On Disconnect, handler...
			ClientDisconnectedEvent evt = (ClientDisconnectedEvent)eventData;
			lock ( m_connections )
			{
				// Clients not in the set are ignored, so a repeated disconnect for the same client
				// neither logs, re-fires the event, nor disconnects it again.
				if ( m_connections.ContainsKey( evt.Client ) )
				{
					m_connections.Remove( evt.Client );
					Logger.AddLog( LogType.Release, "SocketServer", "Disconnected from client, IP:{0}", evt.Client.RemoteEndPoint );
					EventManager.FireEvent( m_id, new ClientDisconnectedEvent( evt.Client ) );
					evt.Client.Disconnect( null );

				}
			}

		}
		#endregion
	}
}
