using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Garvaren.Management;

namespace Garvaren.Management.Tests.Core
{
    /// <summary>
    /// What the job-designer host gives the plug-in: its program folder (the one holding
    /// Garvaren.Management.dll) and its exe config file. The test host is the xunit runner, so its
    /// config is pointed at a file of the tests' own before the environment first reads it
    /// (Mono takes it from the domain's setup, .NET from APP_CONFIG_FILE). As under Initialize, the
    /// environment is made with the host's UI culture (en-US) in force.
    /// </summary>
    internal static class ManagementHost
    {
        public static readonly string ConfigFile;

        static ManagementHost()
        {
            ConfigFile = Path.Combine(Path.GetDirectoryName(typeof(GarvarenEnvironment).Assembly.Location), "GarvarenHost.config");
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", ConfigFile);
            PropertyInfo setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance);
            if (setup != null)
                ((AppDomainSetup)setup.GetValue(AppDomain.CurrentDomain)).ConfigurationFile = ConfigFile;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            GarvarenEnvironment.CreateInstance();
        }

        public static GarvarenEnvironment Environment
        {
            get { return GarvarenEnvironment.Current; }
        }

        /// <summary>
        /// A new empty folder under the system temp folder, ending in a separator.
        /// </summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8)) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
