using System.IO;
using System.Net.Sockets;
using LorneZo.DynamicData;
using LorneZo.Hardware;
using LorneZo.SimpleGarvaren;
using Xunit;

namespace LorneZo.Tests.Protocols
{
    // Inside the namespace, so Director names the test fixture, not the Director program's namespace.
    using LorneZo.Tests.Hardware;

    /// <summary>
    /// The host protocol servers of the Director the start program started (see Director): line 1's
    /// dynamic data server and the SimpleGarvaren server, on their default ports.
    /// </summary>
    internal static class ProtocolServers
    {
        /// <summary>Port of line 1's dynamic data server.</summary>
        public static int DDPort { get { Director.Start(); return ddConfig.DD_PORT2; } }

        public static int SimpleGarvarenPort { get { Director.Start(); return SimpleGarvarenConfig.SIMPLE_GARVAREN_PORT; } }

        /// <summary>
        /// Starts the Director (once) and waits until line 1 is idle.
        /// </summary>
        public static void StartWithIdleLine()
        {
            Director.Start();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 30000), "line not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
        }

        /// <summary>
        /// Reads exactly count bytes, or throws once timeoutMs has passed.
        /// </summary>
        public static byte[] ReadBytes(NetworkStream stream, int count, int timeoutMs)
        {
            byte[] data = new byte[count];
            int got = 0;
            stream.ReadTimeout = timeoutMs;
            while (got < count)
            {
                int n = stream.Read(data, got, count - got);
                if (n == 0)
                    throw new IOException("Connection closed after " + got + " bytes");
                got += n;
            }
            return data;
        }
    }
}
