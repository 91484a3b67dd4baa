/*
 * Sends and receives discovery messages over UDP between a director and a producer; each side
 * listens on one fixed port and sends to the other's. Every datagram starts with a fixed header
 * value and a message ID, followed by the message body. BuildMessage produces that framing, and
 * OnUdpPortReceivedData parses it. Received messages with one of the three handled IDs are read
 * into message objects and re-published through EventManager together with the sender's endpoint.
 * Startup must run before SendMessage, because the UDP port is only created there.
 */
using System;
using System.IO;
using System.Net;
using LorneZo.Utilities;
using Brarimex.Discovery;
using Brarimex.IO;
using Brarimex.Messaging;
using Brarimex.Ports;
using DiscoveryMessages = Brarimex.Discovery.DiscoveryMessages;

namespace LorneZo.Utilities
{
    public class TipsDiscoveryHandlerBasic : IDiscoveryHandler
    {
        internal const uint TIPS_MESSAGE_HEADER = 0xABCDDCBA;

        public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;

        public enum BelongTo
        {
            Director,
            Producer
        }

        private const int PRODUCER_PORT = 4624;
        private const int DIRECTOR_PORT = 4625;

        private BelongTo m_belongTo;
        private int m_localPort;
        private int m_remotePort;
        /// <summary>
        /// Null until Startup, which also hooks ReceivedData so that incoming datagrams reach
        /// OnUdpPortReceivedData.
        /// </summary>
        private UdpPort m_udpPort;

        public TipsDiscoveryHandlerBasic(BelongTo belongTo)
        {
            m_belongTo = belongTo;

            // The ports are mirrored: a director listens on 4625 and sends to 4624, and a producer
            // does the reverse, so each side reaches the other's listener.
            if (m_belongTo == BelongTo.Director)
            {
                m_localPort = DIRECTOR_PORT;
                m_remotePort = PRODUCER_PORT;
            }
            else // m_belongTo == BelongTo.Producer
            {
                m_localPort = PRODUCER_PORT;
                m_remotePort = DIRECTOR_PORT;
            }

            m_udpPort = null;
        }

        private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
        {
            MemoryStream memoryStream = new MemoryStream(data);
            BrarimexBinaryReader brarimexBinaryReader = new BrarimexBinaryReader(memoryStream, false);

            try
            {
                uint header = brarimexBinaryReader.ReadUInt32();
                // A datagram with any other header is dropped silently, as is any ID not handled
                // in the switch below.
                if (header == TIPS_MESSAGE_HEADER)
                {
                    int id = brarimexBinaryReader.ReadInt32();

                    switch (id)
                    {
                        case DiscoveryMessages.FLASH_DEVICE:
                            {
                                DiscoveryMessages.FlashDevice message = new DiscoveryMessages.FlashDevice();
                                message.Read(brarimexBinaryReader);
                                EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(DiscoveryMessages.FLASH_DEVICE, message, remoteEndPoint));
                            }
                            break;
                        case DiscoveryMessages.GET_LOADED_JOBS_LIST:
                            {
                                DiscoveryMessages.GetLoadedJobsList message = new DiscoveryMessages.GetLoadedJobsList();
                                message.Read(brarimexBinaryReader);
                                EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(DiscoveryMessages.GET_LOADED_JOBS_LIST, message, remoteEndPoint));
                            }
                            break;
                        case DiscoveryMessages.GET_LOADED_JOBS_LIST_RESPONSE:
                            {
                                DiscoveryMessages.GetLoadedJobsListResponse message = new DiscoveryMessages.GetLoadedJobsListResponse();
                                message.Read(brarimexBinaryReader);
                                EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(DiscoveryMessages.GET_LOADED_JOBS_LIST_RESPONSE, message, remoteEndPoint));
                            }
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Malformed datagrams are dropped so reception continues.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            finally
            {
                // Both are closed whether parsing succeeded or threw.
                memoryStream.Close();
                brarimexBinaryReader.Close();
            }
        }

        /// <summary>
        /// Builds the message using info given in parameter
        /// </summary>
        /// <param name="messageId">app message id</param>
        /// <param name="data">app message data</param>
        /// <returns>full message to be sent to communication port</returns>
        internal static byte[] BuildMessage(int messageId, object data)
        {
            MemoryStream memoryStream = new MemoryStream();
            BrarimexBinaryWriter brarimexBinaryWriter = new BrarimexBinaryWriter(memoryStream, false);
            
            //  Message Header
            brarimexBinaryWriter.Write(TIPS_MESSAGE_HEADER);

            //  data
            brarimexBinaryWriter.Write(messageId);
            // When data is null or does not implement IBinaryReadWrite, the message holds only the
            // header and the ID.
            if (data != null && (data is IBinaryReadWrite))
            {
                ((IBinaryReadWrite)data).Write(brarimexBinaryWriter);
            }

            // ToArray still returns the written bytes after the stream has been closed.
            memoryStream.Close();
            brarimexBinaryWriter.Close();
            
            return memoryStream.ToArray();
        }
        #region IDiscoveryHandler Members

        public void Startup()
        {
            m_udpPort = new UdpPort(m_localPort);
            m_udpPort.ReceivedData += OnUdpPortReceivedData;
        }

        /// <summary>
        /// Does nothing; this handler sends no discovery request of its own.
        /// </summary>
        public void Discover()
        {
        }

        public void Shutdown()
        {
            // Guards against Shutdown being called before Startup.
            if (m_udpPort != null)
            {
                m_udpPort.Dispose();
            }
        }

        public Type HandlerType
        {
            get { return GetType(); }
        }

        #endregion

        public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
        {
            byte[] buffer = BuildMessage(messageId, message);

            IPEndPoint remoteEndPoint = new IPEndPoint(ipAddress, m_remotePort);
            // Throws if Startup has not yet created the port; the destination is the peer's
            // listening port chosen in the constructor.
            m_udpPort.Send(buffer, remoteEndPoint);
        }
    }
}
