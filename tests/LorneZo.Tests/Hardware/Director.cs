using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brarimex.Messaging;
using LorneZo.Configuration;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;
using Stubs;

namespace LorneZo.Tests.Hardware
{
    /// <summary>
    /// The Director started once per test run by its start program (Director.Program.Start), from
    /// its shipped root folder (Director/root: line 1's print controller at 127.0.0.1, useEmulator),
    /// with the imager stand-in as that controller. TipsController takes as its root the parent of
    /// the folder LorneZo.dll sits in: here the test output folder, so the root is the folder above
    /// it (e.g. bin\ for bin\Release\). Configurations\, Jobs\, Firmware\ and Storage Card\ are laid
    /// out there afresh on each run. The servers listen on their real ports (DD 5136.., SimpleGarvaren
    /// 5200, discovery 4625/4627).
    /// </summary>
    public static class Director
    {
        private static readonly object m_lock = new object();

        public const string EarlierRecord = "Recorded by an earlier run";

        private static ModalBoxes m_lingeringBoxes;

        public static string Root { get; private set; }
        public static ImagerBoard Board { get; private set; }
        public static StringWriter BoardLog { get; private set; }
        public static LineController Line { get; private set; }

        public static void Start()
        {
            lock (m_lock)
            {
                if (Line != null)
                    return;

                // The Director's own threads show boxes too (e.g. InkTypes on every imager
                // configuration); a box left open for a second is closed.
                m_lingeringBoxes = new ModalBoxes(500);

                Root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(TipsController).Assembly.Location)) + "\\";
                foreach (string folder in new[] { "Configurations", "Jobs", "Firmware", "Storage Card" })
                {
                    if (Directory.Exists(Root + folder))
                        Directory.Delete(Root + folder, true);
                }
                // The shipped root folder, Director/root in the repository.
                Directory.CreateDirectory(Root + "Configurations");
                foreach (string file in Directory.GetFiles(Path.GetFullPath(Path.Combine(Root, "..", "..", "..", "Director", "root", "Configurations"))))
                    File.Copy(file, Root + "Configurations\\" + Path.GetFileName(file));

                BoardLog = new StringWriter();
                Board = new ImagerBoard(1) { Log = TextWriter.Synchronized(BoardLog) };
                Board.Start();

                // The operations log an earlier run left where line 1 keeps it (the OEM settings,
                // which name its folder, show a box: their encrypted file is missing).
                ModalBoxes.Run(() => OemSettings.CreateInstance(Root + "Bin\\"));
                OperationsLog earlier = new OperationsLog();
                earlier.AddRecrod(DateTime.Now, "Line 1", EarlierRecord, ErrorAction.SysCleared, "");
                earlier.Save(Root + "Storage Card\\" + OemSettings.Current.StorageRootFolder + "Logs\\Line1.OperationsLog.xml");

                ModalBoxes.Run(global::Director.Program.Start);
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => global::Director.Program.Stop();
                WaitFor(() => TipsController.Current.DDProcessor != null, 10000);
                Line = TipsController.Current.LineControllers[0];
                // Once connected, a Director thread sends the board its configuration and shows the
                // ink types box on the way; the board gets the ink database only after that box is
                // closed. Tests show boxes on their own thread, and Mono's X11 driver has one caret
                // for all threads: two boxes up on two threads at once can crash the process (BadGC).
                WaitFor(() => BoardLog.ToString().Contains("Received LOAD_INK_DATABASE"), 30000);
            }
        }

        /// <summary>
        /// A job folder as the job designer leaves it: Jobs\OnBoard RIP\name\name_1.ijs (schema 3,
        /// big-endian, in the first 4 bytes) and JobProperties.xml.
        /// </summary>
        public static void MakeJob(string name, int verticalResolution)
        {
            string folder = TipsController.Current.JobsPath + "OnBoard RIP\\" + name + "\\";
            Directory.CreateDirectory(folder);
            byte[] ijs = new byte[128];
            ijs[3] = 3;
            File.WriteAllBytes(folder + name + "_1.ijs", ijs);
            new JobProperties { VerticalResolution = verticalResolution }.Save(folder + "JobProperties.xml");
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Runs the action and returns the first event T that matches within the time, or null. It
        /// listens from before the action, so an event the action causes at once is not missed.
        /// </summary>
        public static T Next<T>(Action action, Func<T, bool> match, int milliseconds) where T : class
        {
            T found = null;
            object listener = new object();
            using (ManualResetEvent seen = new ManualResetEvent(false))
            {
                EventManager.Register(listener);
                EventManager.Subscribe(Guid.Empty, typeof(T), listener, e =>
                {
                    if (match((T)e) && Interlocked.CompareExchange(ref found, (T)e, null) == null)
                        seen.Set();
                });
                try
                {
                    action();
                    return seen.WaitOne(milliseconds) ? found : null;
                }
                finally
                {
                    EventManager.UnSubscribeAll(listener);
                    EventManager.Unregister(listener);
                }
            }
        }

        public static bool WaitForLineState(ControllerState state, int milliseconds)
        {
            return WaitFor(() => Line.LineMonitor.CurrentStatus.State == state, milliseconds);
        }
    }
}
