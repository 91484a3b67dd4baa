using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using Brarimex.Messaging;
using Garvaren.Interface;
using Garvaren.Management.Tests.Core;
using Garvaren.Management.Tests.UI;
using GarvarenHost;
using LorneZo.Configuration;
using LorneZo.Hardware;
using LorneZo.Utilities;
using Xunit;

namespace Garvaren.Management.Tests.Host
{
    public class HostStartTests
    {
        /// <summary>
        /// The example host's start (Initialize, CreateView), then a refresh: the setup view sends
        /// FIND_DEVICES to the discovery address of the host's config (127.0.0.1), a Director
        /// answers, its configuration is downloaded from the controller file service and its line
        /// is selected. The Director here is its discovery handler over a controller root; the file
        /// service stand-in serves this machine's file system as the controller's serves its own
        /// (both on their fixed ports; no other Director may run meanwhile).
        /// </summary>
        [Fact]
        public void StartFindsTheDirectorOnLoopbackAndSelectsItsLine()
        {
            TestHost.EnsureInitialized();
            Guid directorId = Guid.NewGuid();
            string root = ManagementHost.NewFolder("HostDirector");
            // The folder name GarvarenEnvironment.GetDirectorConfigPath asks for.
            string configurations = Path.Combine(root, "configurations");
            Directory.CreateDirectory(configurations);
            File.WriteAllText(Path.Combine(configurations, "TIPSConfiguration.xml"), "<configuration><guid>" + directorId +
                              "</guid><name>Loopback Director</name><ipAddress>127.0.0.1</ipAddress></configuration>");
            File.WriteAllText(Path.Combine(configurations, "Line1.xml"), "<configuration><devices><device><_type>" + typeof(LineConfig).FullName +
                              "</_type><guid>" + Guid.NewGuid() + "</guid><name>Line 7</name></device></devices></configuration>");

            // The Director-role handler answers with TipsController.Current's root and
            // configuration: that state alone is set up, without starting the Director's lines.
            OemSettings.CreateDefaultInstance();
            TipsConfig directorConfig = new TipsConfig();
            directorConfig.Load(Path.Combine(configurations, "TIPSConfiguration.xml"));
            TipsController director = (TipsController)FormatterServices.GetUninitializedObject(typeof(TipsController));
            typeof(TipsController).GetField("m_rootFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(director, root);
            typeof(TipsController).GetField("m_configuration", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(director, directorConfig);
            FieldInfo current = typeof(TipsController).GetField("m_tipsController", BindingFlags.NonPublic | BindingFlags.Static);
            object earlier = current.GetValue(null);
            current.SetValue(null, director);

            string keptConfig = File.ReadAllText(ManagementHost.ConfigFile);
            XmlDocument config = new XmlDocument();
            config.LoadXml(keptConfig);
            XmlElement appSettings = (XmlElement)config.SelectSingleNode("/configuration/appSettings") ??
                                     (XmlElement)config.DocumentElement.AppendChild(config.CreateElement("appSettings"));
            XmlElement setting = config.CreateElement("add");
            setting.SetAttribute("key", TipsDiscoveryHandler.DiscoveryAddressSetting);
            setting.SetAttribute("value", "127.0.0.1");
            appSettings.AppendChild(setting);
            config.Save(ManagementHost.ConfigFile);

            TipsDiscoveryHandler directorDiscovery = new TipsDiscoveryHandler(TipsDiscoveryHandlerBasic.BelongTo.Director);
            FtpSocketServer.FileService fileService = new FtpSocketServer.FileService("/", 8980, true);
            HostForm host = new HostForm();
            try
            {
                directorDiscovery.Startup();
                using (new ModalBoxCloser())
                {
                    host.Start();
                    host.Show();
                    EventManager.FireEvent(Guid.Empty, new RefreshLineConfigListEvent());
                    Stopwatch waited = Stopwatch.StartNew();
                    while (host.Manager.GetSelectedLineConfig() == null && waited.ElapsedMilliseconds < 15000)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }
                }

                LineConfig selected = host.Manager.GetSelectedLineConfig() as LineConfig;
                Assert.NotNull(selected);
                Assert.Equal("Line 7", selected.Name);
                Assert.True(File.Exists(Path.Combine(GarvarenEnvironment.Current.ConfigurationsPath, directorId.ToString(), "Line1.xml")));
            }
            finally
            {
                host.Close();
                fileService.Shutdown();
                directorDiscovery.Shutdown();
                current.SetValue(null, earlier);
                File.WriteAllText(ManagementHost.ConfigFile, keptConfig);
                Directory.Delete(root, true);
                if (Directory.Exists(GarvarenEnvironment.Current.ConfigurationsPath + directorId))
                    Directory.Delete(GarvarenEnvironment.Current.ConfigurationsPath + directorId, true);
            }
        }
    }
}
