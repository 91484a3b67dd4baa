/*
 * Creates one process-wide manager that opens four listening servers, one per line index on
 * consecutive ports starting at PortAscii, and tracks the clients connected to each. Each server
 * reports connects and disconnects through events fired under its own Id. The manager wraps each
 * new ddSocketClient in a ddSocket and drops it on disconnect. The line index is recovered from
 * the client's local port minus PortAscii, so it matches the server that accepted the client.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Brarimex.Communications;
using Brarimex.Messaging;
using Brarimex.Utilities;

#endregion

namespace LorneZo.DynamicData
{
  public class ddSocketManager
  {
    private static ddSocketManager m_ftpSocketManager;
    private IddConfig _config;
    /// <summary>
    /// Maps each line index to the clients connected on that line, each with its ddSocket wrapper.
    /// </summary>
    private Dictionary<int, Dictionary<ddSocketClient, ddSocket>> m_connections;
    private List<ddSocketServer> m_socketServers;

    #region Constructor Code
    #region Singleton Code
    /// <summary>
    /// Only the first call builds the manager; later calls, even with a different config, are
    /// ignored and Current keeps the first instance.
    /// </summary>
    public static void CreateInstance(IddConfig config)
    {
      if (m_ftpSocketManager == null)
      {
        m_ftpSocketManager = new ddSocketManager(config);
      }
    }

    public static ddSocketManager Current
    {
      get { return m_ftpSocketManager; }
    }

    public List<ddSocketServer> SocketServers
    {
      get { return m_socketServers; }
    }

    #endregion
    private ddSocketManager(IddConfig config)
    {
      _config = config;

      m_connections = new Dictionary<int, Dictionary<ddSocketClient, ddSocket>>();

      EventManager.Register(this);

      m_socketServers = new List<ddSocketServer>();
      // The index both keys m_connections and sets each server's port, which keeps the two
      // aligned.
      for (int index = 0; index < 4; index++)
      {
        m_connections.Add(index, new Dictionary<ddSocketClient, ddSocket>());

        m_socketServers.Add(new ddSocketServer(index, _config, typeof(ddSocketClient)));
        EventManager.Subscribe(m_socketServers[index].Id, typeof(ClientConnectedEvent), this, new EventManager.ProcessEventHandler(OnClientConnected));
        EventManager.Subscribe(m_socketServers[index].Id, typeof(ClientDisconnectedEvent), this, new EventManager.ProcessEventHandler(OnClientDiconnected));
      }
    }
    #endregion

    private void OnClientConnected(object eventData)
    {
      ClientConnectedEvent evt = (ClientConnectedEvent)eventData;
      lock (m_connections)
      {
        ddSocketClient client = evt.Client as ddSocketClient;
        // Example: with PortAscii 5000, a client accepted on port 5002 maps to index 2. A port
        // outside the four lines would make the dictionary indexer throw.
        int index = client.ServerPortNumber - _config.PortAscii;
        // A client already recorded is ignored, so a repeated event does not create a second
        // ddSocket.
        if (!m_connections[index].ContainsKey(client))
        {
          Logger.AddLog(LogType.Info, "ddSocketManager", "Client connected. LineIndex={0}, IP Address:{1}",
                                                                    index, client.RemoteEndPoint);

          m_connections[index].Add(client, new ddSocket(client, _config));
        }
      }
    }

    private void OnClientDiconnected(object eventData)
    {
      ClientDisconnectedEvent evt = (ClientDisconnectedEvent)eventData;
      lock (m_connections)
      {
        ddSocketClient client = evt.Client as ddSocketClient;
        int index = client.ServerPortNumber - _config.PortAscii;

        // Only a recorded client is removed, so a repeated disconnect event has no effect.
        if (m_connections[index].ContainsKey(client))
        {
          Logger.AddLog(LogType.Info, "ddSocketManager", "Client disconnected. LineIndex={0}, IP Address:{1}",
                                                                                  index, client.RemoteEndPoint);
          m_connections[index].Remove(client);
        }
      }
    }

    /// <summary>
    /// Stops every listener and then drops all event subscriptions; connected clients are not
    /// disconnected here.
    /// </summary>
    public void Shutdown()
    {
      Logger.AddLog(LogType.Error, "ddSocketManager", "Shutdown started.");

      m_socketServers.ForEach(s => s.Shutdown());

      EventManager.UnSubscribeAll(this);
      EventManager.Unregister(this);

      Logger.AddLog(LogType.Error, "ddSocketManager", "Shutdown done.");
    }
  }
}
