using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using Brarimex.Communications;
using Brarimex.Utilities;
using Brarimex.Messaging;

using LorneZo.Utilities;

namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// Event data for a newly connected client
    /// </summary>
    public class ClientConnectedEventArgs : EventArgs
    {
        public ISocketClient Client;
    }

    /// <summary>
    /// This is a socket server wrapper class that performs the following task.
    /// 1. Listens to the specific port on a thread for connection requests
    /// 2. When a connection is establish a new socket is created and notification given
    /// 3. The socket is given to a holder class that will manage the connection and dispatch messages
    /// </summary>
    public class SimpleGarvarenSocketServer
    {
        /// <summary>
        /// Event that is triggered on new message received
        /// </summary>
        public event EventHandler<EventArgs> ReceivedMessage;

        /// <summary>
        /// Notification that a new client has connected to the server
        /// </summary>
        public event EventHandler<ClientConnectedEventArgs> ClientConnected;

        /// <summary> Returns the GUID that is used to publish system events from this instance </summary>
        public Guid Id
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// Create an instance of the SimpleGarvarenSocketServer
        /// </summary>
        /// <param name="config"></param>
        /// <param name="socketClientType"></param>
        public SimpleGarvarenSocketServer(ISimpleGarvarenConfig config, Type socketClientType)
        {
            _config = config;

            m_id = Guid.NewGuid();
            m_connections = new Dictionary<ISocketClient, ISocketClient>();
            _socketClientType = socketClientType;

            m_shutingDown = false;
            // Listens on every local interface, on the same ASCII port that outbound clients use.
            m_listener = new TcpListener(IPAddress.Any, _config.PortAscii );
            m_listenThread = new Thread(ListenerThread);
            m_listenThread.IsBackground = true;
            m_listenThread.Name = "SimpleGarvarenListener";
            m_listenThread.Start();

            // We need to register with the Event manager in case we need to shutdown
            EventManager.Register(this, m_id);
            // Subscribes to disconnects from any source because clients raise them with an empty
            // ID.
            EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, new EventManager.ProcessEventHandler(OnClientDiconnected));
        }

        /// <summary> Called to break our listener thread and to close all open connections </summary>
        public void Shutdown()
        {
            m_shutingDown = true;

            // Kill our listen socket
            m_listener.Stop();

            // Kill our thread
            if (m_listenThread != null)
            {
                // Waits up to one second for the thread to exit on its own before aborting it.
                if (m_listenThread.Join(1000) == false)
                {
                    try
                    {
                        m_listenThread.Abort();
                    }
                    catch (System.Threading.ThreadAbortException) { }
                }
                // drop the reference
                m_listenThread = null;
            }

            EventManager.Unregister(m_id);
        }

        /// <summary> This routine spins forever in a loop waiting for a new connection to our port </summary>
        void ListenerThread()
        {
            // Open our TCP Port for listening
            m_listener.Start();

            // Loop forever, waiting for a connection.
            while (!m_shutingDown)
            {
                try
                {
                    // Wait for a connection (blocking)
                    Socket socket = m_listener.AcceptSocket();

                    socket.Blocking = true;

                    LingerOption lo = new LingerOption(false, 0);
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);

                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);//disable Nagel's algorithm

                    //
                    // Create a new client object
                    //
                    ConstructorInfo constructor = _socketClientType.GetConstructor(new System.Type[] { typeof(System.Net.Sockets.Socket), typeof(ISimpleGarvarenConfig), typeof(Boolean) });
                    if (constructor == null)
                    {
                        throw new ApplicationException("ISocketClient object is missing required constructor");
                    }

                    // Accepted clients are created with keep-alives off and without threads
                    // running; threads start only in Startup below.
                    ISocketClient client = (ISocketClient)constructor.Invoke(new object[] { socket, _config, false });
                    // Attached before Startup so no message received on the new connection is
                    // missed.
                    client.ReceivedMessage += new EventHandler<EventArgs>(ReceivedMessageFromClient);

                    //
                    // Add to our connection list
                    //
                    lock (m_connections)
                    {
                        m_connections.Add(client, client);
                    }

                    //
                    // Logging and call back registered objects
                    //
                    Logger.AddLog(LogType.Normal, clsName, "Connected to client, IP:{0}", socket.RemoteEndPoint.ToString());

                    if (ClientConnected != null)
                    {
                        // Raised before Startup, so handlers can register the client before any
                        // message from it is handled.
                        ClientConnected(this, new ClientConnectedEventArgs { Client = client });
                    }

                    //
                    // Kick off the worker thread for the client object
                    //
                    client.Startup(socket);
                }
                catch (Exception)
                {
                }
            }
            Logger.AddLog(LogType.Normal, clsName, "ListenerThread terminated!");
        }// end ListenerThread

        /// <summary> This routine is called when we get a new message from a client we fire the message to the event handler </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ReceivedMessageFromClient(object sender, EventArgs e)
        {
            // Just pass the message to our parent object, this low level socket server doesn't know anything about messages
            if (ReceivedMessage != null)
            {
                ReceivedMessage(sender, e);
            }
        }

        /// <summary> Returns a list of all connected clients </summary>
        /// <returns></returns>
        public ArrayList GetConnections()
        {
            ArrayList list = new ArrayList();

            lock (m_connections)
            {
                // Go through our list
                foreach (ISocketClient client in m_connections.Values)
                {
                    list.Add(client);
                }
            }

            return list;
        }

        /// <summary> Called when we get a client disconnected event </summary>
        /// <param name="eventData"></param>
        void OnClientDiconnected(object eventData)
        {
            ClientDisconnectedEvent evt = (ClientDisconnectedEvent)eventData;

            lock (m_connections)
            {
                // Only the first disconnect event for a client passes this check; repeats are
                // ignored.
                if (m_connections.ContainsKey(evt.Client))
                {
                    // Remove the client from our list
                    m_connections.Remove(evt.Client);

                    Logger.AddLog(LogType.Normal, clsName, "Disconnected from client, IP:{0}", evt.Client.RemoteEndPoint);


                    // Send out a disconnect event
                    EventManager.FireEvent(m_id, new ClientDisconnectedEvent(evt.Client));

                    // Kill our client
                    evt.Client.Disconnect(null);
                }
            }
        }

        #region Data

        TcpListener m_listener;
        Thread m_listenThread;

        Dictionary<ISocketClient, ISocketClient> m_connections;
        Guid m_id;
        ISimpleGarvarenConfig _config;
        bool m_shutingDown;
        Type _socketClientType;

        private static readonly string clsName = typeof(SimpleGarvarenSocketServer).Name;
        #endregion Data
    }// end class SimpleGarvarenSocketServer
}
