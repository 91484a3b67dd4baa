/*
 * Defines the framing shared by BrarimexSocketClient and Message: an 11-byte header, an optional
 * body written by an IBinaryReadWrite, and a 1-byte footer. Each type writes its fields in a fixed
 * order, and Read must mirror Write byte for byte so the two stay in step. The XML forms carry
 * only some of the binary fields and are separate from the socket path. AcknowledgeMsg and
 * KeepAliveMsg are the two bodies the client produces itself, identified by BrarimexSocketRequests
 * values.
 */
using System;
using Brarimex.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;

namespace Brarimex.Communications
{
    public class BrarimexSocketMessages
    {
        public const byte STX = 0x02;            ///< Start of text.
        public const byte ETX = 0x03;            ///< End of text.

        /// <summary>
        /// AcknowledgeMsg takes the value 1 and KeepAliveMsg takes 2, while FirstRequest and
        /// LastRequest alias them to bound the range. The client answers every other ID with an
        /// acknowledgement and does not pass KeepAliveMsg on to listeners.
        /// </summary>
        public enum BrarimexSocketRequests
        {
            FirstRequest = 1,
            AcknowledgeMsg = FirstRequest,
            KeepAliveMsg,
            LastRequest = KeepAliveMsg,
        };

        public class Header : IBinaryReadWrite, IXmlSerializable
        {
            public byte stx;
            /// <summary>
            /// Message sets this to the whole frame size minus 5, which counts everything after stx
            /// and this field. The reader subtracts 6 to get its data size. A 16-byte
            /// AcknowledgeMsg frame gives 11 here, so the reader expects 5 bytes after the header.
            /// </summary>
            public UInt32 numBytesToFollow;
            public byte checksum;
            /// <summary>
            /// Lies at byte offset 6 (1 + 4 + 1), where BrarimexSocketClient.Send overwrites the
            /// built buffer with its sequence number.
            /// </summary>
            public byte receiveSequenceNum;
            public UInt32 messageID;

            /// <summary>
            /// Must equal the widths Write emits, 1 + 4 + 1 + 1 + 4 = 11. The reader uses it to
            /// tell when a header is complete and where the body starts.
            /// </summary>
            public static int Size
            {
                get { return 11; }
            }

            public void Read(BrarimexBinaryReader reader)
            {
                stx = reader.ReadByte();
                numBytesToFollow = reader.ReadUInt32();
                checksum = reader.ReadByte();
                receiveSequenceNum = reader.ReadByte();
                messageID = reader.ReadUInt32();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(stx);
                writer.Write(numBytesToFollow);
                writer.Write(checksum);
                writer.Write(receiveSequenceNum);
                writer.Write(messageID);
            }

            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// The stx byte has no XML element, so it keeps its current value, and the elements
            /// must appear in exactly this order.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                reader.ReadStartElement("Header");
                numBytesToFollow = UInt32.Parse(reader.ReadElementString("NumBytesToFollow"));

                checksum = byte.Parse(reader.ReadElementString("CheckSum"));
                receiveSequenceNum = byte.Parse(reader.ReadElementString("ReceiveSeqNum"));
                messageID = UInt32.Parse(reader.ReadElementString("MessageID"));

                reader.ReadEndElement();
            }

            public void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("Header");

                writer.WriteElementString("NumBytesToFollow", numBytesToFollow.ToString());
                writer.WriteElementString("CheckSum", checksum.ToString());
                writer.WriteElementString("ReceiveSeqNum", receiveSequenceNum.ToString());
                writer.WriteElementString("MessageID", messageID.ToString());

                writer.WriteEndElement();
            }
        };

        /// <summary>
        /// A single ETX byte closes each frame. Its XML methods are empty, so etx is not carried in
        /// XML form.
        /// </summary>
        public class Footer : IBinaryReadWrite, IXmlSerializable
        {
            public byte etx;

            public static int Size
            {
                get { return 1; }
            }

            public void Read(BrarimexBinaryReader reader)
            {
                etx = reader.ReadByte();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(etx);
            }

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
            }

            public void WriteXml(XmlWriter writer)
            {
            }
        };

        /// <summary>
        /// This is the body of the reply sent for every received message that is not itself an
        /// acknowledgement. CommandID holds the ID being acknowledged and is written as a 4-byte
        /// value.
        /// </summary>
        public class AcknowledgeMsg : IBinaryReadWrite, IXmlSerializable
        {
            #region Private Data Members

            private UInt32 m_commandID;

            #endregion

            #region Public Properties

            public UInt32 CommandID
            {
                get { return m_commandID; }
                set { m_commandID = value; }
            }

            #endregion

            #region IBinaryReadWrite Members

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(m_commandID);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                m_commandID = reader.ReadUInt32();
            }

            #endregion

            #region IXmlSerializable Members

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                reader.ReadStartElement("AcknowledgeMsg");

                m_commandID = UInt32.Parse(reader.ReadElementString("CommandID"));

                reader.ReadEndElement();
            }

            public void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("AcknowledgeMsg");

                writer.WriteElementString("CommandID", m_commandID.ToString());

                writer.WriteEndElement();
            }

            #endregion
        };

        /// <summary>
        /// Has no binary body, so its frame is just the 11-byte header plus the footer, 12 bytes.
        /// The writer thread queues one whenever its 5-second wait ends with nothing to send while
        /// connected.
        /// </summary>
        public class KeepAliveMsg : IBinaryReadWrite, IXmlSerializable
        {
            #region IBinaryReadWrite Members

            public void Write(BrarimexBinaryWriter writer)
            {
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }

            #endregion

            #region IXmlSerializable Members

            public XmlSchema GetSchema()
            {
                return null;
            }

            public void ReadXml(XmlReader reader)
            {
                reader.ReadElementString("KeepAliveMsg");
            }

            public void WriteXml(XmlWriter writer)
            {
                // Writes an empty element named KeepAliveMsg, which ReadXml then consumes.
                writer.WriteElementString("KeepAliveMsg", null);
            }

            #endregion
        }
    }
}
