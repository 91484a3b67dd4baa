using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace LorneZo.DynamicData
{
    /// <summary>
    /// Clears the port's abort-on-error flag before SerialPort opens it, so a line error does not
    /// make every later read or write fail. Only Windows has the flag; elsewhere this does nothing.
    /// Failures throw; the caller catches them.
    /// </summary>
    public static class SerialPortFixer
    {
        private const int DCB_FLAGS_OFFSET = 8;
        private const int ABORT_ON_ERROR_BIT = 14;
        private const uint GENERIC_READ_WRITE = 0xC0000000;
        private const uint OPEN_EXISTING = 3;

        public static void Execute(string portName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            using (SafeFileHandle handle = CreateFile(@"\\.\" + portName, GENERIC_READ_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                    throw new IOException("Cannot open " + portName, new Win32Exception(Marshal.GetLastWin32Error()));

                // DCB is 28 bytes: DCBlength, BaudRate, then the bit-field flags.
                byte[] dcb = new byte[28];
                BitConverter.GetBytes(dcb.Length).CopyTo(dcb, 0);
                if (!GetCommState(handle, dcb))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                int flags = BitConverter.ToInt32(dcb, DCB_FLAGS_OFFSET) & ~(1 << ABORT_ON_ERROR_BIT);
                BitConverter.GetBytes(flags).CopyTo(dcb, DCB_FLAGS_OFFSET);

                int errors;
                ClearCommError(handle, out errors, IntPtr.Zero);
                if (!SetCommState(handle, dcb))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string fileName, uint access, int shareMode, IntPtr security, uint creation, int flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetCommState(SafeFileHandle handle, byte[] dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetCommState(SafeFileHandle handle, byte[] dcb);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ClearCommError(SafeFileHandle handle, out int errors, IntPtr stat);
    }
}
