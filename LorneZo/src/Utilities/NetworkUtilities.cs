/*
 * Lists the machine's network adapters through the native GetAdaptersInfo call and answers two
 * questions from them: whether any adapter has a current address, and what each adapter's first
 * listed address is. GetMyAdaptersInfo does all the native work. It copies each adapter record and
 * current address into managed lists before freeing the unmanaged buffer, and the public methods
 * only read those lists.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace LorneZo.Utilities
{
    public class NetworkUtilities
    {
        private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128; // arb.
        private const int ERROR_BUFFER_OVERFLOW = 111; // win32
        private const int MAX_ADAPTER_NAME_LENGTH = 256; // arb.
        private const int MAX_ADAPTER_ADDRESS_LENGTH = 8; // arb.

        private const int MIB_IF_TYPE_OTHER = 1;
        private const int MIB_IF_TYPE_ETHERNET = 6;
        private const int MIB_IF_TYPE_TOKENRING = 9;
        private const int MIB_IF_TYPE_FDDI = 15;
        private const int MIB_IF_TYPE_PPP = 23;
        private const int MIB_IF_TYPE_LOOPBACK = 24;
        private const int MIB_IF_TYPE_SLIP = 28;

        /// <summary>
        /// A fixed 16-character ANSI buffer, enough for a dotted IPv4 string and its terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Address;
        }
        /// <summary>
        /// One node of a native linked list; Next points to the following node and is zero at the
        /// end.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IP_ADDR_STRING
        {
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING IpMask;
            public int Context;
        }

        /// <summary>
        /// Field order, sizes and fixed string lengths must match the native adapter record
        /// exactly, because PtrToStructure copies it field by field from the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IP_ADAPTER_INFO
        {
            public IntPtr Next; // Struct tm* node

            public int ComboIndex;

            /// <summary>
            /// The name buffer holds 260 characters and the description buffer 132, each being its
            /// limit plus 4.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
            public string AdapterName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
            public string AdapterDescription;

            public uint AddressLength;

            /// <summary>
            /// Always 8 bytes; AddressLength says how many of them are in use.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
            public byte[] Address;

            public int Index;
            public uint Type;
            public uint DhcpEnabled;

            public IntPtr CurrentIpAddress; // struct tm* node

            public IP_ADDR_STRING IpAddressList;

            public IP_ADDR_STRING GatewayList;

            public IP_ADDR_STRING DhcpServer;

            /// <summary>
            /// By default a bool field is marshaled as a 4-byte Win32 BOOL.
            /// </summary>
            public bool HaveWins;

            public IP_ADDR_STRING PrimaryWinsServer;

            public IP_ADDR_STRING SecondaryWinsServer;

            public int LeaseObtained;
            public int LeaseExpires;
        };

        [DllImport("iphlpapi.dll")]
        private static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref int OutBufferLen);

        /// <summary>
        /// Reads every adapter in the list, and each adapter's current address, before the buffer is freed
        /// </summary>
        /// <param name="adapters">receives the information of each adapter</param>
        /// <param name="currentAddresses">receives the current IP address of each adapter that has one</param>
        /// <returns>True if the adapter information was read; false otherwise</returns>
        private static bool GetMyAdaptersInfo(List<IP_ADAPTER_INFO> adapters, List<string> currentAddresses)
        {
            int OutBufferLen = 0;
            IntPtr pIpAdapterInfo = IntPtr.Zero;

            try
            {
                // The first call passes no buffer, only so that the needed size is written into
                // OutBufferLen; its return value is ignored.
                GetAdaptersInfo(pIpAdapterInfo, ref OutBufferLen);

                pIpAdapterInfo = Marshal.AllocHGlobal(OutBufferLen);
                // A nonzero result means failure.
                if (GetAdaptersInfo(pIpAdapterInfo, ref OutBufferLen) != 0)
                {
                    return false;
                }

                IntPtr pNext = pIpAdapterInfo;
                // Adapter records form a linked list inside the buffer, each Next pointing to the
                // next record and the last one to zero.
                while (pNext != IntPtr.Zero)
                {
                    IP_ADAPTER_INFO adapter = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pNext, typeof(IP_ADAPTER_INFO));
                    adapters.Add(adapter);

                    // CurrentIpAddress points into the same buffer, so it has to be read here,
                    // before the finally block frees that buffer.
                    if (adapter.CurrentIpAddress != IntPtr.Zero)
                    {
                        IP_ADDR_STRING ipAddr = (IP_ADDR_STRING)Marshal.PtrToStructure(adapter.CurrentIpAddress, typeof(IP_ADDR_STRING));
                        currentAddresses.Add(ipAddr.IpAddress.Address);
                    }

                    pNext = adapter.Next;
                }
            }
            finally
            {
                // Runs on every path, including the early false return.
                Marshal.FreeHGlobal(pIpAdapterInfo);
            }

            return true;
        }

        /// <summary>
        /// Checks if network adapter is connected to a network
        /// </summary>
        /// <returns>True if network adapter is connected to a network; false otherwise</returns>
        public static bool IsAnyAdapterConnected()
        {
            List<string> currentAddresses = new List<string>();
            bool bConnected = false;

            if (GetMyAdaptersInfo(new List<IP_ADAPTER_INFO>(), currentAddresses))
            {
                foreach (string address in currentAddresses)
                {
                    // A single non-empty address makes the result true; with no adapters, or with
                    // only empty addresses, it stays false.
                    if (!string.IsNullOrEmpty(address))
                    {
                        bConnected = true;
                    }
                }
            }

            return bConnected;
        }

        /// <summary>
        /// Enumerate available network IP addresses
        /// </summary>
        /// <returns></returns>
        public static List<string> EnumerateIPAddresses()
        {
            List<IP_ADAPTER_INFO> adapters = new List<IP_ADAPTER_INFO>();
            List<string> ipAddrsList = new List<string>();

            if (GetMyAdaptersInfo(adapters, new List<string>()))
            {
                foreach (IP_ADAPTER_INFO StructIpAdapterInfo in adapters)
                {
                    // Only the first entry of each adapter's address list is taken, and the loop
                    // stops at the first adapter whose entry is empty: with three adapters where
                    // the second has none, only the first one's address is returned.
                    if (string.IsNullOrEmpty(StructIpAdapterInfo.IpAddressList.IpAddress.Address))
                    {
                        break;
                    }

                    ipAddrsList.Add(StructIpAdapterInfo.IpAddressList.IpAddress.Address);
                }
            }

            return ipAddrsList;
        }
    }
}
