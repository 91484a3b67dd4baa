/*
 * Finds imagers on the local network by UDP broadcast on port 4352. Startup opens the port and
 * hooks the receive handler, and Discover broadcasts a short request. Each reply that carries the
 * expected key and action is parsed into an ImagerRecord and raised as an EthernetDevice through
 * DiscoveredNewDevice. AssignIPAddress broadcasts a MAC address together with new network
 * settings. Startup must run before Discover or AssignIPAddress, because both send through the
 * port it creates.
 */
using System;
using System.Linq;
using Brarimex.Ports;
using System.Net;
using Brarimex.IO;
using Brarimex.Discovery;
using Brarimex.Utilities;
using System.Runtime.InteropServices;
using System.IO;

namespace V4Communications
{
    public class V4DiscoveryHandler : IDiscoveryHandler
    {
        const int V4_BROADCAST_PORT = 0x1100;   // 4352

        UdpPort m_udpPort;
        IPEndPoint m_endPoint;

        public V4DiscoveryHandler()
        {
            m_udpPort = null;
            m_endPoint = null;
        }

        /// <summary>
        /// Drops anything under five bytes, because the key fills bytes 0 to 3 and the action byte
        /// sits at offset 4.
        /// </summary>
        void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
        {
            if (data == null || data.Length < 5)
                return;

            // BitConverter reads the key in the machine's byte order, and NetworkToHostOrder then
            // treats the packet bytes as big-endian, so the key can be compared with the constant
            // in host form.
            int verify = IPAddress.NetworkToHostOrder((int)BitConverter.ToUInt32(data, 0));
            byte action = data[0x04];
            if (verify == (int)ImagerRecord.VERIFY_FROM_NDK_TO_PC 
                && action == ImagerRecord.NBAUTO_READ)
            {
                // this is the broadcast from the V4 decode the record and create the device
                ProcessImagerRecord(data);
            }
        }

        /// <summary>
        /// Parses a reply and announces it as a device named by its MAC address text. Any exception
        /// while parsing, such as a packet too short for the record layout, is logged and the
        /// packet is dropped without raising the event.
        /// </summary>
        private void ProcessImagerRecord(byte[] data)
        {
            MemoryStream ms = new MemoryStream(data);
            BrarimexBinaryReader reader = new BrarimexBinaryReader(ms, true);

            try
            {
                ImagerRecord record = new ImagerRecord();
                record.Read(reader);

                // create ethernet device
                EthernetDevice device = new EthernetDevice(record.MACAddress.ToString(), record.IPAddress, HandlerType.ToString());
                device.MACAddress = record.MACAddress;
                device.IPMask = record.IPMask;
                device.IPGateway = record.IPGateway;

                // Subscribers are optional; with none attached, the device is simply discarded.
                if(DiscoveredNewDevice != null)
                    DiscoveredNewDevice(device);
            }
            catch (Exception ex)
            {
                Brarimex.Utilities.Logger.AddLog(ex, "V4DiscoveryHandler", "ProcessImagerRecord Caught exception");
            }
            finally
            {
                // Closes both the stream and the reader whether or not parsing succeeded.
                ms.Close();
                reader.Close();
            }
        }

        #region IDiscoveryHandler - Startup and shutdown of discovery

        /// <summary>
        /// Creates the listening port and the broadcast endpoint that Discover and AssignIPAddress
        /// send to.
        /// </summary>
        public void Startup()
        {
            m_udpPort = new UdpPort(V4_BROADCAST_PORT);
            m_udpPort.ReceivedData += new UdpPort.ReceivedDataHandler(OnUdpPortReceivedData);
            m_endPoint = new IPEndPoint(IPAddress.Broadcast, V4_BROADCAST_PORT);
        }

        /// <summary>
        /// Each call sends a fresh request. Replies are not returned here; they arrive later
        /// through the ReceivedData event.
        /// </summary>
        public void Discover()
        {
            ImagerRecord record = new ImagerRecord();

            byte[] buffer = record.GetBroadcastData();
            m_udpPort.Send(buffer, m_endPoint);	
        }

        /// <summary>
        /// Does nothing if Startup never ran.
        /// </summary>
        public void Shutdown()
        {
            if(m_udpPort != null)
                m_udpPort.Close();
        }

        #endregion

        #region IDiscoveryHandler - Information and Events

        /// <summary>
        /// The runtime type; its text also becomes the handler name of each EthernetDevice created.
        /// </summary>
        public Type HandlerType { get { return this.GetType(); } }

        public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;

        #endregion


        #region IDiscoveryHandler - Handle device specific communications

        public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
        {
        }

        /// <summary>
        /// Mirrors the imager's configuration reply: a key, an action byte and a ConfigRecord, read
        /// field by field in declaration order.
        /// </summary>
        private class ImagerRecord : IBinaryReadWrite
        {
            public const uint VERIFY_FROM_PC_TO_NDK = 0x4255524E;
            public const uint VERIFY_FROM_NDK_TO_PC = 0x4E455442;
            public const byte NBAUTO_READ = 0x52;

            public ToFromPcStruct tfpc;

            public Brarimex.Utilities.MACAddress MACAddress
            {
                get
                {
                    // Built from the six mac_address bytes that Read fills.
                    return new MACAddress(tfpc.m_cf.mac_address);
                }
            }

