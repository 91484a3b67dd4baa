// Start of the Director, the controller runtime (006 LorneZo). It creates the real classes in the
// order the code needs, fires StartControllerEvent and runs the message loop.
// TipsController takes as its root the parent of the folder that holds LorneZo.dll, so the build
// lays out a root: the program in Bin\, the shipped Configurations\ beside it (Jobs\, Firmware\ ...
// live there too).
using System;
using System.IO;
using System.Windows.Forms;
using Brarimex.Discovery;
using Brarimex.Messaging;
using Brarimex.Utilities;
using LorneZo.Configuration;
using LorneZo.DynamicData;
using LorneZo.Hardware;
using LorneZo.SimpleGarvaren;
using LorneZo.Utilities;

namespace Director
{
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            Start();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Application.Exit(); };
            Application.Run();
            Stop();
            return 0;
        }

        /// <summary>Creates the Director's singletons on the calling (UI) thread and starts the controller.</summary>
        public static void Start()
        {
            // The event bus's hidden window belongs to the first thread that touches it.
            bool eventBusReady = EventManager.IsInitialized;
            Logger.AddLog(LogType.Info, "Director", "Starting");
            string root = Path.GetDirectoryName(Path.GetDirectoryName(typeof(TipsController).Assembly.Location)) + "\\";
            OemSettings.CreateInstance(root + "Bin\\");
            InkTypes.CreateInstance(root + "Bin\\");
            ErrorManager.CreateInstance();
            DataLog.CreateInstance();
            TipsController.CreateInstance();
            TipsConfig configuration = TipsController.Current.Configuration;
            TipsController.Current.UpdateConfigForXP();

            DiscoveryManager.CreateInstance();
            DiscoveryManager.Current.AddHandler(new TipsDiscoveryHandler(TipsDiscoveryHandlerBasic.BelongTo.Director));
            DiscoveryManager.Current.AddHandler(new TipsDiscoveryHandlerBasic(TipsDiscoveryHandlerBasic.BelongTo.Director));

            ddSocketManager.CreateInstance(new ddConfig(configuration));
            SimpleGarvarenSocketManager.CreateInstance(new SimpleGarvarenConfig(configuration));
            ComPortManager.CreateInstance(configuration.LineConfigs);

            EventManager.FireEvent(Guid.Empty, new StartControllerEvent());
        }

        /// <summary>Shuts each singleton down.</summary>
        public static void Stop()
        {
            TipsController.Current.Shutdown();
            ComPortManager.Shutdown();
            SimpleGarvarenSocketManager.Current.Shutdown();
            ddSocketManager.Current.Shutdown();
            DiscoveryManager.Current.Shutdown();
            ErrorManager.Current.Shutdown();
        }
    }
}
