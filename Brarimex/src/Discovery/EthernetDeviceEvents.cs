using System.Net;
using Brarimex.IO;
using Brarimex.Communications;

namespace Brarimex.Discovery
{
    /// <summary>
    /// Event used by discoverable devices
    /// </summary>
    public class DiscoveredNewDeviceEvent
    {
        EthernetDevice m_device;
        public EthernetDevice Device { get { return m_device; } }

        /// <summary>
        /// Holds the device reference as given, so later changes to that device show through the
        /// event.
        /// </summary>
        public DiscoveredNewDeviceEvent(EthernetDevice device)
        {
            m_device = device;
        }
    }


    /// <summary>
    /// Event used to signal when a Datagram response is sent or received
    /// </summary>
    public class DiscoveryMessageEvent
    {
        /// <summary>
        /// DiscoveryManager matches this id and Sender's address to find the response it is waiting
        /// for.
        /// </summary>
        int m_messageId;
        public int MessageId { get { return m_messageId; } }

        IBinaryReadWrite m_message;
        public IBinaryReadWrite Message { get { return m_message; } }

        IPEndPoint m_sender;
        public IPEndPoint Sender { get { return m_sender; } }
        
        public DiscoveryMessageEvent(int messageId, IBinaryReadWrite message, IPEndPoint sender)
        {
            m_messageId = messageId;
            m_message = message;
            m_sender = sender;
        }
    }
}
