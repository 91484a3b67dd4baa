/*
 * Keeps one process-wide manager that maps 1-based line numbers to ComPortClient instances.
 * CreateInstance builds it once from a line list or a single port config, and later calls are
 * ignored. The constructors open no port, so a client appears only when a
 * ComPortConfigurationChangedEvent for its line arrives and replaces that line's entry. Clients
 * are found by line number or through the line settings by port name. Connection events are only
 * logged. Shutdown disconnects every client and clears the instance so a new one can be built.
 */
using System;
using System.Collections.Generic;
using Brarimex.Messaging;
using System.Net.Sockets;
using Brarimex.Utilities;
using LorneZo.Configuration;
using System.Windows.Forms;
namespace LorneZo.DynamicData
{
    public class ComPortManager
    {
        private static ComPortManager _instance;
        private List<LineConfig> _config;
        private Dictionary<int, ComPortClient> _connections;

        #region Singleton
        /// 
        /// GUID=b739376e-75b0-467e-ab8b-95056213c063
        /// 
        /// 
        /// 
        public static void CreateInstance(List<LineConfig> lineConfigs)
        {
            if (_instance == null)
                _instance = new ComPortManager(lineConfigs);
        }

        public static void CreateInstance(ComPortConfig comConfig)
        {
            if (_instance == null)
                _instance = new ComPortManager(comConfig);
        }

        /// 
        /// GUID=8d7e84c7-56fb-4e0b-8d98-fb6d4eaa7eab
        /// 
        public static ComPortManager Current
        {
            get { return _instance; }
        }

        #endregion

        /// 
        /// GUID=4722be91-92c5-467d-9d77-a96005b0c026
        /// 
        /// 
        /// 
        /// 
        /// 
        public ComPortClient this[int lineNumber]
        {
            // Returns null for a line with no client; the lookup goes through the singleton rather
            // than this object.
            get { return _instance.GetConnection(lineNumber); }
        }

        public ComPortClient this[string portName]
        {
            get 
            { 
                // Takes the first line whose port name equals portName exactly, case included;
                // with no match the indexer returns null.
                LineConfig config = _config.Find(delegate(LineConfig c) 
                {
                    return c.SerialConfig.PortName == portName;
                });

                ComPortClient result = null;

                if (config != null)
                {
                    // The dictionary is keyed by the 1-based LineNumber, the same numbering
                    // as the int indexer.
                    result = this[config.LineNumber];
                }

                return result;
            }
        }
        private ComPortManager(List<LineConfig> lineConfigs)
        {
            _config = lineConfigs;
            _connections = new Dictionary<int, ComPortClient>();

            // Stop undoes this registration and both subscriptions.
            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortClientConnectionEvent), this, OnClientConnectionChanged);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortConfigurationChangedEvent), this, OnConfigurationChanged);
        }

        private ComPortManager(ComPortConfig comConfig)
        {
            _config = new List<LineConfig>();
            LineConfig itemConfig = new LineConfig();
            // The single entry keeps whatever LineNumber LineConfig's constructor gives it, and a
            // configuration event must name that number to open the port.
            itemConfig.SerialConfig = comConfig;
            _config.Add(itemConfig);

            _connections = new Dictionary<int, ComPortClient>();

            EventManager.Register(this);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortClientConnectionEvent), this, OnClientConnectionChanged);
            EventManager.Subscribe(Guid.Empty, typeof(ComPortConfigurationChangedEvent), this, OnConfigurationChanged);
        }

        private ComPortClient GetConnection(int lineNumber)
        {
            ComPortClient result = null;
            // TryGetValue leaves result null when the line has no entry.
            _connections.TryGetValue(lineNumber, out result);
            return result;
        }

        internal bool IsConnected(int lineNumber)
        {
            bool connected = false;

            ComPortClient client = GetConnection(lineNumber);

            if (client != null)
            {
                // A line without a client counts as not connected.
                connected = client.IsConnected();
            }

            return connected;
        }

        private void OnClientConnectionChanged(object eventData)
        {
            ComPortClientConnectionEvent connectionEvent = (ComPortClientConnectionEvent)eventData;

            // Connecting is true when a client's port opened in its constructor and false when the
            // client reports a lost link; both cases only log.
            if (connectionEvent.Connecting)
            {
                Logger.AddLog(LogType.Informational, "ComPortManager", "Serial client connected. Port:{0}",
                    connectionEvent.Client.Port != null ? connectionEvent.Client.Port.PortName : "Unknown");
            }
            else
            {
                Logger.AddLog(LogType.Informational, "ComPortManager", "Serial client disconnected. Port:{0}",
                    connectionEvent.Client.Port != null ? connectionEvent.Client.Port.PortName : "Unknown");
            }
        }

        internal void OnConfigurationChanged(object eventData)
        {
            ComPortConfigurationChangedEvent info = eventData as ComPortConfigurationChangedEvent;

            ComPortClient client = GetConnection(info.LineNumber);

            // Only a client whose port is open is disconnected here; once disconnected it cannot
            // reconnect, because Disconnect releases its message queue.
            if (client != null && client.IsConnected())
            {
                client.Disconnect();
            }

            LineConfig config = _config.Find(delegate(LineConfig testConfig)
            {
                return testConfig.LineNumber == info.LineNumber;
            });

            // With no matching line or an empty port name no client is built, and the old one
            // stays in the dictionary.
            if (config != null && !string.IsNullOrEmpty(config.SerialConfig.PortName))
            {
                client = new ComPortClient(config.LineNumber - 1, config.SerialConfig);
                _connections[config.LineNumber] = client;

            }
        }
        public static void Shutdown()
        {
            Logger.AddLog(LogType.Informational, "ComPortManager", "Shutdown started.");
            Current.Stop();
            // Clearing the instance lets a later CreateInstance build a fresh manager with new
            // settings.
            _instance = null;
            Logger.AddLog(LogType.Informational, "ComPortManager", "Shutdown done.");
        }
        private void Stop()
        {
            // Every client is disconnected, including ones whose port never opened; Disconnect
            // closes the port only if it is open and stops the writer thread either way.
            foreach (ComPortClient client in _connections.Values)
            {
                client.Disconnect();
            }

            _connections.Clear();

            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);
        }
    }
}
