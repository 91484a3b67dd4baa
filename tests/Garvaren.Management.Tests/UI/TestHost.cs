using System;
using System.Drawing;
using System.IO;
using Brarimex.Utilities;
using Garvaren.Interface;

namespace Garvaren.Management.Tests.UI
{
    /// <summary>
    /// The part of the job-designer host the dialogs reach (GarvarenManager.Current and its GUI),
    /// set up once per test run beside the test's Garvaren.Management.dll.
    /// </summary>
    internal class TestHost : IGarvarenGUI
    {
        private static bool m_initialized;

        public static void EnsureInitialized()
        {
            if (m_initialized)
                return;
            // As in the host: the UI culture is set before the environment is first built, since
            // GarvarenEnvironment takes its FormatCulture from it.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            // Built through the core tests' host, which points the exe config at the tests' own
            // file first. A test that built it earlier under an invariant UI culture left it
            // without a format culture; it gets the one this host's culture gives.
            GarvarenEnvironment environment = Core.ManagementHost.Environment;
            if (environment.FormatCulture == null)
            {
                typeof(GarvarenEnvironment).GetField("m_formatCulture", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .SetValue(environment, new System.Globalization.CultureInfo("en-US"));
            }
            Directory.CreateDirectory(GarvarenEnvironment.Current.ConfigurationsPath);
            File.WriteAllText(GarvarenEnvironment.Current.GlobalVariableNamesPath,
                              "<VariableNames><StaticVariables/><DynamicVariables/></VariableNames>");
            using (new ModalBoxCloser())
            {
                new GarvarenManager().Initialize(new TestHost(), 0);
            }
            m_initialized = true;
        }

        public string GetCurrentJobName() { return ""; }
        public void GetJobInfo(string jobPath, ref int verticalResolution, ref int horizontalResolution, ref double jobWidth, ref int printDensity) { }
        public string GetJobDatabaseInfo(string jobPath, ref bool UsesDatabase) { return ""; }
        public void SaveAlphaCodesBinFile(string alphaCodesFile) { }
        public string GetResourceName() { return "en-US"; }
        public ISerializer GetJobPropertiesToExport() { return new LorneZo.Jobs.JobProperties(); }
        public bool CreateDatabaseForExport(string databaseFile, string schemaFile, string destDatabasePath, int startRecordNumber, int endRecordNumber) { return false; }
        public bool IsEmbeddedMode() { return false; }
        public string ProductName { get { return "GARVAREN"; } }
        public string CeProductName { get { return "GARVAREN Director"; } }
        public string CeInstallFolder { get { return ""; } }
        public string CeRootFolder { get { return ""; } }
        public string CeStorageFolder { get { return ""; } }
        public Bitmap SplashScreen2 { get { return null; } }
    }
}
