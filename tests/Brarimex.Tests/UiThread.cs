using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Brarimex.Messaging;

namespace Brarimex.Tests
{
    /// <summary>
    /// The event bus's hidden window belongs to the first thread that touches EventManager, as in
    /// the programs' starts. Tests that use the bus call Ensure first, so that thread is this one,
    /// which runs a message loop for the rest of the process.
    /// </summary>
    internal static class UiThread
    {
        private static Thread m_thread;

        public static int ManagedThreadId
        {
            get { Ensure(); return m_thread.ManagedThreadId; }
        }

        public static void Ensure()
        {
            lock (typeof(UiThread))
            {
                if (m_thread != null)
                    return;
                using (ManualResetEvent ready = new ManualResetEvent(false))
                {
                    m_thread = new Thread(() =>
                    {
                        bool initialized = EventManager.IsInitialized;
                        ready.Set();
                        Application.Run();
                    });
                    m_thread.IsBackground = true;
                    m_thread.SetApartmentState(ApartmentState.STA);
                    m_thread.Name = "Test UI thread";
                    m_thread.Start();
                    ready.WaitOne(10000);
                }
            }
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// BrarimexSocketServer starts listening on its own thread: wait until the port listens
        /// (looked up, not connected to, so the server sees no extra client).
        /// </summary>
        public static void WaitForListener(int port)
        {
            bool listening = WaitFor(() => Array.Exists(
                System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(),
                endPoint => endPoint.Port == port), 5000);
            if (!listening)
                throw new TimeoutException("port " + port + " does not listen");
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
