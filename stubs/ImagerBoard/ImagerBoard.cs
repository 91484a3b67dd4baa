// Stands in for the V4 imager (print-controller) board that V4Communications.Imager connects to.
// It listens on the emulator ports of board number n on 127.0.0.1 (20000+2(n-1) for commands and
// 20001+2(n-1)), acknowledges every frame, sends POWER_UP and its status, answers the requests the
// controller sends and moves idle -> ready to print -> printing -> idle, counting pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarimex.IO;
using V4Communications;

namespace Stubs
{
    public class ImagerBoard
    {
        /// <summary>Firmware revision reported in POWER_UP (V4 range).</summary>
        public const uint FIRMWARE_REVISION = 4010001;
        private const int NUM_INPUTS = 6;
        private const int NUM_OUTPUTS = 4;
        private const uint BULK_INK_PRESENT = 0x08;

        private struct StoredJob
        {
            public string fileName;
            public uint size;
            public string jobName;
        }

        private readonly int m_number;
        private readonly object m_lock = new object();
        private readonly object m_sendLock = new object();
        private TcpListener m_commandListener;
        private TcpListener m_eventListener;
        private readonly List<Socket> m_links = new List<Socket>();
        private Socket m_eventLink;
        private Timer m_pageTimer;
        private Timer m_readyTimer;
        private bool m_running;
        private byte m_sequence;

        private ImagerState m_state = ImagerState.Idle;
        private string m_jobName = "";
        private uint m_jobStart;
        private uint m_pages;
        private uint m_lastPurge;
        private long m_clockOffset;
        private uint m_inputs = BULK_INK_PRESENT;
        private uint m_outputs;
        private readonly uint[] m_stackLights = new uint[4];
        private readonly List<StoredJob> m_jobs = new List<StoredJob>();
        private readonly Dictionary<uint, uint> m_fpgaRegisters = new Dictionary<uint, uint>();

        /// <summary>Time from a job start to READY_TO_PRINT (the controller needs it not instant).</summary>
        public int ReadyDelay { get; set; }
        /// <summary>Time one page takes while printing.</summary>
        public int PagePeriod { get; set; }
        /// <summary>Where received commands are written; null for none.</summary>
        public TextWriter Log { get; set; }

        public int CommandPort { get { return 20000 + 2 * (m_number - 1); } }
        public int EventPort { get { return CommandPort + 1; } }

        public ImagerBoard(int number)
        {
            m_number = number;
            ReadyDelay = 1000;
            PagePeriod = 200;
        }

        public static void Main(string[] args)
        {
            ImagerBoard board = new ImagerBoard(args.Length > 0 ? int.Parse(args[0]) : 1);
            board.Log = Console.Out;
            board.Start();
            Console.WriteLine("Imager board {0} listening on 127.0.0.1:{1} and :{2}. Enter ends.", board.m_number, board.CommandPort, board.EventPort);
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            board.Stop();
        }

        public void Start()
        {
            m_running = true;
            m_lastPurge = Now();
            m_commandListener = Listen(CommandPort, true);
            m_eventListener = Listen(EventPort, false);
            m_pageTimer = new Timer(PrintPage, null, PagePeriod, PagePeriod);
        }

        /// <summary>Closes the ports and every link, as a board switched off.</summary>
        public void Stop()
        {
            lock (m_lock)
            {
                m_running = false;
                m_commandListener.Stop();
                m_eventListener.Stop();
                m_pageTimer.Dispose();
                if (m_readyTimer != null)
                {
                    m_readyTimer.Dispose();
                }
                foreach (Socket link in m_links.ToArray())
                {
                    Close(link);
                }
            }
        }

