/*
 * Holds the state of one blocking request. SendMessageAndGetResponse sets SentMessage and Waiting,
 * and the reader thread stores ResponseData when a message with SentMessage.ResponseCommandId
 * arrives. The requester then replaces the whole object after success or timeout, which resets all
 * three fields.
 */
namespace Brarimex.Communications
{
    internal class MessageResponse
    {
        // ************************* Private Data Members ************************ //

        private bool m_waiting;
        private Message m_sentMessage;
        private byte[] m_responseData;

        // ************************* Public Properties ************************ //

        public bool Waiting
        {
            get { return m_waiting; }
            set { m_waiting = value; }
        }

        public Message SentMessage
        {
            get { return m_sentMessage; }
            set { m_sentMessage = value; }
        }

        public byte[] ResponseData
        {
            get { return m_responseData; }
            set { m_responseData = value; }
        }

        // ************************** Public Methods ************************** //

        public MessageResponse()
        {
            m_waiting = false;
            m_sentMessage = null;
            m_responseData = null;
        }
    }
}
