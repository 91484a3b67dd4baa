using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Brarimex.Utilities
{
    public static class ImportMethods
    {
        private static readonly MethodInfo m_wndProc =
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Message).MakeByRefType() }, null);

        /// <summary>
        /// Posts a message to a window of this process. Mono has no user32, so there the message
        /// is handed to the window's own WndProc on its thread.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            if (Utils.IsWindows())
                return NativePostMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);

            Control control = Control.FromHandle(hWnd);
            if (control == null || !control.IsHandleCreated)
                return false;

            Message message = Message.Create(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam);
            control.BeginInvoke(new MethodInvoker(delegate
            {
                m_wndProc.Invoke(control, new object[] { message });
            }));
            return true;
        }

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool NativePostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
