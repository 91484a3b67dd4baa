/*
 * Reads Windows CE memory figures through CoreDll calls and returns them either as a multi-line
 * text summary or as the single available-virtual-memory number.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace LorneZo.Utilities
{
    public class MemoryUtilities
    {
        /// <summary>
        /// Sequential layout makes the fields match, in order and size, the native structure that
        /// GlobalMemoryStatus fills; dwMemoryLoad is a percentage and the others are byte counts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }

        [DllImport("CoreDll.dll")]
        public extern static void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);


        [DllImport("CoreDll.dll")]
        public extern static int GetSystemMemoryDivision(
          ref UInt32 lpdwStorePages,
          ref UInt32 lpdwRamPages,
          ref UInt32 lpdwPageSize);

        public static string ShowMemory()
        {
            MEMORYSTATUS ms;
            UInt32 dwStorePages = 0;
            UInt32 dwRamPages = 0;
            UInt32 dwPageSize = 0;

            GetSystemMemoryDivision(
              ref dwStorePages,
              ref dwRamPages,
              ref dwPageSize);

            ms = new MEMORYSTATUS();
            GlobalMemoryStatus(ref ms);

            StringBuilder sb = new StringBuilder();
            // Each figure becomes one "label: value" line ending in \n, in the structure's field
            // order.
            sb.Append("Memory Load: " + ms.dwMemoryLoad.ToString() + "\n");
            sb.Append("Total Physical: " + ms.dwTotalPhys.ToString() + "\n");
            sb.Append("Avail Physical: " + ms.dwAvailPhys.ToString() + "\n");
            sb.Append("Total Page File: " + ms.dwTotalPageFile.ToString() + "\n");
            sb.Append("Avail Page File: " + ms.dwAvailPageFile.ToString() + "\n");
            sb.Append("Total Virtual: " + ms.dwTotalVirtual.ToString() + "\n");
            sb.Append("Avail Virtual: " + ms.dwAvailVirtual.ToString() + "\n");

            return sb.ToString();
        }

        public static long GetAvailVirtualMemory()
        {
            MEMORYSTATUS ms;
            ms = new MEMORYSTATUS();
            GlobalMemoryStatus(ref ms);
            // The uint is widened to long, so the result is never negative.
            return ms.dwAvailVirtual;
        }
    }
}
