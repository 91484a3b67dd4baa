using System.IO;
using System.Xml;
using Garvaren.Interface;
using Garvaren.Management;
using Xunit;

namespace Garvaren.Management.Tests.Core
{
    public class PreviewConnectionTests
    {
        // A config file the configuration system refuses is replaced, and the new one still holds
        // all three values the next start restores the preview connection from.
        [Fact]
        public void SaveOverARefusedConfigKeepsWhatTheRestoreNeeds()
        {
            GarvarenEnvironment environment = ManagementHost.Environment;
            string kept = File.ReadAllText(ManagementHost.ConfigFile);
            File.WriteAllText(ManagementHost.ConfigFile, "<configuration><appSettings><bogus /></appSettings></configuration>");
            try
            {
                GarvarenEnvironment.SavePreviewDBConnection("Data Source=codes.accdb", "Codes", DB_Type.Access);

                XmlDocument config = new XmlDocument();
                config.Load(ManagementHost.ConfigFile);
                Assert.Equal("Data Source=codes.accdb", config.SelectSingleNode("//connectionStrings/add[@name='LastUsed']/@connectionString").Value);
                Assert.Equal("Codes", config.SelectSingleNode("//appSettings/add[@key='LastUsedTable']/@value").Value);
                Assert.Equal("Access", config.SelectSingleNode("//appSettings/add[@key='LastUsedDBType']/@value").Value);
            }
            finally
            {
                // Later starts find no preview connection to restore.
                File.WriteAllText(ManagementHost.ConfigFile, kept);
            }
        }
    }
}
