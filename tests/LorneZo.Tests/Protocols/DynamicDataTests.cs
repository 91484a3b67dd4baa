using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LorneZo.DynamicData;
using LorneZo.Hardware;
using Xunit;

namespace LorneZo.Tests.Protocols
{
    // Inside the namespace, so Director names the test fixture, not the Director program's namespace.
    using LorneZo.Tests.Hardware;

    /// <summary>
    /// One host connection to line 1's dynamic data port, shared by the tests of the class (the
    /// server holds a dropped connection's port for seconds).
    /// </summary>
    public sealed class DDHost : IDisposable
    {
        public readonly TcpClient Client;
        public readonly NetworkStream Stream;

        public DDHost()
        {
            ProtocolServers.StartWithIdleLine();
            Client = new TcpClient();
            Client.Connect(IPAddress.Loopback, ProtocolServers.DDPort);
            Stream = Client.GetStream();
            // The server attaches the connection to its line shortly after accepting it.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// The caller must know the reply's exact size. Fewer bytes than replyLength fail after 10
        /// s, and any extra bytes stay in the stream for the next read.
        /// </summary>
        public byte[] Exchange(byte[] request, int replyLength)
        {
            Stream.Write(request, 0, request.Length);
            return ProtocolServers.ReadBytes(Stream, replyLength, 10000);
        }

        /// <summary>
        /// The Director's next frame (STX ... ETX).
        /// </summary>
        public byte[] ReadFrame()
        {
            // Reads one byte at a time, with 20 s allowed per byte, so it never consumes bytes
            // past the ETX that ends this frame.
            System.Collections.Generic.List<byte> frame = new System.Collections.Generic.List<byte>();
            do
            {
                frame.Add(ProtocolServers.ReadBytes(Stream, 1, 20000)[0]);
            } while (frame[frame.Count - 1] != 3);
            return frame.ToArray();
        }

        public void Dispose()
        {
            Client.Close();
        }
    }

    public class DynamicDataTests : IClassFixture<DDHost>, IDisposable
    {
        private const byte STX = 2, ETX = 3;
        private readonly DDHost _host;
        // A job start shows boxes (the encrypted ink types file is missing): they are closed.
        private readonly ModalBoxes _boxes = new ModalBoxes();

