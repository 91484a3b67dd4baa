using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LorneZo.Configuration;
using LorneZo.DynamicData;
using LorneZo.Hardware;
using LorneZo.SimpleGarvaren;
using LorneZo.Tests.Hardware;
using Xunit;

namespace LorneZo.Tests.Protocols
{
    /// <summary>
    /// The Director of the hardware tests (line 1 enabled, its print controller the imager
    /// stand-in on 127.0.0.1) with what its start program creates for the host protocols: the
    /// serial port manager, the dynamic data servers and the SimpleGarvaren server, here on free
    /// loopback ports.
    /// </summary>
    internal static class ProtocolServers
    {
        private static readonly object s_lock = new object();
        private static ddConfig s_dd;
        private static SimpleGarvarenConfig s_sg;

        /// <summary>Port of line 1's dynamic data server.</summary>
        public static int DDPort { get { Start(); return s_dd.PortAscii; } }

        public static int SimpleGarvarenPort { get { Start(); return s_sg.PortAscii; } }

        /// <summary>
        /// Starts all of it (once) and waits until line 1 is idle.
        /// </summary>
        public static void StartWithIdleLine()
        {
            Start();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 30000), "line not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
        }

        private static void Start()
        {
            Director.Start();
            CreateServers(TipsController.Current.Configuration);
        }

        /// <summary>
        /// The start program's step before StartControllerEvent (the dynamic data processor sends
        /// through these): the serial port manager and the two host protocol servers. Only the
        /// first call creates them.
        /// </summary>
        public static void CreateServers(TipsConfig configuration)
        {
            lock (s_lock)
            {
                if (s_dd != null)
                    return;

                ComPortManager.CreateInstance(configuration.LineConfigs);

                ddConfig dd = new ddConfig(configuration);
                dd.PortAscii = FreePorts(4);
                ddSocketManager.CreateInstance(dd);

                s_sg = new SimpleGarvarenConfig(configuration);
                s_sg.PortAscii = FreePorts(1);
                // Short, so a dropped connection does not hold the server's lock for long.
                s_sg.DataPushTimeoutInSeconds = 2;
                SimpleGarvarenSocketManager.CreateInstance(s_sg);
                Thread.Sleep(300);
                s_dd = dd;
            }
        }

        /// <summary>
        /// First of count consecutive loopback ports that are free now.
        /// </summary>
        private static int FreePorts(int count)
        {
            while (true)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int first = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                if (first + count > 65535)
                    continue;
                bool free = true;
                for (int port = first; port < first + count && free; port++)
                {
                    try
                    {
                        TcpListener l = new TcpListener(IPAddress.Any, port);
                        l.Start();
                        l.Stop();
                    }
                    catch (SocketException)
                    {
                        free = false;
                    }
                }
                if (free)
                    return first;
            }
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