            public IPAddress IPAddress
            {
                get
                {
                    // Formats the four stored bytes in order as dotted-decimal text and parses
                    // that back into an IPv4 address. The mask and gateway properties below use
                    // the same pattern.
                    return IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}",
                        tfpc.m_cf.ip_Addr[0], tfpc.m_cf.ip_Addr[1], tfpc.m_cf.ip_Addr[2], tfpc.m_cf.ip_Addr[3]));
                }
            }

            public IPAddress IPMask
            {
                get
                {
                    return IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}",
                        tfpc.m_cf.ip_Mask[0], tfpc.m_cf.ip_Mask[1], tfpc.m_cf.ip_Mask[2], tfpc.m_cf.ip_Mask[3]));
                }
            }

            public IPAddress IPGateway
            {
                get
                {
                    return IPAddress.Parse(string.Format("{0}.{1}.{2}.{3}",
                        tfpc.m_cf.ip_GateWay[0], tfpc.m_cf.ip_GateWay[1], tfpc.m_cf.ip_GateWay[2], tfpc.m_cf.ip_GateWay[3]));
                }
            }

            public ImagerRecord()
            {
                tfpc = new ToFromPcStruct();
            }

            /// <summary>
            /// Builds the request: the PC-to-imager key converted to network byte order, followed
            /// by the NBAUTO_READ action byte. MemoryStream.ToArray still returns the contents
            /// after the stream is closed.
            /// </summary>
            public byte[] GetBroadcastData()
            {
                tfpc.m_dwKeyValue = (uint)IPAddress.HostToNetworkOrder((int)VERIFY_FROM_PC_TO_NDK) ;
                tfpc.m_bAction = NBAUTO_READ;
                MemoryStream ms = new MemoryStream();
                BrarimexBinaryWriter writer = new BrarimexBinaryWriter(ms, false);
                writer.Write(tfpc.m_dwKeyValue);
                writer.Write(tfpc.m_bAction);
                ms.Close();
                writer.Close();

                return ms.ToArray();
            }

            #region IBinaryReadWrite Members

            public void Write(BrarimexBinaryWriter writer)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Reads the reply in the order the ConfigRecord fields are declared, filling each
            /// array to its declared size and the seven unused words into a new array, with the
            /// 16-bit checksum last.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                this.tfpc.m_dwKeyValue = reader.ReadUInt32();
                this.tfpc.m_bAction = reader.ReadByte();
                this.tfpc.m_cf.m_Len = reader.ReadUInt32();
                this.tfpc.m_cf.ip_Addr = reader.ReadBytes(4);
                this.tfpc.m_cf.ip_Mask = reader.ReadBytes(4);
                this.tfpc.m_cf.ip_GateWay = reader.ReadBytes(4);
                this.tfpc.m_cf.ip_TftpServer = reader.ReadBytes(4);
                this.tfpc.m_cf.baud_rate = reader.ReadUInt32();
                this.tfpc.m_cf.wait_seconds = reader.ReadByte();
                this.tfpc.m_cf.bBoot_To_Application = reader.ReadByte();
                this.tfpc.m_cf.bException_Action = reader.ReadByte();
                this.tfpc.m_cf.m_FileName = reader.ReadBytes(80);
                this.tfpc.m_cf.mac_address = reader.ReadBytes(6);
                this.tfpc.m_cf.fill = reader.ReadByte();
                this.tfpc.m_cf.ip_DNS = reader.ReadBytes(4);
                this.tfpc.m_cf.m_Unused = new uint[7];
                for (int i = 0; i < 7; i++)
                    this.tfpc.m_cf.m_Unused[i] = reader.ReadUInt32();
                this.tfpc.m_cf.checksum = reader.ReadUInt16();
            }

            /// <summary>
            /// The MarshalAs sizes describe fixed inline arrays for interop. Read does not rely on
            /// them and sets each array's length itself.
            /// </summary>
            public struct ConfigRecord
            {
                public uint m_Len;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public byte[] ip_Addr;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public byte[] ip_Mask;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public byte[] ip_GateWay;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public byte[] ip_TftpServer;
                public uint baud_rate;
                public byte wait_seconds;
                public byte bBoot_To_Application;
                public byte bException_Action;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
                public byte[] m_FileName;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
                public byte[] mac_address;
                public byte fill;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
                public byte[] ip_DNS;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
                public uint[] m_Unused;
                public ushort checksum;
            };

            public struct ToFromPcStruct
            {
                public uint m_dwKeyValue;
                public byte m_bAction;
                public ConfigRecord m_cf;
            }

            #endregion
        }

        /// <summary>
        /// For internal use
        /// Test method to change the IP address of the system. This only occurs when the system is not actively
        /// communicating with a system. Once the assignment is send to the imager, the system will reboot.
        /// </summary>
        /// <param name="ipAddress">The new IP Address</param>
        /// <param name="mask">The subnet mask</param>
        /// <param name="gateway">The gateway</param>
        /// <returns>True is successfully sent, false is not.</returns>
        public bool AssignIPAddress(MACAddress macAddress, IPAddress ipAddress, IPAddress mask, IPAddress gateway)
        {
            // The packet is the PC-to-imager key, an action byte of 0x49 and the six MAC bytes,
            // then four bytes each for address, mask and gateway. It is broadcast rather than sent
            // to one device, and true is returned once Send returns, without waiting for any
            // reply.
            MemoryStream ms = new MemoryStream();
            BrarimexBinaryWriter writer = new BrarimexBinaryWriter(ms, true);
            writer.Write(ImagerRecord.VERIFY_FROM_PC_TO_NDK);
            writer.Write((byte)0x49);
            writer.Write(macAddress.AddressBytes, false);
            writer.Write(ipAddress.GetAddressBytes(), false);
            writer.Write(mask.GetAddressBytes(), false);
            writer.Write(gateway.GetAddressBytes(), false);
            ms.Close();
            writer.Close();

            byte[] buffer = ms.ToArray();
            m_udpPort.Send(buffer, m_endPoint);
            return true;
        }

        #endregion
    }
}
