/*
 * Holds a hardware address as a private byte array that is cloned on the way in and on the way
 * out, so callers cannot change an instance after creating it. Text is parsed from hex pairs and
 * printed as uppercase pairs, and equality and hashing both work on the byte contents.
 */
using System;
using System.Text;

namespace Brarimex.Utilities
{
    /// <summary>
    /// A six byte Ethernet hardware address. Text form is hex pairs joined by '-'.
    /// </summary>
    public sealed class MACAddress
    {
        public static readonly MACAddress Empty = new MACAddress(new byte[6]);

        private byte[] m_address;

        public MACAddress(byte[] address)
        {
            // Cloned so later changes to the caller's array do not alter this address.
            m_address = (byte[])address.Clone();
        }

        /// <summary>
        /// Takes hex pairs separated by '-', ':' or nothing.
        /// </summary>
        public MACAddress(string address)
        {
            string hex = address.Replace("-", "").Replace(":", "").Trim();
            // Any even number of hex digits is accepted, not only twelve, so the byte count
            // follows the input; an odd count or a non-hex pair raises FormatException.
            if (hex.Length == 0 || hex.Length % 2 != 0)
                throw new FormatException("Invalid MAC address: " + address);

            m_address = new byte[hex.Length / 2];
            for (int i = 0; i < m_address.Length; i++)
            {
                m_address[i] = byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
        }

        public byte[] AddressBytes
        {
            // Returns a copy so callers cannot modify the stored bytes.
            get { return (byte[])m_address.Clone(); }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_address.Length; i++)
            {
                if (i > 0)
                    sb.Append('-');
                // X2 pads to two uppercase digits: bytes 0x0A and 0xFF print as "0A-FF".
                sb.Append(m_address[i].ToString("X2"));
            }
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            MACAddress other = obj as MACAddress;
            // Addresses of different lengths are never equal.
            if (other == null || other.m_address.Length != m_address.Length)
                return false;
            for (int i = 0; i < m_address.Length; i++)
            {
                if (other.m_address[i] != m_address[i])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            // Built from every byte, so addresses that Equals treats as equal get the same hash.
            foreach (byte b in m_address)
                hash = (hash * 31) + b;
            return hash;
        }
    }
}
