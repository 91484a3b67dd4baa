using System.Linq;
using System.Net.NetworkInformation;


namespace V4Communications
{
    /// <summary>
    /// This interface is implemented on classes that can generate data for messages
    /// sent from the VPrinter
    /// </summary>
    interface ILongMessageBuilder
    {
        /// <summary>
        /// This routine retrieves the length of the data.
        /// </summary>
        /// <returns>the length of the data</returns>
        int GetDataLength();

        /// <summary>
        /// This routine gets the data for a message.
        /// </summary>
        /// <param name="buffer">The buffer to use for storing the message data</param>
        /// <param name="startPosition">The starting position within the buffer to begin placing the data bytes</param>
        /// <returns>The next starting postion within the buffer.</returns>
        int FillBuffer(byte[] buffer, int startPosition);
    }
}
