/*
 * Carries the socket client a connection notice refers to. Unlike the disconnect notice, its
 * Client can be replaced afterwards.
 */
using System.Net.Sockets;

namespace Brarimex.Communications
{
    public class ClientConnectedEvent
    {
        private ISocketClient m_client;

        public ISocketClient Client
        {
            get { return m_client; }
            set { m_client = value; }
        }

        public ClientConnectedEvent(ISocketClient client)
        {
            m_client = client;
        }
    }
}