        /// <summary>
        /// xUnit builds a new instance for each test but passes the same DDHost to all of them.
        /// </summary>
        public DynamicDataTests(DDHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Runs after each test and stops the ModalBoxes timer that closed that test's boxes.
        /// </summary>
        public void Dispose()
        {
            _boxes.Dispose();
        }

        /// <summary>
        /// Lays out STX, the id byte, the payload as ASCII and then ETX. For example, ImagerError
        /// with "1019" gives 7 bytes: 2, id, '1', '0', '1', '9', 3. An empty payload gives the
        /// 3-byte frame STX id ETX.
        /// </summary>
        private static byte[] Frame(ddCommand id, string payload = "")
        {
            byte[] frame = new byte[payload.Length + 3];
            frame[0] = STX;
            frame[1] = (byte)id;
            Encoding.ASCII.GetBytes(payload, 0, payload.Length, frame, 2);
            frame[frame.Length - 1] = ETX;
            return frame;
        }

        /// <summary>
        /// Concatenates the parts in argument order into one array sized to their total length.
        /// </summary>
        private static byte[] Join(params byte[][] parts)
        {
            int length = 0;
            foreach (byte[] p in parts) length += p.Length;
            byte[] all = new byte[length];
            int at = 0;
            foreach (byte[] p in parts) { p.CopyTo(all, at); at += p.Length; }
            return all;
        }

        [Fact]
        public void GetSystemStatus_IdleLine_IsAckedAndAnsweredNotReady()
        {
            // The reply length of 7 is the 4-byte acknowledge (STX, Acknowledge, the echoed
            // command id, ETX) plus the 3-byte SystemNotReady frame.
            byte[] reply = _host.Exchange(Frame(ddCommand.GetSystemStatus), 7);

            byte[] ack = { STX, (byte)ddCommand.Acknowledge, (byte)ddCommand.GetSystemStatus, ETX };
            Assert.Equal(Join(ack, Frame(ddCommand.SystemNotReady)), reply);
        }

        [Fact]
        public void Page_IdleLine_IsDataAckedThenRefusedAsCommandNotAllowed()
        {
            // Bytes that do not start with STX are taken as a page: text, CR LF, form feed. The
            // reply length of 10 is the 3-byte DataAcknowledge plus the 7-byte ImagerError frame.
            byte[] reply = _host.Exchange(Encoding.ASCII.GetBytes("ACME 0001\r\n\f"), 10);

            // 1019 = ErrorAndWarningCodes.CommandNotAllowed, sent as ASCII decimal.
            Assert.Equal(Join(Frame(ddCommand.DataAcknowledge), Frame(ddCommand.ImagerError, "1019")), reply);
        }

        [Fact]
        public void Page_StartingWithLineBreak_IsDataAckedLikeAnyPage()
        {
            // A leading CR LF must not change the outcome: the reply is the same 10 bytes as for a
            // plain page.
            byte[] reply = _host.Exchange(Encoding.ASCII.GetBytes("\r\nACME 0002\r\n\f"), 10);

            Assert.Equal(Join(Frame(ddCommand.DataAcknowledge), Frame(ddCommand.ImagerError, "1019")), reply);
        }

        [Fact]
        public void Command_SplitAcrossTwoReads_IsAckedAndAnswered()
        {
            byte[] frame = Frame(ddCommand.GetSystemStatus);
            // Sends only STX and the id, holding back the ETX at index 2.
            _host.Stream.Write(frame, 0, 2);
            // The ETX comes in a later read.
            Thread.Sleep(500);
            // Tail(frame, 2) is the lone ETX, which must complete the buffered command.
            byte[] reply = _host.Exchange(Tail(frame, 2), 7);

            byte[] ack = { STX, (byte)ddCommand.Acknowledge, (byte)ddCommand.GetSystemStatus, ETX };
            Assert.Equal(Join(ack, Frame(ddCommand.SystemNotReady)), reply);
        }

        [Fact]
        public void UnknownCommandId_IsAnsweredWithImagerError2()
        {
            // No acknowledge is expected here: the whole 4-byte reply is the ImagerError frame
            // with payload "2".
            byte[] reply = _host.Exchange(new byte[] { STX, 0x99, ETX }, 4);

            Assert.Equal(Frame(ddCommand.ImagerError, "2"), reply);
        }

        [Fact]
        public void StartJob_StartsTheNamedJobAndReportsReady_StopJobStopsItAndReportsNotReady()
        {
            // Creates the job that the StartJob payload names, so the server has something to
            // start.
            Director.MakeJob("DDCartons", 300);
            byte[] ack = { STX, (byte)ddCommand.Acknowledge, (byte)ddCommand.StartJob, ETX };
            // Only the 4-byte acknowledge is read here; the ready notice comes as a separate
            // frame.
            Assert.Equal(ack, _host.Exchange(Frame(ddCommand.StartJob, "DDCartons"), 4));

            // A not-ready notice may come first, as the line configures the job.
            Assert.Equal(Frame(ddCommand.SystemReady), NextFrame(ddCommand.SystemNotReady));
            Assert.Equal("DDCartons", Director.Line.CurrentJob.JobName);

            // The imager prints pages until it stops: their notices may come in between. A
            // printing line takes data, so asked for its status it answers ready.
            Assert.True(Director.WaitForLineState(ControllerState.Printing, 20000), "not printing: " + Director.Line.LineMonitor.CurrentStatus.State);
            // Reuses the ack array, replacing the echoed id at index 2 with the id of the next
            // expected acknowledge.
            ack[2] = (byte)ddCommand.GetSystemStatus;
            // Written directly rather than through Exchange, because PagePrinted notices can
            // arrive before the reply and NextFrame must skip them.
            _host.Stream.Write(Frame(ddCommand.GetSystemStatus), 0, 3);
            Assert.Equal(ack, NextFrame(ddCommand.PagePrinted));
            Assert.Equal(Frame(ddCommand.SystemReady), NextFrame(ddCommand.PagePrinted));
            ack[2] = (byte)ddCommand.StopJob;
            _host.Stream.Write(Frame(ddCommand.StopJob), 0, 3);
            Assert.Equal(ack, NextFrame(ddCommand.PagePrinted));
            Assert.Equal(Frame(ddCommand.SystemNotReady), NextFrame(ddCommand.PagePrinted));
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 20000), "not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
            // Waits for late notices, then drains the stream, asserting that everything left is
            // PagePrinted. This leaves the shared stream empty for the next test.
            Thread.Sleep(500);
            while (_host.Stream.DataAvailable)
                Assert.Equal(Frame(ddCommand.PagePrinted), _host.ReadFrame());
        }

