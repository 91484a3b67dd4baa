using System;
using System.Net;
using System.IO;
using System.Text;

namespace Brarimex.IO
{
	/// <summary>
	/// This is class reads various data types from a 
	/// steam.
	/// </summary>
	public class BrarimexBinaryReader
	{
        #region Variables
        private Stream m_stream;
        private BinaryReader m_reader;
        private bool m_enableNetworkToHost;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Applies to Int32 and unsigned integer reads only. Strings, booleans, and raw bytes are
        /// never byte-swapped.
        /// </summary>
        public bool EnableNetworkToHost
        {
            get { return m_enableNetworkToHost; }
            set { m_enableNetworkToHost = value; }
        }
        public long BytesRemaining
        {
            get 
            {
                // Requires a seekable stream, because Length and Position throw on streams that
                // cannot seek.
                return m_reader.BaseStream.Length - m_reader.BaseStream.Position;
            }
        }
        #endregion Properties

        #region Constructor
        /// <summary>
        /// hostToNetwork sets EnableNetworkToHost. Both sides must use the same setting, or every
        /// integer will arrive byte-reversed.
        /// </summary>
        public BrarimexBinaryReader(Stream stream, bool hostToNetwork)
        {
            m_stream = stream;
            m_reader = new BinaryReader(stream);
            m_enableNetworkToHost = hostToNetwork;
        }
        #endregion Constructor

        public byte ReadByte()
        {
            return m_reader.ReadByte();
        }

        public void Close()
        {
            m_reader.Close();
        }


        /// <summary>
        /// Any nonzero byte counts as true.
        /// </summary>
        public bool ReadBoolean()
        {
            // must read one byte in case a client on
            // a differnet platform has a different
            // size boolean.  (We only send one byte
            // on the write).
            if (m_reader.ReadByte() == 0)
                return false;
            return true;
        }

        public int ReadInt32()
        {
            int value = m_reader.ReadInt32();
            if (m_enableNetworkToHost)
                value = IPAddress.NetworkToHostOrder(value);
            return value;
        }

        /// <summary>
        /// Reads an unsigned 32-bit integer.  
        /// If EnableNetworkToHost == true, then
        /// will convert from network to host byte
        /// order.
        /// </summary>
        public uint ReadUInt32()
        {
            uint value = m_reader.ReadUInt32();
            if (m_enableNetworkToHost)
                value = (uint)IPAddress.NetworkToHostOrder((int)value);
            return value;
        }
        public ulong ReadUInt64()
        {
            ulong value = m_reader.ReadUInt64();
            if (m_enableNetworkToHost)
                value = (ulong)IPAddress.NetworkToHostOrder((long)value);
            return value;
        }
        public UInt16 ReadUInt16()
        {
            ushort value = m_reader.ReadUInt16();
            if (m_enableNetworkToHost)
                value = (UInt16)IPAddress.NetworkToHostOrder((Int16)value);
            return value;
        }
        /// <summary>
        /// Exactly byteCount bytes are always consumed from the stream. When nullTerminated is set,
        /// everything from the first '\0' onward is dropped. For example, "ab\0cd" becomes "ab".
        /// </summary>
        public string ReadAscii(int byteCount, bool nullTerminated)
        {
            byte[] buffer = m_reader.ReadBytes(byteCount);
            string s = Encoding.ASCII.GetString(buffer, 0, byteCount);
            if (nullTerminated)
            {
                string[] splits = s.Split(new char[]{'\0'});
                if (splits.Length > 0)
                    s = splits[0];
            }
            return s;
        }
        public byte[] ReadBytes()
        {
            // See Write(byte[] value) for comments..
            int length = m_reader.ReadInt32();
            return m_reader.ReadBytes(length);
        }
        public byte[] ReadBytes(int length)
        {
            return m_reader.ReadBytes(length);
        }
        /// <summary>
        /// Uses BinaryReader's 7-bit encoded length prefix and UTF-8 encoding. That prefix is never
        /// byte-swapped, so strings are not affected by EnableNetworkToHost.
        /// </summary>
        public string ReadString()
        {
            return m_reader.ReadString();
        }
        public Guid ReadGuid()
        {
            // see Write(Guid value) for comments.
            // no "char" array marshalling.
            byte[] buffer = ReadBytes();
            // The Guid constructor requires exactly 16 bytes, which is what Write(Guid) prefixes
            // and sends.
            return new Guid(buffer);
        }
        public IPAddress ReadIPAddress()
        {
            // Don't call m_reader.ReadUInt32() because the
            // byte order to IP address might be difference that the
            // byte order here.  It would get reversed again!  Instead
            // read as byte[] and call IPAddress constructor.
            byte[] ipBytes = this.ReadBytes();
            return new IPAddress(ipBytes);
        }
    }

