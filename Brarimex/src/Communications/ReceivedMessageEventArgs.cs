using System;

namespace Brarimex.Communications
{
    /// <summary>
    /// Event arguments for a received message.
    /// </summary>
    public class ReceivedMessageEventArgs : EventArgs
    {
        // ********************* Public Properties ********************* //

        /// <summary>
        /// The client that received the message.
        /// </summary>
        public ISocketClient Client;

        /// <summary>
        /// The command ID of the message that was received.
        /// </summary>
        public uint CommandID;

        /// <summary>
        /// The data of the message that was received.
        /// </summary>
        public byte[] Data;
    }
}
