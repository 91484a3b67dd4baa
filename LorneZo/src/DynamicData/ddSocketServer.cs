/*
 * Listens on one TCP port, PortAscii plus the line index, and turns each accepted socket into a
 * client object of the type given at construction. A background thread accepts connections, builds
 * each client through its (Socket, IddConfig) constructor, records it and fires
 * ClientConnectedEvent under this server's Id. Disconnects arrive as ClientDisconnectedEvent with
 * Guid.Empty as source; the server handles only clients it holds, re-fires the event under its own
 * Id and disconnects the client. Messages from its clients are forwarded through its own
 * ReceivedMessage event.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Brarimex.Communications;
using Brarimex.Utilities;
using Brarimex.Messaging;

#endregion

namespace LorneZo.DynamicData
{
  public class ddSocketServer
  {
    private IddConfig _config;
    private TcpListener m_listener;
    private Thread m_listenThread;
    /// <summary>
    /// Used as a set: each client is both key and value.
    /// </summary>
    private Dictionary<ISocketClient, ISocketClient> m_connections;
    private Guid m_id;
    private Type _socketClientType;

    private int m_serverPort;
    private bool m_shutingDown;

    public event EventHandler<EventArgs> ReceivedMessage;

    public Guid Id
    {
      get { return m_id; }
    }

    #region Startup/Shutdown code
    /// <summary>
    /// socketClientType must implement ISocketClient and have a public constructor taking (Socket,
    /// IddConfig); otherwise every accept ends in an exception that the listener loop swallows.
    /// </summary>
    public ddSocketServer(int lineIndex, IddConfig config, Type socketClientType)
    {
      _config = config;
      m_id = Guid.NewGuid();
      m_connections = new Dictionary<ISocketClient, ISocketClient>();
      _socketClientType = socketClientType;
      m_shutingDown = false;

      m_serverPort = _config.PortAscii + lineIndex;
      m_listener = new TcpListener(IPAddress.Any, m_serverPort);

      m_listenThread = new Thread(ListenerThread);
      m_listenThread.IsBackground = true;
      m_listenThread.Name = "ddListener_" + m_serverPort;
      m_listenThread.Start();

      EventManager.Register(this, m_id);
      EventManager.Subscribe(Guid.Empty, typeof(ClientDisconnectedEvent), this, new EventManager.ProcessEventHandler(OnClientDiconnected));
    }

    /// <summary>
    /// The flag is set before Stop, so the exception AcceptSocket throws on stop ends the loop
    /// instead of starting another accept. The thread gets one second to finish before it is
    /// aborted, and connected clients are left as they are.
    /// </summary>
    public void Shutdown()
    {
      m_shutingDown = true;
      m_listener.Stop();
      if (m_listenThread != null)
      {
        if (!m_listenThread.Join(1000))
        {
          try
          {
            m_listenThread.Abort();
          }
          catch (ThreadAbortException)
          { }
        }
        m_listenThread = null;
      }

      EventManager.Unregister(m_id);
    }
    #endregion

    /// <summary>
    /// Any exception from accepting or from building a client is swallowed, and the loop accepts
    /// again.
    /// </summary>
    private void ListenerThread()
    {
      m_listener.Start();
      while (!m_shutingDown)
      {
        try
        {
          // this blocks
          Socket client = m_listener.AcceptSocket();

          client.Blocking = true;
          // disables lingering on the socket
          LingerOption lingerOption = new LingerOption(false, 0);
          client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
          client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

          // With ddSocketClient, this constructor attaches the socket and starts its reader and
          // writer threads.
          ConstructorInfo con = _socketClientType.GetConstructor(new Type[] { typeof(Socket), typeof(IddConfig) });
          if (con == null)
          {
            throw new ApplicationException("ISocketClient object is missing required constructor");
          }
          ISocketClient readerSocket = (ISocketClient)con.Invoke(new object[] { client, _config });
          readerSocket.ReceivedMessage += ReceivedMessageFromClient;

          lock (m_connections)
          {
            m_connections.Add(readerSocket, readerSocket);
          }
          Logger.AddLog(LogType.Error, "ddSocketServer", "Connected to client, IP:{0}", client.RemoteEndPoint.ToString());
          EventManager.FireEvent(m_id, new ClientConnectedEvent(readerSocket));
        }
        catch (Exception)
        {
        }
      }
      Logger.AddLog(LogType.Error, "ddSocketServer", "ListenerThread terminated!");
    }

    private void ReceivedMessageFromClient(object sender, EventArgs e)
    {
      if (ReceivedMessage != null)
      {
        ReceivedMessage(sender, e);
      }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate while clients come and go.
    /// </summary>
    public List<ISocketClient> GetConnections()
    {
      lock (m_connections)
      {
        return new List<ISocketClient>(m_connections.Values);
      }
    }

    /// <summary>
    /// Every server receives each disconnect. The ContainsKey check limits the work to this
    /// server's own clients and to the first report for each. Disconnect(null) runs under the lock
    /// and sleeps for the client's ack timeout before returning.
    /// </summary>
    private void OnClientDiconnected(object eventData)
    {
      ClientDisconnectedEvent evt = (ClientDisconnectedEvent)eventData;
      lock (m_connections)
      {
        if (m_connections.ContainsKey(evt.Client))
        {
          m_connections.Remove(evt.Client);

          Logger.AddLog(LogType.Error, "ddSocketServer", "Disconnected from client, IP:{0}", evt.Client.RemoteEndPoint);
          EventManager.FireEvent(m_id, new ClientDisconnectedEvent(evt.Client));
          evt.Client.Disconnect(null);
        }
      }
    }
  }
}
