using System;
using System.IO;
using System.Net;
using System.Xml;
using Brarimex.Discovery;
using Brarimex.IO;
using Brarimex.Ports;
using LorneZo.Hardware;
using BelongTo = LorneZo.Utilities.TipsDiscoveryHandlerBasic.BelongTo;

namespace LorneZo.Utilities
{
    /// <summary>
    /// Finds controllers: the Producer (PC) sends FIND_DEVICES, each Director answers
    /// FIND_DEVICES_RESPONSE with its EthernetDevice. Same framing as TipsDiscoveryHandlerBasic, on
    /// its own ports. The Producer sends to the address named by the appSettings key
    /// "TipsDiscoveryAddress" of the program's config file, the broadcast address when unset.
    /// </summary>
    public class TipsDiscoveryHandler : IDiscoveryHandler
    {
        private const int PRODUCER_PORT = 4626;
        private const int DIRECTOR_PORT = 4627;
        public const string DiscoveryAddressSetting = "TipsDiscoveryAddress";

        public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;

        private BelongTo m_belongTo;
        private int m_localPort;
        private int m_remotePort;
        private UdpPort m_udpPort;

        public TipsDiscoveryHandler() : this(BelongTo.Producer)
        {
        }

        public TipsDiscoveryHandler(BelongTo belongTo)
        {
            m_belongTo = belongTo;
            m_localPort = m_belongTo == BelongTo.Director ? DIRECTOR_PORT : PRODUCER_PORT;
            m_remotePort = m_belongTo == BelongTo.Director ? PRODUCER_PORT : DIRECTOR_PORT;
            m_udpPort = null;
        }

        /// <summary>
        /// The address FIND_DEVICES goes to, read from the appSettings of the program's config file.
        /// </summary>
        public static IPAddress DiscoveryAddress
        {
            get
            {
                string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (!string.IsNullOrEmpty(configFile) && File.Exists(configFile))
                {
                    XmlDocument document = new XmlDocument();
                    document.Load(configFile);
                    XmlElement setting = document.SelectSingleNode("/configuration/appSettings/add[@key='" + DiscoveryAddressSetting + "']") as XmlElement;
                    if (setting != null)
                        return IPAddress.Parse(setting.GetAttribute("value"));
                }
                return IPAddress.Broadcast;
            }
        }

        private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
        {
            MemoryStream memoryStream = new MemoryStream(data);
            BrarimexBinaryReader reader = new BrarimexBinaryReader(memoryStream, false);
            try
            {
                if (reader.ReadUInt32() != TipsDiscoveryHandlerBasic.TIPS_MESSAGE_HEADER)
                    return;

                int id = reader.ReadInt32();
                if (id == DiscoveryMessages.FIND_DEVICES && m_belongTo == BelongTo.Director)
                {
                    m_udpPort.Send(TipsDiscoveryHandlerBasic.BuildMessage(DiscoveryMessages.FIND_DEVICES_RESPONSE, GetLocalDevice(remoteEndPoint.Address)), new IPEndPoint(remoteEndPoint.Address, m_remotePort));
                }
                else if (id == DiscoveryMessages.FIND_DEVICES_RESPONSE && m_belongTo == BelongTo.Producer)
                {
                    EthernetDevice device = new EthernetDevice();
                    device.Read(reader);
                    if (DiscoveredNewDevice != null)
                        DiscoveredNewDevice(device);
                }
            }
            catch (Exception ex)
            {
                Brarimex.Utilities.Logger.AddLog(ex, "TipsDiscoveryHandler", "Invalid discovery message", new object[0]);
            }
            finally
            {
                memoryStream.Close();
                reader.Close();
            }
        }

        /// <summary>
        /// This controller as the PC sees it. A request over loopback came from this machine, so the
        /// loopback address it reached is the one to answer with.
        /// </summary>
        private EthernetDevice GetLocalDevice(IPAddress requester)
        {
            EthernetDevice device = new EthernetDevice();
            device.SetLocalDeviceInfo();
            if (IPAddress.IsLoopback(requester) || device.IPAddress.Equals(IPAddress.Any))
                device.IPAddress = requester;
            device.AppPath = TipsController.Current.RootFolder;
            device.DeviceId = TipsController.Current.Configuration.Guid;
            device.Name = TipsController.Current.Configuration.Name;
            device.HandlerType = GetType().ToString();
            device.DeviceStatus = EthernetDevice.Status.Found;
            return device;
        }

        #region IDiscoveryHandler Members

        public void Startup()
        {
            m_udpPort = new UdpPort(m_localPort);
            m_udpPort.ReceivedData += OnUdpPortReceivedData;
        }

        public void Discover()
        {
            if (m_belongTo == BelongTo.Producer)
                m_udpPort.Send(TipsDiscoveryHandlerBasic.BuildMessage(DiscoveryMessages.FIND_DEVICES, null), new IPEndPoint(DiscoveryAddress, m_remotePort));
        }

        /// <summary>
        /// Only FIND_DEVICES travels on this handler's ports; other messages go through
        /// TipsDiscoveryHandlerBasic.
        /// </summary>
        public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
        {
        }

        public void Shutdown()
        {
            if (m_udpPort != null)
                m_udpPort.Dispose();
        }

        public Type HandlerType
        {
            get { return GetType(); }
        }

        #endregion
    }
}
