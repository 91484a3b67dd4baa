using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using LorneZo.Hardware;
using LorneZo.SimpleGarvaren;
using Xunit;

namespace LorneZo.Tests.Protocols
{
    // Inside the namespace, so Director names the test fixture, not the Director program's namespace.
    using LorneZo.Tests.Hardware;

    /// <summary>
    /// A host on the SimpleGarvaren port: writes bare XML elements (code page 1252) and reads the
    /// Director's elements, acknowledging each one that is not itself an Ack. One connection is
    /// shared by the tests of the class: the server holds its connection list for the data push
    /// timeout (30 s) after a connection drops.
    /// </summary>
    public sealed class SimpleGarvarenHost : IDisposable
    {
        /// <summary>
        /// A single-byte code page, so each received chunk decodes on its own without splitting a
        /// character.
        /// </summary>
        private static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);
        private readonly TcpClient _client = new TcpClient();
        private readonly NetworkStream _stream;
        private string _received = "";

        public SimpleGarvarenHost()
        {
            _client.Connect(IPAddress.Loopback, ProtocolServers.SimpleGarvarenPort);
            _stream = _client.GetStream();
            // With this timeout a Read that gets no data for 10 s throws an IOException instead of
            // hanging the test.
            _stream.ReadTimeout = 10000;
            Thread.Sleep(300);
        }

