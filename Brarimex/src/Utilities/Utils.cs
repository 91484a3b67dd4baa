/*
 * Gathers platform helpers: the storage folder is located relative to the running executable, and
 * the window calls go to user32 only when IsWindows reports Win32NT, returning false on other
 * platforms without calling native code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brarimex.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// The controller's storage card: "Storage Card\" beside the program's folder.
        /// </summary>
        public static string GetUserStorageFolder()
        {
            string programFolder = Path.GetDirectoryName(Application.ExecutablePath);
            // At a drive root GetDirectoryName returns null, so the program folder itself becomes
            // the parent.
            string parent = Path.GetDirectoryName(programFolder) ?? programFolder;
            // The trailing backslash is added on every platform.
            return Path.Combine(parent, "Storage Card") + "\\";
        }

        public static bool IsXPEmbedded()
        {
            // Always false, so callers never take an XP Embedded path.
            return false;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            if (!IsWindows())
                return false;
            return NativeSetForegroundWindow(hWnd);
        }

        public static bool ShowWindowAsync(IntPtr hWnd, int nCmdShow)
        {
            if (!IsWindows())
                return false;
            return NativeShowWindowAsync(hWnd, nCmdShow);
        }

        internal static bool IsWindows()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT;
        }

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindowAsync")]
        private static extern bool NativeShowWindowAsync(IntPtr hWnd, int nCmdShow);
    }
}
