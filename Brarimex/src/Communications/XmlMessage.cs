/*
 * Wraps a numeric command id and an optional XML-serializable payload as an outgoing message. The
 * payload is written as XML without a declaration and turned into ASCII bytes once, at
 * construction. SerializeToArray copies those bytes into CommandBuffer and returns them.
 * SetResponseInfo records which reply id and timeout a sender should wait for.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

using Brarimex.IO;

namespace Brarimex.Communications
{
    /// <summary>
    /// Summary description for XmlMessage.
    /// </summary>
    public class XmlMessage : IMessage
    {
        private uint _messageId;
        public uint MessageId { get { return _messageId; } }

        private byte[] _commandBuffer;
        public byte[] CommandBuffer { get { return _commandBuffer; } }

        private uint _responseCommandId;
        public uint ResponseCommandId { get { return _responseCommandId; } }

        private int _responseTimeout;
        public int ResponseTimeout { get { return _responseTimeout; } }

        /// <summary>
        /// Holds the payload bytes; it stays empty with the id-only constructor, so
        /// SerializeToArray then returns an empty array.
        /// </summary>
        List<byte> _embeddedMsg = new List<byte>();
        List<byte> _embeddedData = new List<byte>();

        public XmlMessage(uint commandId)
        {
            Init();
            _messageId = commandId;
        }

        public XmlMessage(uint commandId, System.Xml.Serialization.IXmlSerializable data)
        {
            Init();
            _messageId = commandId;
            // Serialized at once, so changes made to data after construction do not reach the
            // message.
            _embeddedMsg = new List<byte>(SerializeToString(data));
        }

        void Init()
        {
            _messageId = 0;
            _commandBuffer = null;
            _responseCommandId = 0;
            _responseTimeout = 0;
        }

        public void SetResponseInfo(uint commandId, int timeout)
        {
            _responseCommandId = commandId;
            _responseTimeout = timeout;
        }

        public byte[] SerializeToArray(byte receiveSequenceNumber)
        {
            BrarimexSocketMessages.Header header = new BrarimexSocketMessages.Header();

            header.stx = 2; // STX
            header.numBytesToFollow = (uint)(_embeddedMsg.Count + _embeddedData.Count);
            header.checksum = 0; // Checksum is invalid for PC.
            header.receiveSequenceNum = receiveSequenceNumber;
            header.messageID = _messageId;

            // The header is serialized through the same XML path as the payload.
            byte[] headerBuffer = SerializeToString(header);

            BrarimexSocketMessages.Footer footer = new BrarimexSocketMessages.Footer();

            footer.etx = 3; // ETX

            byte[] footerDataBuffer = SerializeToString(footer);

            // Copy the embedded message into the buffer...
            List<byte> cmdBuff = new List<byte>(128);
            cmdBuff.AddRange(_embeddedMsg);

            // Stored as well as returned, so CommandBuffer stays null until this method is first
            // called and afterwards holds the latest result.
            _commandBuffer = cmdBuff.ToArray();
            return _commandBuffer;
        }

        /// <summary>
        /// Pack object into string
        /// </summary>		
        /// <returns></returns>
        public static byte[] SerializeToString(System.Xml.Serialization.IXmlSerializable data)
        {
            StringBuilder sb = new StringBuilder();

            XmlWriterSettings settings = new XmlWriterSettings();
            // Without the declaration, the bytes start directly with the payload element.
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                data.WriteXml(writer);
            }

            // ASCII encoding replaces any non-ASCII character in the XML with '?'.
            return Encoding.ASCII.GetBytes(sb.ToString());
        }
    }
}