        public void Send(string xml)
        {
            byte[] bytes = Cp1252.GetBytes(xml);
            _stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The elements received up to and including the first one named last.
        /// </summary>
        public List<XElement> ReadUntil(string last)
        {
            // Every element read on the way is kept, Acks included, so callers can check the full
            // order of the reply.
            List<XElement> elements = new List<XElement>();
            while (elements.Count == 0 || elements[elements.Count - 1].Name != last)
            {
                XElement element = Next();
                // Acks are not answered, otherwise host and server would acknowledge each other's
                // acknowledgements without end; a Result, for example, gets one Ack.
                if (element.Name != "Ack")
                    Send(string.Format("<Ack><AcknowledgedName>{0}</AcknowledgedName></Ack>", element.Name));
                elements.Add(element);
            }
            return elements;
        }

        private XElement Next()
        {
            while (true)
            {
                // Any text before the first '<', such as a CR LF between elements, is dropped
                // along with the element once it is cut off.
                int start = _received.IndexOf('<');
                if (start >= 0)
                {
                    // The name ends at '>', '/' or a space; a value of -1 means the name itself
                    // has not arrived yet, so more bytes are read.
                    int nameEnd = _received.IndexOfAny(new[] { '>', '/', ' ' }, start);
                    if (nameEnd > 0)
                    {
                        string name = _received.Substring(start + 1, nameEnd - start - 1);
                        // For "<LineStatus/>" the end is just past the '>' after the '/';
                        // otherwise it is where "</name>" starts, and no match gives -1.
                        int end = _received[nameEnd] == '/' ? _received.IndexOf('>', nameEnd) + 1
                            : _received.IndexOf("</" + name + ">", StringComparison.Ordinal);
                        // Adds the length of "</name>" so the closing tag is included: for
                        // "<Ack>...</Ack>" the end moves 6 characters past the match.
                        if (end > 0 && _received[nameEnd] != '/')
                            end += name.Length + 3;
                        // An end of 0 or less means the element is still incomplete, so the loop
                        // falls through and reads more.
                        if (end > 0)
                        {
                            XElement element = XElement.Parse(_received.Substring(start, end - start));
                            _received = _received.Substring(end);
                            return element;
                        }
                    }
                }
                byte[] buffer = new byte[16384];
                int n = _stream.Read(buffer, 0, buffer.Length);
                // Zero bytes means the server closed the connection, which is reported instead of
                // looping forever.
                if (n == 0)
                    throw new IOException("Connection closed");
                _received += Cp1252.GetString(buffer, 0, n);
            }
        }

        public void Dispose()
        {
            _client.Close();
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own ModalBoxes but shares
    /// the one host.
    /// </summary>
    public class SimpleGarvarenTests : IClassFixture<SimpleGarvarenHost>, IDisposable
    {
        private readonly SimpleGarvarenHost _host;
        // A job start shows boxes (the encrypted ink types file is missing): they are closed.
        private readonly ModalBoxes _boxes = new ModalBoxes();
        private const string DirConfig600 = "<DirConfig><VerticalResolution>600_DPI</VerticalResolution></DirConfig>";

        public SimpleGarvarenTests(SimpleGarvarenHost host)
        {
            _host = host;
        }

        public void Dispose()
        {
            _boxes.Dispose();
        }

        private static string Acked(XElement ack)
        {
            return (string)ack.Element("AcknowledgedName");
        }

        [Fact]
        public void DirConfig_IsAckedAndAnsweredWithASuccessResult()
        {
            _host.Send(DirConfig600);
            List<XElement> reply = _host.ReadUntil("Result");

            // The Ack for the command comes before its Result, and the Result's Text names the
            // command it answers.
            Assert.Equal(new[] { "Ack", "Result" }, reply.Select(e => e.Name.LocalName));
            Assert.Equal("DirConfig", Acked(reply[0]));
            Assert.Equal("True", (string)reply[1].Element("Success"));
            Assert.Equal("0", (string)reply[1].Element("Code"));
            Assert.Equal("DirConfig", (string)reply[1].Element("Text"));
        }

        /// <summary>
        /// The first case has a mismatched closing tag and the second an element the server does
        /// not know; both are still acknowledged by their outer name, with codes 1016 and 1017.
        /// </summary>
        [Theory]
        [InlineData("<DirConfig><VerticalResolution>600_DPI</Vertical></DirConfig>", "DirConfig", "1016")]
        [InlineData("<PrintLabels><Count>3</Count></PrintLabels>", "PrintLabels", "1017")]
        public void BadXmlOrUnknownElement_IsAckedAndAnsweredWithAnErrorResult(string xml, string ackName, string code)
        {
            _host.Send(xml);
            List<XElement> reply = _host.ReadUntil("Result");

            Assert.Equal(ackName, Acked(reply[0]));
            Assert.Equal("False", (string)reply[1].Element("Success"));
            Assert.Equal("Error", (string)reply[1].Element("ErrorType"));
            Assert.Equal(code, (string)reply[1].Element("Code"));
        }

        [Fact]
        public void Server_ElementSplitOverTwoWritesAndTwoJoinedInOne_AreEachHandledOnce()
        {
            // The first element arrives in two writes 200 ms apart, so the server must join the
            // pieces before it answers.
            _host.Send("\r\n<LineSt");
            Thread.Sleep(200);
            _host.Send("atus/>");
            Assert.Equal(new[] { "Ack", "LineStatusResponse" }, _host.ReadUntil("LineStatusResponse").Select(e => e.Name.LocalName));

            // Two elements arrive in one write. Their Acks can come in either order, so they are
            // sorted before the comparison.
            _host.Send("<LineStatus/>\r\n" + DirConfig600);
            List<XElement> reply = _host.ReadUntil("Result");
            Assert.Equal(new[] { "DirConfig", "LineStatus" }, reply.Where(e => e.Name == "Ack").Select(Acked).OrderBy(n => n));
            Assert.Single(reply, e => e.Name == "LineStatusResponse");
        }

        /// <summary>
        /// Sends a job folder as CreateCommands cuts it (small segments, each acknowledged) and
        /// returns the one Result the Director sends for it.
        /// </summary>
        private static XElement SendJob(SimpleGarvarenHost host, string name, Action<List<SendLoadRunJobCmd>> spoil, string emptyFile = null)
        {
            // A fresh temp folder for each call, with the job's name as the last folder, so runs
            // and jobs do not collide.
            string folder = Path.Combine(Path.GetTempPath(), "job-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            // Same layout as Director.MakeJob, only with a larger file, so the job is cut into
            // several segments.
            byte[] ijs = new byte[400];
            ijs[3] = 3;
            File.WriteAllBytes(Path.Combine(folder, name + "_1.ijs"), ijs);
            if (emptyFile != null)
                File.WriteAllBytes(Path.Combine(folder, emptyFile), new byte[0]);
            new LorneZo.Jobs.JobProperties { VerticalResolution = 300 }.Save(Path.Combine(folder, "JobProperties.xml"));
            // The "<Lot>A17</Lot>" text turns up as the remote variable Lot on the loaded job.
            List<SendLoadRunJobCmd> segments = LoadRunJobHelper.CreateCommands(1, true, folder, "<Lot>A17</Lot>", 300);
            // Lets the caller check or alter the segments before any of them is sent.
            spoil(segments);
            List<XElement> results = new List<XElement>();
            foreach (SendLoadRunJobCmd segment in segments)
            {
                host.Send(BaseCmd.SerializeToString(segment));
                // Each segment is read up to its Ack; any Result that came before that Ack is
                // collected.
                results.AddRange(host.ReadUntil("Ack").Where(e => e.Name == "Result"));
            }
            // When no Result arrived while the segments were sent, it is read after the last one.
            if (results.Count == 0)
                results.Add(host.ReadUntil("Result").Last());
            // Exactly one Result is expected for the whole job, not one for each segment.
            return Assert.Single(results);
        }

        [Fact]
        public void SendLoadRunJob_SegmentsAreJoinedLoadedAndStarted_StopJobStopsTheLine()
        {
            ProtocolServers.StartWithIdleLine();
            // More than three segments makes sure the server joins several pieces and does not
            // take the whole job in one.
            XElement result = SendJob(_host, "Remote1", segments => Assert.True(segments.Count > 3));

            Assert.Equal("True", (string)result.Element("Success"));
            Assert.Equal("SendLoadRunJob", (string)result.Element("Text"));
            Assert.Equal("Remote1", Director.Line.CurrentJob.JobName);
            Assert.Equal("A17", Director.Line.CurrentJob.RemoteVariables["Lot"]);
            Assert.True(Director.WaitForLineState(ControllerState.Printing, 20000), "not printing: " + Director.Line.LineMonitor.CurrentStatus.State);

            _host.Send("<StopJob><LineNumber>1</LineNumber></StopJob>");
            Assert.Equal("StopJob", (string)_host.ReadUntil("Result").Last().Element("Text"));
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 20000), "not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
        }

        [Fact]
        public void SendLoadRunJob_JobWithAnAmpersandAndAnEmptyFile_IsStoredWholeAndLoaded()
        {
            ProtocolServers.StartWithIdleLine();
            // The ampersand has to pass through XML serialization and parsing, and the empty file
            // has to be written too, not skipped.
            XElement result = SendJob(_host, "R&D", segments => { }, "Notes.txt");

            Assert.Equal("True", (string)result.Element("Success"));
            Assert.Equal("R&D", Director.Line.CurrentJob.JobName);
            Assert.True(File.Exists(TipsController.Current.JobsPath + "OnBoard RIP\\R&D\\Notes.txt"));
            Assert.True(Director.WaitForLineState(ControllerState.Printing, 20000), "not printing: " + Director.Line.LineMonitor.CurrentStatus.State);
            Director.Line.StopCurrentJob();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 20000), "not idle: " + Director.Line.LineMonitor.CurrentStatus.State);
        }

        [Fact]
        public void RunJob_StartsTheLoadedJob_AndAnswersFalseWithNoJobLoaded()
        {
            ProtocolServers.StartWithIdleLine();
            const string runJob = "<RunJob><LineNumber>1</LineNumber></RunJob>";
            Director.MakeJob("Crates", 300);
            Assert.True(Director.Line.LoadJob(LorneZo.Jobs.JobFileInfo.GetAllJobs().Single(j => j.JobName == "Crates"), false));
            _host.Send(runJob);
            Assert.Equal("True", (string)_host.ReadUntil("Result").Last().Element("Success"));
            Assert.True(Director.WaitForLineState(ControllerState.Printing, 20000), "not printing: " + Director.Line.LineMonitor.CurrentStatus.State);
            Director.Line.StopCurrentJob();
            Assert.True(Director.WaitForLineState(ControllerState.Idle, 20000), "not idle: " + Director.Line.LineMonitor.CurrentStatus.State);

            // With no job loaded, the same RunJob command must be refused with Success False.
            Director.Line.UnloadJob();
            _host.Send(runJob);
            XElement refused = _host.ReadUntil("Result").Last();
            Assert.Equal("False", (string)refused.Element("Success"));
            Assert.Equal("RunJob", (string)refused.Element("Text"));
        }

        [Fact]
        public void SendLoadRunJob_CorruptSegment_IsAnsweredWithChecksumErrorAndTheJobIsNotLoaded()
        {
            ProtocolServers.StartWithIdleLine();
            // Flipping every bit of the first data byte of the second segment should make the
            // checksum fail.
            XElement result = SendJob(_host, "Remote2", segments => segments[1].FileData[0] ^= 0xFF);

            Assert.Equal("False", (string)result.Element("Success"));
            Assert.Equal("1011", (string)result.Element("Code"));
            // The refused job must not become the line's current job.
            Assert.NotEqual("Remote2", Director.Line.CurrentJob.JobName);
        }

        [Fact]
        public void ReadXmlString_SplitOrUnknownInput_Throws()
        {
            ISimpleGarvarenCommand cmd;
            // These calls parse strings directly, with no server involved: truncated XML throws
            // XmlException and an unknown element throws ArgumentException.
            Assert.Throws<XmlException>(() => SimpleGarvarenCommandFactory.ReadXmlString("<StopJob><LineNumber>2</Line", out cmd));
            Assert.Throws<ArgumentException>(() => SimpleGarvarenCommandFactory.ReadXmlString("<PrintLabels/>", out cmd));
        }
    }
}
