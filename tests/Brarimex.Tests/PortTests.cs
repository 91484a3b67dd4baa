/*
 * Checks that TcpPort raises LostConnection when the far end resets a live connection. A loopback
 * listener accepts the port's connection and then closes its socket with a zero linger.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarimex.Ports;
using Xunit;

namespace Brarimex.Tests
{
    public class PortTests
    {
        [Fact]
        public void TcpPortReportsAConnectionResetByThePeer()
        {
            // Port 0 lets the system pick a free port, and LocalEndpoint reports which one it
            // chose once Start has run.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpPort port = new TcpPort("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            using (ManualResetEvent lost = new ManualResetEvent(false))
            {
                port.LostConnection += () => lost.Set();
                try
                {
                    Assert.True(port.Connect(1000));
                    Socket peer = listener.AcceptSocket();
                    // A zero linger time makes Close reset the connection rather than close it.
                    peer.LingerState = new LingerOption(true, 0);
                    peer.Close();
                    // The wait is capped at 5 s, so a port that never reports the reset fails the
                    // test instead of hanging it.
                    Assert.True(lost.WaitOne(5000), "reset not reported");
                }
                finally
                {
                    port.Close();
                    listener.Stop();
                }
            }
        }
    }
}
