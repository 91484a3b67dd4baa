// Start of the Director, the controller runtime (006 LorneZo). It creates the real classes in the
// order the code needs, fires StartControllerEvent and runs the message loop.
// Usage: Director.exe [root]. The root folder holds Configurations\, Jobs\, Firmware\ and Bin\; it
// defaults to the program's folder. TipsController finds its root as the parent of the folder that
// holds LorneZo.dll, so the program runs itself from <root>\Bin\, copying its files there first.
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
        public static int Main(string[] args)
        {
            string programFolder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\');
            string root = Path.GetFullPath(args.Length > 0 ? args[0] : programFolder).TrimEnd('/', '\\');
            string bin = Path.Combine(root, "Bin");
            if (!string.Equals(programFolder, bin, StringComparison.OrdinalIgnoreCase))
            {
                Directory.CreateDirectory(bin);
                foreach (string file in Directory.GetFiles(programFolder))
                {
                    File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
                }
                AppDomain director = AppDomain.CreateDomain("Director", null, new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, "Director.exe.config") });
                // Ctrl+C ends the message loop in the Director's domain.
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; director.DoCallBack(Application.Exit); };
                return director.ExecuteAssembly(Path.Combine(bin, Path.GetFileName(typeof(Program).Assembly.Location)), new[] { root });
            }

            Start();
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; Application.Exit(); };
            }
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
