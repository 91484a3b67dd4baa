using System;
using System.Collections.Generic;

using Brarimex.Messaging;
using Brarimex.Communications;
using Brarimex.Utilities;

using LorneZo.Utilities;


namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// This class is used to create a TIPS service that is always listening
    /// for connections. When the service accepts a socket it creates a new thread and 
    /// creates a TCP packet.
    /// </summary>
    public class SimpleGarvarenSocketManager
    {

        /// <summary>
        /// Create an instance of this class
        /// </summary>
        public static void CreateInstance(ISimpleGarvarenConfig config)
        {
            // Later calls are ignored, so the config from the first call is kept for the process.
            if (m_ftpSocketManager == null)
            {
                m_ftpSocketManager = new SimpleGarvarenSocketManager(config);
            }
        }

        /// <summary> 
        /// Returns the singleton reference to our SimpleGarvarenSocketManager object. 
        /// </summary>
        public static SimpleGarvarenSocketManager Current
        {
            get
            {
                return m_ftpSocketManager;
            }
        }

        /// <summary> returns reference to the server socket listener </summary>
        public SimpleGarvarenSocketServer SocketServer
        {
            get
            {
                return m_socketServer;
            }
        }

        /// <summary> This constructor is private because SimpleGarvarenSocketManager is a singlton we need to only instantiate this class once. </summary>
        SimpleGarvarenSocketManager(ISimpleGarvarenConfig config)
        {
            _config = config;
            // Create a list of existing connections
            m_connections = new Dictionary<SimpleGarvarenSocketClient, SimpleGarvarenSocket>();

            // Start our listener thread that will create new connections
            m_socketServer = new SimpleGarvarenSocketServer(_config, typeof(SimpleGarvarenSocketClient));
            // Both this event and the ClientConnected system event can report the same client, so
            // each handler checks before adding.
            m_socketServer.ClientConnected += new EventHandler<ClientConnectedEventArgs>(m_socketServer_ClientConnected);
            // We need to listen for SystemEvents to create/destroy connection objects
            EventManager.Register(this);
            // Disconnect events are only taken from the server's own ID, which the server re-fires
            // after it has already torn the client down.
            EventManager.Subscribe(m_socketServer.Id, typeof(ClientConnectedEvent), this, new EventManager.ProcessEventHandler(OnClientConnected));
            EventManager.Subscribe(m_socketServer.Id, typeof(ClientDisconnectedEvent), this, new EventManager.ProcessEventHandler(OnClientDiconnected));
        }

        /// <summary>
        /// This is called from the socket layer when a new client connected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_socketServer_ClientConnected(object sender, ClientConnectedEventArgs e)
        {
            lock (m_connections)
            {
                SimpleGarvarenSocketClient client = e.Client as SimpleGarvarenSocketClient;
                // The direct event and the system event may both arrive for one client; the check
                // keeps only one SimpleGarvarenSocket per client.
                if (m_connections.ContainsKey(client) == false)
                {
                    m_connections.Add(client, new SimpleGarvarenSocket(client, _config));
                }
            } 
   
        }

        /// <summary> Called when we get a connection event to create a new instance of our socket client </summary>
        /// <param name="eventData"></param>
        void OnClientConnected(object eventData)
        {
            lock (m_connections)
            {

                ClientConnectedEvent evt = (ClientConnectedEvent)eventData;

                SimpleGarvarenSocketClient client = evt.Client as SimpleGarvarenSocketClient;

                if (m_connections.ContainsKey(client) == false)
                {
                    m_connections.Add(client, new SimpleGarvarenSocket(client,_config));
                }
            }
        }

        /// <summary> Called when we get a disconnection event from the scocket layer </summary>
        /// <param name="eventData"></param>
        void OnClientDiconnected(object eventData)
        {
            lock (m_connections)
            {
                ClientDisconnectedEvent evt = (ClientDisconnectedEvent)eventData;

                SimpleGarvarenSocketClient client = evt.Client as SimpleGarvarenSocketClient;

                // Unknown clients are ignored, so a repeated disconnect event does no harm.
                if (m_connections.ContainsKey(client))
                {
                    m_connections.Remove(client);
                }
            }
        }

        /// <summary> Called from the parent service to make sure all connections are closed </summary>
        public void Shutdown()
        {
            Logger.AddLog(LogType.Normal, clsName, "Shutdown started.");

            // Stopping the listener first prevents new clients from being added while shutting
            // down.
            m_socketServer.Shutdown();
            EventManager.Unregister(this);

            Logger.AddLog(LogType.Normal, clsName, "Shutdown done.");
        }

        #region Data

        static SimpleGarvarenSocketManager m_ftpSocketManager;

        ISimpleGarvarenConfig _config;
        Dictionary<SimpleGarvarenSocketClient, SimpleGarvarenSocket> m_connections;

        // Our listen socket
        SimpleGarvarenSocketServer m_socketServer;

        private static readonly string clsName = typeof(SimpleGarvarenSocketManager).Name;
        #endregion Data

    }// end class SimpleGarvarenSocketManager
}