        private TcpListener Listen(int port, bool commandLink)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                // Accept again after each disconnect, until Stop closes the listener.
                while (m_running)
                {
                    Socket link;
                    try
                    {
                        link = listener.AcceptSocket();
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    lock (m_lock)
                    {
                        m_links.Add(link);
                        if (!commandLink)
                        {
                            m_eventLink = link;
                        }
                    }
                    Thread reader = new Thread(() => Serve(link, commandLink));
                    reader.IsBackground = true;
                    reader.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return listener;
        }

        private void Serve(Socket link, bool commandLink)
        {
            bool poweredUp = false;
            try
            {
                while (true)
                {
                    byte[] head = ReadExact(link, V4Messages.Header.Size);
                    if (head == null)
                    {
                        break;
                    }
                    V4Messages.Header header = new V4Messages.Header();
                    header.Read(new BrarimexBinaryReader(new MemoryStream(head), true));
                    // numBytesToFollow counts checksum, sequence and id (3), the body and the ETX.
                    byte[] rest = ReadExact(link, (int)header.numBytesToFollow - 3);
                    if (rest == null)
                    {
                        break;
                    }
                    byte[] body = new byte[rest.Length - 1];
                    Array.Copy(rest, body, body.Length);
                    Handle(link, header.messageID, header.receiveSequenceNum, body);

                    // POWER_UP follows the ACK of the host's first frame, never before it.
                    if (commandLink && !poweredUp)
                    {
                        poweredUp = true;
                        lock (m_lock)
                        {
                            SendEvent(V4Messages.POWER_UP_MSG, Body(w => w.Write(FIRMWARE_REVISION)));
                            SendStatus();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Close(link);
        }

        private void Handle(Socket link, byte id, byte seq, byte[] body)
        {
            if (Log != null)
            {
                Log.WriteLine("Received {0}, {1} bytes", V4Messages.GetMessageName(id), body.Length);
            }
            uint responseCode = 0;
            if (id == V4Messages.LOAD_EMBEDDED_DATABASE && body.Length == 0)
            {
                responseCode = (uint)ImagerErrors.DATABASE_LOAD_ERROR;
            }
            Send(link, V4Messages.ACKNOWLEDGE_MSG, Body(w =>
            {
                w.Write(id);
                w.Write(seq);
                w.Write((uint)0);       // encoder rate
                w.Write(responseCode);
                w.Write(m_pages);       // encoder count
            }));

            lock (m_lock)
            {
                try
                {
                    Act(id, body);
                }
                catch (Exception)
                {
                    // A body the board cannot read changes nothing; the frame is acknowledged.
                }
            }
        }

        private void Act(byte id, byte[] body)
        {
            switch (id)
            {
                case V4Messages.REQUEST_KEEP_ALIVE:
                case V4Messages.REQUEST_STATUS:
                    SendStatus();
                    break;
                case V4Messages.REPORT_IO_STATES:
                    SendEvent(V4Messages.IO_STATES, Body(w =>
                    {
                        w.Write((byte)NUM_INPUTS);
                        w.Write((byte)NUM_OUTPUTS);
                        for (int i = 0; i < NUM_INPUTS; i++)
                        {
                            w.Write((byte)((m_inputs >> i) & 1));
                        }
                        for (int i = 0; i < NUM_OUTPUTS; i++)
                        {
                            w.Write((byte)((m_outputs >> i) & 1));
                        }
                    }));
                    break;
                case V4Messages.SET_OUTPUT_CHANNEL:
                    if (body[1] != 0)
                    {
                        m_outputs |= 1u << body[0];
                    }
                    else
                    {
                        m_outputs &= ~(1u << body[0]);
                    }
                    break;
                case V4Messages.STACK_LIGHT_CONTROL:
                    if (body[0] < m_stackLights.Length)
                    {
                        m_stackLights[body[0]] = body[1];
                    }
                    break;
                case V4Messages.GET_PEN_IDS:
                    SendEvent(V4Messages.PEN_IDS, Body(w =>
                    {
                        w.Write((uint)4);
                        for (int i = 0; i < 4; i++)
                        {
                            w.Write((uint)0x280800);
                            w.Write((uint)0);
                        }
                    }));
                    break;
                case V4Messages.STORE_PRINT_JOB:
                    {
                        // A job record starts with schema u32, a 14-byte file name and a 64-byte job name.
                        BrarimexBinaryReader r = new BrarimexBinaryReader(new MemoryStream(body), true);
                        r.ReadUInt32();
                        StoredJob job = new StoredJob();
                        job.fileName = r.ReadAscii(14, true);
                        job.jobName = r.ReadAscii(64, true);
                        job.size = (uint)body.Length;
                        m_jobs.RemoveAll(j => j.fileName == job.fileName);
                        m_jobs.Add(job);
                        break;
                    }
                case V4Messages.WRITE_FPGA_REGISTER:
                    {
                        BrarimexBinaryReader r = new BrarimexBinaryReader(new MemoryStream(body), true);
                        uint address = r.ReadUInt32();
                        m_fpgaRegisters[address] = r.ReadUInt32();
                        break;
                    }
                case V4Messages.READ_FPGA_REGISTER:
                    {
                        // A register never written reads as zero.
                        uint address = new BrarimexBinaryReader(new MemoryStream(body), true).ReadUInt32();
                        uint value;
                        m_fpgaRegisters.TryGetValue(address, out value);
                        SendEvent(V4Messages.READ_FPGA_DATA_FOR_HOST, Body(w => { w.Write(address); w.Write(value); }));
                        break;
                    }
                case V4Messages.DELETE_PRINT_JOB:
                    {
                        string fileName = new BinaryReader(new MemoryStream(body)).ReadString();
                        m_jobs.RemoveAll(j => j.fileName == fileName);
                        break;
                    }
                case V4Messages.LIST_PRINT_JOBS:
                    SendEvent(V4Messages.PRINT_JOBS_LIST, Body(w =>
                    {
                        w.Write((byte)m_jobs.Count);
                        foreach (StoredJob job in m_jobs)
                        {
                            w.WriteAsciiFixedLength(job.fileName, 14, '\0', false);
                            w.Write(job.size);
                            w.WriteAsciiFixedLength(job.jobName, 64, '\0', false);
                        }
                    }));
                    break;
                case V4Messages.SET_RTC:
                    m_clockOffset = 0;
                    m_clockOffset = new BrarimexBinaryReader(new MemoryStream(body), true).ReadUInt32() - (long)Now();
                    break;
                case V4Messages.TEST_PURGE:
                    m_lastPurge = Now();
                    SendEvent(V4Messages.PURGE_DONE, new byte[0]);
                    break;
                case V4Messages.START_PRINT:
                case V4Messages.LOAD_XML_JOB:
                    {
                        string fileName = "";
                        if (id == V4Messages.START_PRINT && body.Length >= 14)
                        {
                            fileName = new BrarimexBinaryReader(new MemoryStream(body), true).ReadAscii(14, true);
                        }
                        StoredJob stored = m_jobs.Find(j => j.fileName == fileName);
                        m_jobName = stored.jobName ?? fileName;
                        m_jobStart = Now();
                        m_pages = 0;
                        if (m_readyTimer != null)
                        {
                            m_readyTimer.Dispose();
                        }
                        m_readyTimer = new Timer(ReadyToPrint, null, ReadyDelay, Timeout.Infinite);
                        break;
                    }
                case V4Messages.ENABLE_PRINTING:
                    if (m_state == ImagerState.ReadyToPrint)
                    {
                        m_state = ImagerState.Printing;
                        SendStatus();
                    }
                    break;
                case V4Messages.STOP_PRINTING:
                case V4Messages.CLEAR_PRINTING_SYSTEM:
                    if (m_readyTimer != null)
                    {
                        m_readyTimer.Dispose();
                        m_readyTimer = null;
                    }
                    m_state = ImagerState.Idle;
                    m_jobStart = 0;
                    SendStatus();
                    break;
            }
        }

        private void ReadyToPrint(object unused)
        {
            lock (m_lock)
            {
                if (m_running && m_readyTimer != null)
                {
                    m_state = ImagerState.ReadyToPrint;
                    SendEvent(V4Messages.READY_TO_PRINT, new byte[0]);
                    SendStatus();
                }
            }
        }

        private void PrintPage(object unused)
        {
            lock (m_lock)
            {
                if (m_state != ImagerState.Printing)
                {
                    return;
                }
                m_pages++;
                SendEvent(V4Messages.RASTER_BUFFER_READY_FOR_DATA, Body(w =>
                {
                    w.Write((byte)(m_pages % 2));   // buffer
                    w.Write((byte)1);               // buffers left
                    w.Write(m_pages);
                    for (int i = 0; i < 4; i++)
                    {
                        w.Write((uint)0);           // ink per pen
                    }
                    w.Write(m_pages);               // encoder count
                    w.Write(true);                  // page printed
                }));
            }
        }

        /// <summary>IMAGER_STATUS, laid out as V4Messages.ImagerStatus.Read reads it.</summary>
        private void SendStatus()
        {
            SendEvent(V4Messages.IMAGER_STATUS, Body(w =>
            {
                w.Write((uint)0);                   // schema
                w.WriteAsciiFixedLength(m_jobName, 64, '\0', false);
                w.Write(m_jobStart);
                w.Write(Now());
                w.Write((byte)m_state);
                w.Write(m_pages);
                w.Write((uint)0);                   // encoder rate
                w.Write(m_lastPurge);
                w.Write((uint)0);                   // warning
                w.Write((uint)0);                   // error
                for (int i = 0; i < 4; i++)
                {
                    w.Write((uint)0);               // spares
                }
                for (int pen = 0; pen < 4; pen++)
                {
                    w.Write((byte)1);               // enabled
                    w.Write((byte)0);               // ink low
                    w.Write((byte)0);               // ink error
                    w.Write((byte)0);               // test ok
                    w.Write((uint)0);               // pixels low
                    w.Write((uint)0);               // pixels high
                    w.Write((uint)300);             // good nozzles
                    w.Write((byte)0);               // driver responding
                    for (int i = 0; i < 4; i++)
                    {
                        w.Write((uint)0);
                    }
                }
                w.Write((byte)NUM_INPUTS);
                w.Write(m_inputs);
                w.Write((byte)NUM_OUTPUTS);
                w.Write(m_outputs);
                foreach (uint light in m_stackLights)
                {
                    w.Write(light);
                }
            }));
        }

        private void SendEvent(byte id, byte[] body)
        {
            Socket link = m_eventLink;
            if (link == null)
            {
                lock (m_lock)
                {
                    link = m_links.Count > 0 ? m_links[0] : null;
                }
            }
            if (link != null)
            {
                Send(link, id, body);
            }
        }

        /// <summary>Frames a message: header (ETX counted), body, footer.</summary>
        private void Send(Socket link, byte id, byte[] body)
        {
            lock (m_sendLock)
            {
                V4Messages.Header header = new V4Messages.Header();
                header.stx = 0x02;
                header.numBytesToFollow = (uint)(body.Length + 4);
                header.receiveSequenceNum = ++m_sequence;
                header.messageID = id;
                V4Messages.Footer footer = new V4Messages.Footer();
                footer.etx = 0x03;
                byte[] frame = Body(w =>
                {
                    header.Write(w);
                    w.Write(body, false);
                    footer.Write(w);
                });
                try
                {
                    link.Send(frame);
                }
                catch (Exception)
                {
                }
            }
        }

        private void Close(Socket link)
        {
            lock (m_lock)
            {
                m_links.Remove(link);
                if (m_eventLink == link)
                {
                    m_eventLink = null;
                }
            }
            try
            {
                link.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            link.Close();
        }

        private static byte[] ReadExact(Socket link, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = link.Receive(buffer, read, count - read, SocketFlags.None);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private static byte[] Body(Action<BrarimexBinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            BrarimexBinaryWriter writer = new BrarimexBinaryWriter(stream, true);
            write(writer);
            writer.Close();
            return stream.ToArray();
        }

        /// <summary>The board clock, epoch seconds; SET_RTC sets it.</summary>
        private uint Now()
        {
            return (uint)((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds + m_clockOffset);
        }
    }
}
