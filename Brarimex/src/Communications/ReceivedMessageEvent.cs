/*
 * Holds one received message: the client it arrived on, its ID and, optionally, a private copy of
 * its payload.
 */
using System;
using System.Net.Sockets;

namespace Brarimex.Communications
{
    public class ReceivedMessageEvent
    {
        private BrarimexSocketClient m_messageClient;
        private UInt32 m_messageId;
        private byte[] m_messageData;

        public BrarimexSocketClient MessageClient
        {
            get { return m_messageClient; }
        }

        public UInt32 MessageId
        {
            get { return m_messageId; }
        }

        public byte[] MessageData
        {
            get { return m_messageData; }
        }

        public ReceivedMessageEvent(BrarimexSocketClient client, UInt32 messageId)
        {
            m_messageClient = client;
            m_messageId = messageId;
            m_messageData = null;
        }

        public ReceivedMessageEvent(BrarimexSocketClient client, UInt32 messageId, byte[] data)
        {
            m_messageClient = client;
            m_messageId = messageId;
            // Copies the payload so that later changes to the caller's array do not reach this
            // object. A null data throws on its Length, so messages without a payload must use the
            // two-argument constructor.
            m_messageData = new byte[data.Length];
            Array.Copy(data, 0, m_messageData, 0, data.Length);
        }
    }
}
