/*
 * Checks how Imager talks to a local ImagerBoard. Each test starts a board with its own number,
 * connects an Imager with that number, and judges the result by collected events or by the board's
 * log. Connect subscribes one sink object to seven Imager event types, and each event is appended
 * to m_events under a lock. Events<T> filters a copy of that list, and WaitFor polls a condition
 * for up to 10 s. Dispose unsubscribes the sink, disconnects the Imager and stops the board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brarimex.Messaging;
using Stubs;
using V4Communications;
using Xunit;

namespace V4Communications.Tests
{
    /// <summary>
    /// Imager against the imager board stand-in on 127.0.0.1; each test uses its own board number
    /// (emulator ports 20000+2(n-1), 20001+2(n-1)).
    /// </summary>
    public class ImagerTests : IDisposable
    {
        /// <summary>
        /// Handlers may append from other threads while the test reads, so every access locks the
        /// list.
        /// </summary>
        private readonly List<object> m_events = new List<object>();
        /// <summary>
        /// Serves as the subscriber identity for every handler, so Dispose can drop them all with
        /// one call.
        /// </summary>
        private readonly object m_sink = new object();
        private ImagerBoard m_board;
        private Imager m_imager;

        private Imager Connect(int number)
        {
            m_board = new ImagerBoard(number);
            m_board.ReadyDelay = 300;
            m_board.PagePeriod = 100;
            m_board.Start();
            m_imager = new Imager("Imager" + number, number);
            m_imager.KeepAlivePeriod = 200;
            foreach (Type type in new[] { typeof(Imager.ConnectedEvent), typeof(Imager.PowerUpEvent), typeof(Imager.ImagerStatusEvent),
                typeof(Imager.ReadyToPrintEvent), typeof(Imager.ReceivedAckEvent), typeof(Imager.DisconnectedEvent), typeof(Imager.ReadFpgaDataForHostEvent) })
            {
                // Subscribes before Connect so that events posted while connecting are caught.
                EventManager.Subscribe(m_imager.Id, type, m_sink, e => { lock (m_events) m_events.Add(e); });
            }
            Assert.True(m_imager.Connect("127.0.0.1", true));
            return m_imager;
        }

        private List<T> Events<T>()
        {
            lock (m_events)
            {
                // Returns a copy, so the caller can count and index it after the lock is released.
                return m_events.OfType<T>().ToList();
            }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            // Returns true as soon as the condition holds. It returns false only when a check
            // fails after the deadline, with 50 ms between checks.
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            EventManager.UnSubscribeAll(m_sink);
            EventManager.Unregister(m_sink);
            // Both may be null: Connect can throw partway, and LostBoardFiresDisconnected clears
            // m_board itself.
            if (m_imager != null)
            {
                m_imager.Disconnect();
            }
            if (m_board != null)
            {
                m_board.Stop();
            }
        }

        [Fact]
        public void ConnectedImagerStartsAPrintJobOnTheBoard()
        {
            Imager imager = Connect(41);
            // Connected is posted by the connecting thread, and may be handled after the board's first status.
            Assert.True(WaitFor(() => Events<Imager.ImagerStatusEvent>().Count > 0 && Events<Imager.ConnectedEvent>().Count > 0));
            // Waiting for a count above zero could hide a duplicate; Single demands exactly one
            // ConnectedEvent.
            Assert.Single(Events<Imager.ConnectedEvent>());
            Assert.Equal(JetEngineHardwareType.V4Hardware, Imager.GetHardwareType(imager.VersionNumber));

            imager.SendStartPrintWithFilename("JOB1");
            // ReadyToPrint must come exactly once, and by then the status must carry the job name.
            Assert.True(WaitFor(() => Events<Imager.ReadyToPrintEvent>().Count == 1));
            Assert.Equal("JOB1", imager.Status.JobName);
        }

        [Fact]
        public void SetRtcGoesOutUnderSetRtc()
        {
            Imager imager = Connect(43);
            StringWriter log = new StringWriter();
            m_board.Log = TextWriter.Synchronized(log);

            imager.SendSetRtc(1000000000);

            // Judged by the board's own log, which shows which message id the board received.
            Assert.True(WaitFor(() => log.ToString().Contains("Received SET_RTC")));
        }

        [Fact]
        public void FontRecordGoesOutUnderStoreInternalRipFont()
        {
            Imager imager = Connect(46);
            StringWriter log = new StringWriter();
            m_board.Log = TextWriter.Synchronized(log);

            imager.SendStoreInternalRipFont(new V4Messages.FontRecord { uiSchemaRevision = 1, ucFilename = "ARIAL" });

            // Revision (4 bytes), then the name with its length prefix padded out to 15 bytes.
            Assert.True(WaitFor(() => log.ToString().Contains("Received Unknown message 0x79, 19 bytes")));
        }

        [Fact]
        public void FpgaReadIsAnsweredAndTheNextMessageGoesOutWithoutWaitingOutTheReadTimeout()
        {
            Imager imager = Connect(47);
            StringWriter log = new StringWriter();
            m_board.Log = TextWriter.Synchronized(log);

            // Writes 0x1234 at 0x40, reads 0x40 back with 8000 as the read's wait, and queues
            // SET_RTC behind the read.
            imager.SendFpgaWriteCommand(0x40, 0x1234);
            imager.SendFpgaReadCommand(0x40, 8000);
            imager.SendSetRtc(1000000000);

            Assert.True(WaitFor(() => Events<Imager.ReadFpgaDataForHostEvent>().Count == 1));
            Assert.Equal(0x1234u, Events<Imager.ReadFpgaDataForHostEvent>()[0].fpgaData);
            // The answer ends the wait: SET_RTC follows within seconds, not after the 8 s timeout.
            DateTime answered = DateTime.UtcNow;
            Assert.True(WaitFor(() => log.ToString().Contains("Received SET_RTC")));
            Assert.True(DateTime.UtcNow - answered < TimeSpan.FromSeconds(3), "SET_RTC came after the read's timeout");
        }

        [Fact]
        public void OnlyTheDatabaseLoadAckReachesTheCallerWithItsResponseCode()
        {
            Imager imager = Connect(44);
            // GetTempFileName creates an empty file. The asserts expect it to be refused with
            // DATABASE_LOAD_ERROR and the 5-byte file to be accepted with code 0.
            string empty = Path.GetTempFileName();
            string database = Path.GetTempFileName();
            File.WriteAllBytes(database, new byte[] { 1, 2, 3, 4, 5 });
            try
            {
                imager.SendLoadEmbeddedDatabase(empty);
                imager.SendLoadEmbeddedDatabase(database);
                // Both loads are sent before waiting. acks[0] and acks[1] are then matched to the
                // loads in the order they were sent.
                Assert.True(WaitFor(() => Events<Imager.ReceivedAckEvent>().Count == 2));
            }
            finally
            {
                // Deletes the temp files even when the wait fails.
                File.Delete(empty);
                File.Delete(database);
            }

            List<Imager.ReceivedAckEvent> acks = Events<Imager.ReceivedAckEvent>();
            // Every ack reaching the subscriber must belong to LOAD_EMBEDDED_DATABASE.
            Assert.All(acks, a => Assert.Equal(V4Messages.LOAD_EMBEDDED_DATABASE, a.messageID));
            Assert.Equal((uint)ImagerErrors.DATABASE_LOAD_ERROR, acks[0].responseCode);
            Assert.Equal(0u, acks[1].responseCode);
        }

        [Fact]
        public void LostBoardFiresDisconnected()
        {
            Imager imager = Connect(45);
            // PowerUp shows the link is fully up before the board goes away.
            Assert.True(WaitFor(() => Events<Imager.PowerUpEvent>().Count == 1));

            m_board.Stop();
            // Cleared so that Dispose does not stop the board a second time.
            m_board = null;

            Assert.True(WaitFor(() => Events<Imager.DisconnectedEvent>().Count > 0));
        }
    }
}