        [Fact]
        public void StartJob_UnknownName_IsAnsweredUnableToRunJobAndStartsNothing()
        {
            // Counts START_PRINT lines in the board log beforehand, so the last assert shows the
            // unknown name sent no new start to the board.
            int starts = Regex.Matches(Director.BoardLog.ToString(), "Received START_PRINT").Count;
            byte[] ack = { STX, (byte)ddCommand.Acknowledge, (byte)ddCommand.StartJob, ETX };
            Assert.Equal(ack, _host.Exchange(Frame(ddCommand.StartJob, "NoSuchJob"), 4));

            // 2011 = ErrorAndWarningCodes.UNABLE_RUN_JOB.
            Assert.Equal(Frame(ddCommand.ImagerWarning, "2011"), NextFrame(ddCommand.PagePrinted));
            Assert.Equal(starts, Regex.Matches(Director.BoardLog.ToString(), "Received START_PRINT").Count);
        }

        [Fact]
        public void SerialMessage_ToAPortThatDidNotOpen_IsReportedAsADisconnect()
        {
            // No such device: the client is built with its port closed.
            ComPortClient client = new ComPortClient(0, new ComPortConfig { PortName = "/dev/ttyNoSuchPort", BaudRate = 9600, Parity = System.IO.Ports.Parity.None, DataBits = 8, StopBits = System.IO.Ports.StopBits.One });
            try
            {
                Assert.False(client.Connect());
                // Connect returns false because the port never opened. Sending on that client must
                // then raise a disconnect event (Connecting false) for this very client within 10
                // s.
                Assert.NotNull(Director.Next<ComPortClientConnectionEvent>(() => client.SendMessage(new SystemReady()), e => e.Client == client && !e.Connecting, 10000));
            }
            finally
            {
                // Runs even when an assert fails.
                client.Disconnect();
            }
        }

        /// <summary>
        /// Reads frames until one whose id byte at index 1 differs from skipped, discarding every
        /// skipped frame. If none comes, it fails on ReadFrame's per-byte timeout.
        /// </summary>
        private byte[] NextFrame(ddCommand skipped)
        {
            byte[] frame;
            while ((frame = _host.ReadFrame())[1] == (byte)skipped) { }
            return frame;
        }

        [Fact]
        public void ReadBytes_SplitOrBadInput_Throws()
        {
            IddCommand cmd;
            // A frame cut before its ETX, an error code cut before its digits, an unknown id and a
            // control byte in front of a page.
            Assert.IsAssignableFrom<ddException>(Record.Exception(() => ddCommandFactory.ReadBytes(new byte[] { STX, (byte)ddCommand.GetSystemStatus }, out cmd)));
            // The exception's CommandID is the id of the command that was cut short, here
            // ImagerError.
            Assert.Equal((byte)ddCommand.ImagerError, Assert.Throws<ddIncompleteCommandException>(() => ddCommandFactory.ReadBytes(new byte[] { STX, (byte)ddCommand.ImagerError, ETX }, out cmd)).CommandID);
            Assert.Equal(0x99, Assert.Throws<ddUnknownCommandException>(() => ddCommandFactory.ReadBytes(new byte[] { STX, 0x99, ETX }, out cmd)).CommandID);
            Assert.Throws<ddInvalidFormatException>(() => ddCommandFactory.ReadBytes(new byte[] { 1, (byte)'A', 0x0c }, out cmd));
        }

        /// <summary>
        /// Copies data from index from to the end. When from equals the length, the result is an
        /// empty array.
        /// </summary>
        private static byte[] Tail(byte[] data, int from)
        {
            byte[] tail = new byte[data.Length - from];
            Array.Copy(data, from, tail, 0, tail.Length);
            return tail;
        }
    }
}
