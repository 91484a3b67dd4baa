namespace LorneZo.DynamicData
{
    /// <summary>
    /// A ComPort Client Connection Event.
    /// </summary>
    public class ComPortClientConnectionEvent
    {

        /// <summary>
        /// Gets the client.
        /// </summary>
        public ComPortClient Client
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref = "ComPortClientConnectionEvent" /> is connecting.
        /// </summary>
        /// <value><c>true</c> if connecting; otherwise, <c>false</c>.</value>
        public bool Connecting
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="connecting">if set to <c>true</c> [connecting].</param>
        public ComPortClientConnectionEvent(ComPortClient client, bool connecting)
        {
            // Raised when a ComPort client connects (connecting true) or disconnects (false).
            Client = client;
            Connecting = connecting;
        }
    }

    /// <summary>
    /// A ComPort Configuration Change Event.
    /// </summary>
    public class ComPortConfigurationChangedEvent
    {
        /// <summary>
        /// Gets the line number.
        /// </summary>
        public int LineNumber
        {
            get;
            private set;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lineNumber"></param>
        public ComPortConfigurationChangedEvent(int lineNumber)
        {
            // Identifies which line's ComPort settings changed, so listeners can reconfigure only
            // that line.
            LineNumber = lineNumber;
        }
    }
}