    public class BrarimexBinaryWriter
    {
        #region Variables
        private Stream m_stream;
        private BinaryWriter m_writer;
        private bool m_enableHostToNetwork;
        #endregion Variables

        #region Properties
        public bool EnableHostToNetwork
        {
            get { return m_enableHostToNetwork; }
            set { m_enableHostToNetwork = value; }
        }

        #endregion Properties

        #region Constructor
        /// <summary>
        /// hostToNetwork sets EnableHostToNetwork. It must match the reader's setting on the other
        /// side.
        /// </summary>
        public BrarimexBinaryWriter(Stream stream, bool hostToNetwork)
        {
            m_stream = stream;
            m_writer = new BinaryWriter(stream);
            m_enableHostToNetwork = hostToNetwork;
        }
        #endregion Constructor

        public void Close()
        {
            m_writer.Close();
            // Set to null after closing, so any later write fails instead of reaching a closed
            // stream.
            m_writer = null;
        }

        public void Write(bool value)
        {
            // must write one bytes in case a client on
            // a differnet platform has a different
            // size boolean.
            if (value)
                m_writer.Write((byte)1);
            else
                m_writer.Write((byte)0);
        }
        public void Write(byte value)
        {
            m_writer.Write(value);
        }
        public void Write(int value)
        {
            if (m_enableHostToNetwork)
                value = IPAddress.HostToNetworkOrder(value);
            m_writer.Write(value);
        }

        public void Write(uint value)
        {
            if (m_enableHostToNetwork)
                value = (uint)IPAddress.HostToNetworkOrder((int)value);
            m_writer.Write(value);
        }
        public void Write(ulong value)
        {
            if (m_enableHostToNetwork)
                value = (ulong)IPAddress.HostToNetworkOrder((long)value);
            m_writer.Write(value);
        }
        public void Write(ushort value)
        {
            if (m_enableHostToNetwork)
                value = (ushort)IPAddress.HostToNetworkOrder((short)value);
            m_writer.Write(value);
        }
        public void WriteAscii(string value)
        {
            if (value != null)
            {
                for (int i = 0; i < value.Length; i++)
                    m_writer.Write((byte)value[i]);
            }
        }
        public void WriteAsciiFixedLength(string value, int fixedLen, char paddingChar, bool nullTerminate)
        {
            // Reserves one byte for the terminator. With fixedLen 8 and nullTerminate set, at most
            // 7 characters are written, then padding, then a 0, for 8 bytes in total.
            int availLen = nullTerminate ? fixedLen - 1 : fixedLen;
            int i = 0;
            if (value != null)
            {
                for (; i < value.Length && i < availLen; i++)
                    m_writer.Write((byte)value[i]);
            }
            // Pads even when value is null, so the output is always exactly fixedLen bytes as long
            // as fixedLen is at least 1.
            for (; i < availLen; i++)
                m_writer.Write((byte)paddingChar);

            if (nullTerminate)
                m_writer.Write((byte)0);
        }
        public void WriteAsciiFixedLength(string[] values, int fixedLen, char paddingChar, bool nullTerminate)
        {
            for (int i = 0; i < values.Length; i++)
                WriteAsciiFixedLength(values[i], fixedLen, paddingChar, nullTerminate);
        }
        public void WriteUnicode(string value)
        {
            if (value != null)
            {
                m_writer.Write(Encoding.UTF8.GetBytes(value));
            }
        }
        public void Write(byte[] value, bool prefixLength)
        {
            // Write all the bytes manually, with the length
            // prefix only when requested.
            if (prefixLength)
                m_writer.Write(value.Length);
            m_writer.Write(value);
        }
        public void Write(uint length, ushort[] value)
        {
            // The count goes through Write(uint) and may be swapped, but the elements below are
            // written raw and never swapped.
            Write(length);
            for (int i = 0; i < length; i++)
                m_writer.Write(value[i]);
        }
        public void Write(string value)
        {
            // Writes a 7-bit encoded length followed by UTF-8 bytes. ReadString is its only
            // matching reader.
            m_writer.Write(value);
        }
        public void Write(Guid value)
        {
            // Built-in serialization includes lots of padding
            // so a simple array of bytes is created.
            // Note that there is no "char" marshalling for byte 
            // order translation.
            byte[] bytes = value.ToByteArray();
            // Always 16 bytes with a length prefix. ReadGuid relies on that prefix.
            Write(bytes, true);
        }
        public void Write(IPAddress ipAddress)
        {
            // Serialize byte array instead of just
            // a uint in case IP address pointer structure
            // is not in network byte order to begin with.
            Write(ipAddress.GetAddressBytes(), true);

        }
    }
}
