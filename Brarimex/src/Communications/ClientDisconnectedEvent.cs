/*
 * Wraps the client whose connection was lost. OnDisconnected fires it through EventManager with an
 * empty Guid.
 */
namespace Brarimex.Communications
{
    public class ClientDisconnectedEvent
    {
        public ISocketClient Client
        {
            get;
            private set;
        }

        public ClientDisconnectedEvent(ISocketClient client)
        {
            this.Client = client;
        }
    }
}
