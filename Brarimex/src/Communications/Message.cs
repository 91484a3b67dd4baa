using System;
using System.IO;
using Brarimex.IO;

namespace Brarimex.Communications
{
    /// <summary>
    /// One outgoing frame, built once at construction: header, optional serialized data, optional
    /// raw buffer, then footer.
    /// </summary>
    internal class Message : IMessage
    {
        // ************************* Private Data Members ************************ //

        private UInt32 m_messageId;
        /// <summary>
        /// Send overwrites byte 6 of this buffer with a sequence number each time it is
        /// transmitted.
        /// </summary>
        private byte[] m_commandBuffer;

        /// <summary>
        /// Zero means no reply is awaited; set through SetResponseInfo.
        /// </summary>
        private UInt32 m_responseCommandId;
        private int m_responseTimeout;

        // ************************* Public Properties ************************* //

        public UInt32 MessageId
        {
            get { return m_messageId; }
        }

        public byte[] CommandBuffer
        {
            get { return m_commandBuffer; }
        }

        public UInt32 ResponseCommandId
        {
            get { return m_responseCommandId; }
        }

        public int ResponseTimeout
        {
            get { return m_responseTimeout; }
        }

        // ************************* Public Methods ************************* //

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandId">Command ID.</param>
        public Message(UInt32 commandId)
        {
            Init();

            m_messageId = commandId;

            m_commandBuffer = BuildMessageBuffer(commandId, null, null);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandId">Command ID.</param>
        /// <param name="data">Data, an object implementating IBinaryReadWrite.</param>
        public Message(UInt32 commandId, IBinaryReadWrite data)
        {
            Init();

            m_messageId = commandId;

            m_commandBuffer = BuildMessageBuffer(commandId, data, null);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandId">Command ID.</param>
        /// <param name="data">Data, an object implementating IBinaryReadWrite.</param>
        /// <param name="dataBuffer">Data buffer.</param>
        public Message(UInt32 commandId, IBinaryReadWrite data, Byte[] dataBuffer)
        {
            Init();

            m_messageId = commandId;

            m_commandBuffer = BuildMessageBuffer(commandId, data, dataBuffer);
        }

        /// <summary>
        /// Initializing method.
        /// </summary>
        private void Init()
        {
            m_messageId = 0;
            m_commandBuffer = null;

            m_responseCommandId = 0;
            m_responseTimeout = 0;
        }

        /// <summary>
        /// Sets the response message ID and timeout.
        /// </summary>
        /// <param name="commandId">Command ID.</param>
        /// <param name="timeout">Timeout in ms.</param>
        public void SetResponseInfo(UInt32 commandId, int timeout)
        {
            m_responseCommandId = commandId;
            m_responseTimeout = timeout;
        }

        // ************************* Private Methods ************************* //

        /// <summary>
        /// Builds the message buffer.
        /// </summary>
        /// <param name="commandId">Command ID.</param>
        /// <param name="data">Data, an object implementating IBinaryReadWrite.</param>
        /// <param name="dataBuffer">Data buffer.</param>
        /// <returns></returns>
        private byte[] BuildMessageBuffer(UInt32 commandId, IBinaryReadWrite data, Byte[] dataBuffer)
        {
            // Example: a 4-byte data section with no raw buffer gives 11 + 4 + 0 + 1 = 16 bytes in
            // total.
            int totalSize;      // Size of the message.
            int dataSize = 0;   // Size of the data region of the message.
            int bufferSize = 0; // Size of the binary buffer in the message.

            byte[] headerBuffer = null; // Used to persist the header.
            byte[] dataSection = null;  // Used to persist the data region.
            byte[] footerBuffer = null;   // Used to persist the footer.

            // Determine the data section.
            if (data != null)
            {
                dataSection = this.CreateArray(data);
                dataSize = dataSection.Length;
            }

            // Determine the buffer size.
            if (dataBuffer != null)
                bufferSize = dataBuffer.Length;

            // Calculate the total size of the message.
            totalSize = Brarimex.Communications.BrarimexSocketMessages.Header.Size +
                dataSize + bufferSize + Brarimex.Communications.BrarimexSocketMessages.Footer.Size;

            // Build and persist the header.
            BrarimexSocketMessages.Header header = new BrarimexSocketMessages.Header();
            header.stx = BrarimexSocketMessages.STX;
            // Counts everything after the stx byte and the 4-byte length field, so 16 total bytes
            // gives 11 to follow.
            header.numBytesToFollow = (uint)(totalSize - 5);

            // Checksum and sequence are left at zero; Send fills the sequence byte at offset 6
            // just before transmission.
            header.checksum = 0;
            header.receiveSequenceNum = 0;
            header.messageID = commandId;

            // The header serializes to exactly Header.Size bytes, which the offsets below depend
            // on.
            headerBuffer = this.CreateArray(header);

            // Build and persist the footer.
            BrarimexSocketMessages.Footer f = new BrarimexSocketMessages.Footer();
            f.etx = BrarimexSocketMessages.ETX;
            footerBuffer = this.CreateArray(f);

            // Assemble the message.
            byte[] msg = new byte[totalSize];
            Array.Copy(headerBuffer, 0, msg, 0, headerBuffer.Length);

            // Add the data section if it exists.
            if (dataSize > 0)
                Array.Copy(dataSection, 0, msg, headerBuffer.Length, dataSize);

            // Add the data buffer if it exists.
            if (bufferSize > 0)
                Array.Copy(dataBuffer, 0, msg, headerBuffer.Length + dataSize, bufferSize);

            // The footer always ends the frame, after any data section and raw buffer.
            Array.Copy(footerBuffer, 0, msg, headerBuffer.Length + dataSize + bufferSize, footerBuffer.Length);

            return msg;
        }

        /// <summary>
        /// Returns the data of an IBinatyReadWrite as an array of byte's.
        /// </summary>
        /// <param name="msg">Message</param>
        /// <returns>Byte Array</returns>
        private byte[] CreateArray(IBinaryReadWrite msg)
        {
            // The writer is given false for its second argument here and when reading headers;
            // both sides must stay consistent.
            MemoryStream stream = new MemoryStream();
            BrarimexBinaryWriter writer = new BrarimexBinaryWriter(stream, false);
            msg.Write(writer);
            stream.Close();
            writer.Close();
            // ToArray still returns the contents after the stream is closed.
            return stream.ToArray();
        }
    }
}
