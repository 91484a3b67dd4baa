/*
 * Lets the user pick a stored line configuration of a discovered controller, shows its details,
 * and runs job, backup, restore, locate, log, configuration and software-update operations against
 * it. A background thread waits for discovery requests. When a device is found, its configurations
 * are downloaded into a folder under ConfigurationsPath and the drop-down is rebuilt from those
 * folders on disk. Choosing an entry loads m_selectedGarvarenCEUI, m_selectedLine and
 * m_selectedDevice, and every button handler reads this shared state. UpdateUI copies that state
 * into the read-only boxes and shows or hides the buttons that need a live connection. It runs
 * again after most operations and on connect and disconnect events for the selected controller.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using LorneZo;
using LorneZo.Configuration;
using LorneZo.Jobs;
using LorneZo.Utilities;
using Garvaren.Management.Properties;

using Brarimex.Communications;
using Brarimex.Discovery;
using static Brarimex.Discovery.DiscoveryMessages;
using Brarimex.IO;
using Brarimex.Messaging;
using Brarimex.Utilities;

using Garvaren.Interface;
using Garvaren.Interface.Enums;


namespace Garvaren.Management.UI
{
    public partial class SetupForm : Form
	{
        /// <summary>
        /// One drop-down entry, made of a line config file and the controller folder it was found
        /// in. Only DisplayValue is shown. The two Guids identify the entry again after the list is
        /// rebuilt, and LineConfigFilePath is loaded when the entry is chosen.
        /// </summary>
        private class ConfigurationItem
        {
            public string GarvarenName { get; private set; }
            public Guid GarvarenId { get; private set; }
            public string LineConfigFilePath { get; private set; }
            public Guid LineId { get; private set; }
            public string DisplayValue
            { get { return string.Format("{0}:  {1}", this.GarvarenName, m_lineName); } }

            /// <summary>
            /// Read only by DisplayValue; the line number is stored beside it but not shown.
            /// </summary>
            private string m_lineName;
            private int m_lineNumber;

            /// <summary>
            /// All six values come from the controller file and the line file read in
            /// FillConfigurationsFromLocalStorage. The folder name is not one of them.
            /// </summary>
            public ConfigurationItem(string garvarenName, Guid garvarenId, string lineConfigFilePath,
                                     string lineName, int lineNumber, Guid lineId)
            {
                 this.GarvarenName = garvarenName;
                 this.GarvarenId = garvarenId;
                 LineConfigFilePath = lineConfigFilePath;
                 m_lineName = lineName;
                 m_lineNumber = lineNumber;
                 LineId = lineId;
            }
        }

        /// <summary>
        /// Null until an entry is selected. It is reset to null each time the list is rebuilt and
        /// each time the selection changes, before the new line file is loaded.
        /// </summary>
        public LineConfig SelectedLine
        { get { return m_selectedLine; } }

        /// <summary>
        /// Controller config of the selected entry. It is null when nothing is selected or when
        /// that controller folder has no TIPSConfiguration.xml. Most handlers test it before using
        /// the IP address or name.
        /// </summary>
        public TipsConfig SelectedGarvarenCEUI
        { get { return m_selectedGarvarenCEUI; } }

        /// <summary>
        /// Win32 lookup of a top-level window. u_Director_Click passes a null class name, so only
        /// the window caption is matched. The result is IntPtr.Zero when no window matches.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Milliseconds the discovery thread waits for the first device reply after each Discover
        /// call before it fires DiscoveryTimeoutEvent.
        /// </summary>
        private const int DISCOVER_TIMEOUT = 5000;

        /// <summary>
        /// Data source of u_configurationList. FillConfigurationsFromLocalStorage empties and
        /// refills it, and mnuDelete_Click removes entries from it. Because it is a BindingList,
        /// the combo box shows those removals at once.
        /// </summary>
        private BindingList<ConfigurationItem> m_lineConfigs;
        private LineConfig m_selectedLine;
        private TipsConfig m_selectedGarvarenCEUI;
        /// <summary>
        /// Device.xml contents for the selected controller. It supplies the platform for the OS box
        /// and for software updates. Every non-null selection overwrites it, and it is null when
        /// that folder has no Device.xml.
        /// </summary>
        private EthernetDevice m_selectedDevice;

        private string _garvarenDirectorPath = "";

        /// <summary>
        /// Set by FoundTIPSDevice so the discovery thread stops waiting for a reply; the thread
        /// resets it at the start of each round.
        /// </summary>
        private AutoResetEvent m_foundDeviceEvent;
        /// <summary>
        /// Each Set asks the discovery thread for one round. Being auto-reset, several Sets made
        /// during one round add up to at most one more round.
        /// </summary>
        private AutoResetEvent m_discoverEvent;
        /// <summary>
        /// A manual-reset event, so once set it stays signalled and the thread sees it on every
        /// later wait.
        /// </summary>
        private ManualResetEvent m_killDiscoveryThreadEvent;
        /// <summary>
        /// Started in SetupForm_Load and stopped in SetupForm_FormClosing.
        /// </summary>
        private System.Threading.Thread m_discoveryThread;

        /// <summary>
        /// Only builds the controls and empty state. Event subscriptions, discovery handlers and
        /// the thread are set up in SetupForm_Load, so RefreshLineConfigList needs Load to have
        /// run, because it signals m_discoverEvent, which is created there.
        /// </summary>
        public SetupForm()
		{
			InitializeComponent();

            m_lineConfigs = new BindingList<ConfigurationItem>();
            m_selectedLine = null;
            m_selectedGarvarenCEUI = null;
            m_selectedDevice = null;

        }

        private void SetupForm_Load(object sender, System.EventArgs e)
		{
            // In the designer none of this runs, so no subscriptions are made and no discovery
            // thread starts.
            if (!this.DesignMode)
            {
                // The form is registered before it subscribes, and u_linePicture is registered the
                // same way before it subscribes to SelectedLineChangedEvent.
                // u_configurationList_SelectedIndexChanged fires that event. Every subscription
                // passes Guid.Empty as its first argument.
                EventManager.Register(this);
                EventManager.Subscribe(System.Guid.Empty, typeof(DiscoveredNewDeviceEvent),
                                            this, OnDiscoveredNewDevice);
                EventManager.Subscribe(System.Guid.Empty, typeof(RefreshLineConfigListEvent),
                                            this, OnRefreshLineConfigList);
                EventManager.Subscribe(System.Guid.Empty, typeof(ClientConnectedEvent),
                                            this, OnClientConnected);
                EventManager.Subscribe(System.Guid.Empty, typeof(ClientDisconnectedEvent),
                                    this, OnClientDisconnected);
                EventManager.Subscribe(System.Guid.Empty, typeof(DiscoveryTimeoutEvent),
                    this, OnDiscoveryTimeout);
                EventManager.Register(this.u_linePicture);
                EventManager.Subscribe(System.Guid.Empty, typeof(SelectedLineChangedEvent), this.u_linePicture, this.u_linePicture.OnSelectedLineChanged);


                
                // Two handlers are added. OnDiscoveredNewDevice acts only on devices whose
                // HandlerType is the full type name of TipsDiscoveryHandler, so devices reported
                // through the basic handler start no download.
                DiscoveryManager.Current.AddHandler(new TipsDiscoveryHandler());
                DiscoveryManager.Current.AddHandler(new TipsDiscoveryHandlerBasic(TipsDiscoveryHandlerBasic.BelongTo.Producer));

                m_foundDeviceEvent = new AutoResetEvent(false);
                m_discoverEvent = new  AutoResetEvent(false);
                m_killDiscoveryThreadEvent = new ManualResetEvent(false);
                // The thread waits on m_killDiscoveryThreadEvent and m_discoverEvent, so both must
                // exist before Start. It runs as a background thread, so it does not keep the
                // process alive on its own.
                m_discoveryThread = new System.Threading.Thread(this.DiscoveryThread);
                m_discoveryThread.Name = "GARVAREN Producer DiscoveryThread";
                m_discoveryThread.IsBackground = true;
                m_discoveryThread.Start();

                // The Director button is both shown and enabled only in embedded mode, and both
                // are cleared otherwise.
                u_Director.Visible = u_Director.Enabled = GarvarenManager.Current.GarvarenGUI.IsEmbeddedMode();
            }
        }

        /// <summary>
        /// Events of other types, and devices found by other handlers, are ignored. The handler
        /// check compares strings holding full type names.
        /// </summary>
        private void OnDiscoveredNewDevice(object eventData)
        {
            if (eventData is DiscoveredNewDeviceEvent)
            {
                EthernetDevice device = ((DiscoveredNewDeviceEvent)eventData).Device;
                if (device.HandlerType == typeof(TipsDiscoveryHandler).ToString())
                {
                    FoundTIPSDevice(device);
                }
            }
        }

        private void OnRefreshLineConfigList(object eventData)
        {
            RefreshLineConfigList();
        }

        /// <summary>
        /// Setting m_foundDeviceEvent first ends the discovery thread's wait for this round, so a
        /// reply that arrives in time does not also raise DiscoveryTimeoutEvent. The method then
        /// downloads the configurations, saves Device.xml into the same folder, rebuilds the
        /// drop-down from disk, and closes the splash screen. Each device found runs this again,
        /// including a full rebuild.
        /// </summary>
        private void FoundTIPSDevice(EthernetDevice device)
        {
            m_foundDeviceEvent.Set();

            string logMessage = string.Format("{0}\n{1}: {2}", Resources.IDS_FOUND_NEW_UI, Resources.IDS_IP_ADDRESS, device.IPAddress.ToString());
            EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", logMessage));

            // The status text is the log message plus a downloading note. CloseForm at the end of
            // this method also ends the splash screen that RefreshLineConfigList opened.
            SplashScreen.SplashScreen.SetStatus(string.Format("{0}\n{1}", logMessage, Resources.IDS_DOWNLOADING_CONFIGURATION));
            SplashScreen.SplashScreen.ShowSplashScreen();

            // The download goes into local storage. The list is then rebuilt from that storage,
            // not from the device itself.
            GarvarenFileTransfer.Current.DownloadConfigurations(device.IPAddress.ToString(), device.DeviceId.ToString(), device.AppPath);
            // Saved after the download, so the folder holds both the configurations and Device.xml
            // before FillConfigurationsFromLocalStorage and the selection handler read it.
            SaveDeviceToFile(device);
            FillConfigurationsFromLocalStorage();

            SplashScreen.SplashScreen.CloseForm();
        }

        private void u_refresh_Click(object sender, EventArgs e)
        {
            RefreshLineConfigList();
        }

        /// <summary>
        /// Does not discover by itself. It logs, opens the splash screen and signals the discovery
        /// thread. The splash screen is closed later, either by FoundTIPSDevice when a controller
        /// answers or by OnDiscoveryTimeout when none does within DISCOVER_TIMEOUT.
        /// </summary>
        public void RefreshLineConfigList()
        {
            string logMessage = Resources.IDS_DISCOVERING_UI;
            EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", logMessage));

            SplashScreen.SplashScreen.SetStatus(logMessage);
            SplashScreen.SplashScreen.ShowSplashScreen();

            m_discoverEvent.Set();
        }


        /// <summary>
        /// Rebuilds the drop-down from disk. Each subfolder of ConfigurationsPath that holds a
        /// TIPSConfiguration.xml adds one entry for each Line*.xml file that contains a LineConfig
        /// device. Other folders and files are skipped. With no stored folders the list ends up
        /// empty, and UpdateUI clears the detail boxes.
        /// </summary>
        public void FillConfigurationsFromLocalStorage()
        {
            // The selection is captured before DataSource is cleared, because unbinding drops it.
            // The rebuilt items are new objects, so the old selection is found again by GarvarenId plus
            // LineId rather than by reference.
            ConfigurationItem selectedItem = (ConfigurationItem)u_configurationList.SelectedItem;
            this.Cursor = Cursors.WaitCursor;
            // Both selections are cleared before the rebuild. They are loaded again only through
            // the selection handler when an entry becomes selected.
            m_selectedGarvarenCEUI = null;
            m_selectedLine = null;

            u_configurationList.DataSource = null;
            m_lineConfigs.Clear();

            // Only direct subfolders are scanned, and each one is treated as one controller.
            string[] garvarenCEUIDirectories = System.IO.Directory.GetDirectories(GarvarenEnvironment.Current.ConfigurationsPath);
            for (int i = 0; i < garvarenCEUIDirectories.Length; i++)
            {
                TipsConfig GarvarenProducerConfig = LoadIPSCEConfiguration(garvarenCEUIDirectories[i]);

                if (GarvarenProducerConfig != null)
                {
                    // Matches files whose names start with Line and end in .xml, in this folder
                    // only and not in its subfolders. Entries are added in the order GetFiles
                    // returns them.
                    var lineConfigPaths = System.IO.Directory.GetFiles(garvarenCEUIDirectories[i], @"Line*.xml");
                    for (int j = 0; j < lineConfigPaths.Length; j++)
                    {
                        LineConfig lineConfig = LoadLineConfiguration(lineConfigPaths[j]);
                        if (lineConfig != null)
                        {
                            // Name and Guid come from the controller file, not from the folder
                            // name. The selection handler later looks the folder up by this Guid,
                            // so the two must agree.
                            ConfigurationItem item = new ConfigurationItem(GarvarenProducerConfig.Name, GarvarenProducerConfig.Guid,
                                lineConfigPaths[j], lineConfig.Name, lineConfig.LineNumber, lineConfig.Guid);
                            m_lineConfigs.Add(item);
                        }
                    }
                }
            }
            u_configurationList.DataSource = m_lineConfigs;
            // From here on the items show DisplayValue rather than their type name.
            u_configurationList.DisplayMember = "DisplayValue";

            // A remembered entry that no longer exists leaves whatever selection the combo box
            // chose by itself. The first entry is chosen explicitly only when nothing was selected
            // before the rebuild.
            if (selectedItem != null)
            {
                ConfigurationItem findItem = null;
                foreach (ConfigurationItem item in m_lineConfigs)
                {
                    // Matching on both Guids keeps the same line selected even if its display text
                    // changed with a new download.
                    if (item.GarvarenId == selectedItem.GarvarenId && item.LineId == selectedItem.LineId)
                    {
                        findItem = item;
                        break;
                    }
                }
                if (findItem != null)
                {
                    u_configurationList.SelectedItem = findItem;
                }
            }
            else if (u_configurationList.Items.Count > 0)
            {
                u_configurationList.SelectedItem = u_configurationList.Items[0];
            }
            // UpdateUI runs even when the list is empty, so the boxes and buttons reflect the
            // cleared selection.
            UpdateUI();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Returns null when the folder has no TIPSConfiguration.xml, which is how folders that are
        /// not controller folders are skipped. OemSettings.CreateDefaultInstance runs on every
        /// call, even when the file is missing.
        /// </summary>
        private TipsConfig LoadIPSCEConfiguration(string configFolder)
        {
            OemSettings.CreateDefaultInstance();

            TipsConfig garvarenConfig = null;
            // A backslash is added by hand, so both callers pass a folder path without a trailing
            // separator: a GetDirectories result, or ConfigurationsPath joined with a Guid.
            string garvarenSystemConfigFilePath = configFolder + @"\TIPSConfiguration.xml";
            if (System.IO.File.Exists(garvarenSystemConfigFilePath))
            {
                garvarenConfig = new TipsConfig();
                garvarenConfig.Load(garvarenSystemConfigFilePath);
            }
            return garvarenConfig;
        }

        /// <summary>
        /// Loads the whole system configuration and returns its first LineConfig device. It returns
        /// null when the file is missing or when the file holds no line device.
        /// </summary>
        private LineConfig LoadLineConfiguration(string lineConfigFilePath)
        {
            LineConfig lineConfiguration = null;
            if (System.IO.File.Exists(lineConfigFilePath))
            {
                SystemConfiguration config = new SystemConfiguration();
                config.Load(lineConfigFilePath);
                foreach (Device device in config.Devices)
                {
                    if (device is LineConfig)
                    {
                        lineConfiguration = (LineConfig)device;
                        break;
                    }
                }
            }
            return lineConfiguration;
        }

        /// <summary>
        /// Clears both selections first, so a missing file leaves them null instead of pointing at
        /// the previous entry. It then loads the controller, Device.xml and line for the new entry,
        /// refreshes the boxes, and announces the new line to subscribers such as u_linePicture.
        /// That line can be null.
        /// </summary>
        private void u_configurationList_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_selectedLine = null;
            m_selectedGarvarenCEUI = null;
            ConfigurationItem selectedItem = (ConfigurationItem)u_configurationList.SelectedItem;
            if (selectedItem != null)
            {
                // The controller folder is found by appending GarvarenId's string form to
                // ConfigurationsPath. This relies on ConfigurationsPath ending with a separator,
                // and on the folder being named after the same Guid that TIPSConfiguration.xml
                // holds.
                m_selectedGarvarenCEUI = LoadIPSCEConfiguration(GarvarenEnvironment.Current.ConfigurationsPath + selectedItem.GarvarenId);
                m_selectedDevice = LoadDeviceFromFile(GarvarenEnvironment.Current.ConfigurationsPath + selectedItem.GarvarenId);
                if (m_selectedGarvarenCEUI != null)
                {
                    // Selecting an entry also points GarvarenEnvironment at that controller's storage.
                    // The install folder is left unchanged when no Device.xml was saved for it.
                    GarvarenEnvironment.Current.CeUIUserStoragePath = m_selectedGarvarenCEUI.UserStorageFolder;
                    if (m_selectedDevice != null)
                    {
                        GarvarenEnvironment.Current.CeUIInstallFolder = m_selectedDevice.AppPath;
                    }
                }
                // The line is loaded even when the controller file is missing, so a line can be
                // shown without controller details.
                m_selectedLine = LoadLineConfiguration(selectedItem.LineConfigFilePath);
            }
            UpdateUI();

            // Fired with null when the selection is empty or the line file holds no LineConfig.
            EventManager.FireEvent(Guid.Empty, new SelectedLineChangedEvent(m_selectedLine));
        }

        /// <summary>
        /// Connection state comes from GarvarenFileTransfer.IsConnected for the selected
        /// controller's IP, and no selection counts as not connected. Backup, restore, locate and
        /// update are hidden rather than disabled while not connected, and the not-communicating
        /// label is shown instead.
        /// </summary>
        private void UpdateConnectionNeededItems()
        {
            bool isConnected = false;
            string garvarenName = "";
            if (m_selectedGarvarenCEUI != null)
            {
                // Asked on every UpdateUI, so the buttons follow the connect and disconnect events
                // handled further down.
                isConnected = GarvarenFileTransfer.Current.IsConnected(m_selectedGarvarenCEUI.IPAddress);
                garvarenName = m_selectedGarvarenCEUI.Name;
            }
            if (isConnected)
            {
                u_notCommunicating.Hide();

                u_backup.Show();
                u_restore.Show();
                u_locate.Show();
                u_updateSoftware.Show();
            }
            else
            {
                u_notCommunicating.Show();

                u_backup.Hide();
                u_restore.Hide();
                u_locate.Hide();
                u_updateSoftware.Hide();
            }

            // garvarenName is empty when no controller is selected.
            EventManager.FireEvent(Guid.Empty, new UpdateConnectionInfoEvent(isConnected, garvarenName));
        }

        /// <summary>
        /// Copies the selected controller and line into the read-only boxes, then refreshes the
        /// connection-dependent buttons. Selection changes, rebuilds, connection events and most
        /// button handlers call it.
        /// </summary>
        private void UpdateUI()
        {
            if (m_selectedGarvarenCEUI != null)
            {
                u_garvarenName.Text = m_selectedGarvarenCEUI.Name;
                u_garvarenIpAddress.Text = m_selectedGarvarenCEUI.IPAddress.ToString();
                // First gets the raw enum name. The loop below replaces it with the human-readable
                // name when the converter lists that value.
                u_systemUnit.Text = m_selectedGarvarenCEUI.SystemUnit.ToString();
                if (m_selectedDevice != null)
                {
                    u_OS.Text = m_selectedDevice.Platform.ToString();
                }
                // The loop stops at the first pair whose Value equals the configured unit. If no
                // pair matches, the raw name stays.
                foreach (HumanReadablePair pair in EnumToHumanReadableConverter.Convert(typeof(SystemUnit), true))
                {
                    if ((SystemUnit)pair.Value == m_selectedGarvarenCEUI.SystemUnit)
                    {
                        u_systemUnit.Text = pair.HumanReadableName;
                        break;
                    }
                }
                u_garvarenSoftwareVersion.Text = m_selectedGarvarenCEUI.SoftwareVersion;
            }
            else
            {
                // u_OS is not among the boxes cleared here.
                u_garvarenName.Text = "";
                u_garvarenIpAddress.Text = "";
                u_garvarenSoftwareVersion.Text = "";
                u_systemUnit.Text = "";
            }

            if (m_selectedLine != null)
            {
                u_lineName.Text = m_selectedLine.Name;
                u_lineNumber.Text = m_selectedLine.LineNumber.ToString();
            }
            else
            {
                u_lineName.Text = "";
                u_lineNumber.Text = "";
            }

            UpdateConnectionNeededItems();
        }


        /// <summary>
        /// Lets the user choose jobs and a destination, then exports them one at a time. Jobs with
        /// an embedded database go through ExportJobWithDatabase with the record count chosen in
        /// the dialog. Other jobs are copied to the controller, to a USB drive, or to both. The
        /// first failure ends the loop and later jobs are skipped. Any exception shows its message
        /// and stack trace.
        /// </summary>
        private void u_exportJob_Click(object sender, EventArgs e)
        {
            // get current job from GARVAREN
            string currentJob = GarvarenManager.Current.GetCurrentJobName();

            // With no controller selected, the dialog gets an empty name and a null address. The
            // CE branches below are then skipped, because each one tests m_selectedGarvarenCEUI.
            string garvarenName = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.Name : "";
            IPAddress garvarenAddress = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.IPAddress : null;
            var dlg = new ExistingJobsSelectionDialog(false, garvarenAddress, garvarenName, currentJob);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var jobsToExport = dlg.GetSelectedItems();
                    LocationInformation location = dlg.GetLocation();
                    var dbsToExport = dlg.DatabaseDefinitions;
                    var recordMap = dlg.RecordsToExportMap;
                    
                    if (location != null)
                    {
                        SplashScreen.SplashScreen.SetStatus(Resources.IDS_EXPORTING_JOBS);
                        SplashScreen.SplashScreen.ShowSplashScreen();
                        // export each job
                        foreach (string jobName in jobsToExport)
                        {
                            bool result = true;
                            JobProperties props = GarvarenManager.Current.LoadJobProperties(jobName);
                            // The database path is taken only when the job uses an embedded
                            // database and names one. recordMap and dbsToExport are indexed by job
                            // name and database name, and a missing key throws into the catch
                            // below.
                            if (props.UseEmbeddedDatabase && props.DatabaseName.Length > 0)
                            {
                                int recordsToExport = recordMap[jobName];
                                EmbeddedDbDefinition definition = dbsToExport[props.DatabaseName];
                                // An empty address is passed unless the destination is the
                                // controller and a controller is selected.
                                string ceUIAddress = "";
                                if (location.IsCE && m_selectedGarvarenCEUI != null)
                                {
                                    ceUIAddress = m_selectedGarvarenCEUI.IPAddress.ToString();
                                }
                                result = GarvarenManager.Current.ExportJobWithDatabase(ceUIAddress, location, jobName, 
                                                                                props.DatabaseName, definition, recordsToExport);
                                if (result)
                                {
                                    // After a successful export the definition moves forward
                                    // unless it is AutoDeleted. For example, with LastRecordUsed
                                    // at 100 and 50 records exported, it becomes 150, the access
                                    // time is stamped, and the definition is saved.
                                    if (!definition.AutoDeleted)
                                    {
                                        // flag last record exported if partial job export / db fully exported
                                        definition.LastRecordUsed += recordsToExport;
                                        definition.LastAccessTime = System.DateTime.Now;
                                        definition.Save();
                                    }
                                }
                            }
                            else
                            {
                                // A single & in WinForms text marks a mnemonic, so it is doubled
                                // for display; for example, R&D becomes R&&D. The transfer calls
                                // still use the unescaped name.
                                string escapedJobName = jobName.Replace(@"&", @"&&");
                                string exportStatus = string.Format(Resources.IDS_EXPORTING_JOBS_TO, escapedJobName, location.ToString());
								SplashScreen.SplashScreen.SetStatus(exportStatus);
                                EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", exportStatus));
                                // The controller copy runs first. The drive copy runs only if the
                                // controller copy did not fail, so a location that reports both CE
                                // and USB gets both copies.
                                if (location.IsCE && m_selectedGarvarenCEUI != null)
                                {
                                    if (!GarvarenFileTransfer.Current.ExportJob(m_selectedGarvarenCEUI.IPAddress.ToString(), jobName))
                                    {
                                        SplashScreen.SplashScreen.CloseForm();
                                        string messageBoxText = string.Format(Resources.IDS_EXPORT_JOB_ERROR, escapedJobName, location.ToString());
                                        GARVARENMessageBox.ShowGARVARENMessageBox(messageBoxText);
                                        EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", messageBoxText));
                                        result = false;
                                    }
                                }
                                if (result && location.IsUSB)
                                {
									GarvarenFileTransfer.Current.ExportJobToDrive(location.VolumeName, jobName);
                                }
                            }
                            if (result == false)
                            {
                                // drop out of loop
                                break;
                            }
                        }
                    }
                    else
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_MISSING_EXPORT_LOCATION);
                    }
                }
                catch (Exception ex)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_FATAL_EXPORT + "\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
                }
				// Reached whether the loop ended normally, broke early or threw, so the splash
				// screen never stays open after a confirmed dialog.
				SplashScreen.SplashScreen.CloseForm();
            }
            UpdateUI();
        }

        /// <summary>
        /// The connection is checked again when clicked rather than taken from the visible buttons.
        /// A lost connection shows a message and refreshes them. With nothing selected the click
        /// does nothing. Errors show in a plain message box titled with the product name.
        /// </summary>
        private void u_backup_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_selectedGarvarenCEUI != null)
                {
                    if (GarvarenFileTransfer.Current.IsConnected(m_selectedGarvarenCEUI.IPAddress))
                    {
                        GarvarenFileTransfer.Current.BackupCE(m_selectedGarvarenCEUI.IPAddress.ToString(), 
                                                         m_selectedGarvarenCEUI.Name, m_selectedGarvarenCEUI.Guid);
                    }
                    else
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_CE_NOT_CONNECTED);
                        UpdateUI();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Resources.IDS_ERROR_BACKUP + "\r\n\r\n" + ex.Message, GarvarenEnvironment.Current.ProductName);
                UpdateUI();
            }
        }

        /// <summary>
        /// Needs a connected controller whose UI is not running, which is why requiresUIRunning is
        /// false. The restore dialog's three flags choose whether configurations, jobs and the
        /// license are restored. Only exceptions from RestoreCE are caught here.
        /// </summary>
        private void u_restore_Click(object sender, EventArgs e)
        {
            if (IsGarvarenCEUIOperationAllowed(false))
            {
                RestoreDialog restoreDialog = new RestoreDialog();
                if (restoreDialog.ShowDialog() == DialogResult.OK)
                {
                    BackupInformation item = restoreDialog.GetSelectBackupRestoreItem();
                    if (item != null)
                    {
                        DialogResult result = DialogResult.Yes;
                        // A backup taken from a different controller needs an explicit Yes before
                        // it overwrites this one; a backup from the same Guid restores without a
                        // prompt. m_selectedGarvarenCEUI is non-null here because
                        // IsGarvarenCEUIOperationAllowed returns true only when connected, and that
                        // needs a selection.
                        if (item.m_ceIndentifier != m_selectedGarvarenCEUI.Guid)
                        {
                            result = GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_RESTORE_OVERWRITE_CONFIRMATION,
                                                                     Resources.IDS_RESTORE_OVERWRITE_CONFIRMATION_DIALOG,
                                                                     MessageBoxButtons.YesNo);
                        }
                        if (result == DialogResult.Yes)
                        {
                            try
                            {
                                GarvarenFileTransfer.Current.RestoreCE(m_selectedGarvarenCEUI.IPAddress.ToString(), item.m_fileName,
                                                                  item.m_backupDate, item.m_ceName, restoreDialog.RestoreConfigurations, 
                                                                  restoreDialog.RestoreJobs, restoreDialog.RestoreLicense);
                            }
                            catch (Exception ex)
                            {
                                GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_ERROR_RESTORE + "\r\n\r\n" + ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports each chosen job into JobsPath plus the job name. If the folder already exists,
        /// an overwrite prompt is shown. The folder is then cleared, the job is copied from the
        /// controller or a drive, and its embedded database is processed when the dialog asked for
        /// that. A failed controller import ends the loop; a failed ClearDirectory skips only that
        /// job.
        /// </summary>
        private void u_importJob_Click(object sender, EventArgs e)
        {
            // get current job from GARVAREN
            string currentJob = GarvarenManager.Current.GetCurrentJobName();

            string garvarenName = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.Name : "";
            IPAddress garvarenAddress = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.IPAddress : null;
            var dlg = new ExistingJobsSelectionDialog(true, garvarenAddress, garvarenName, currentJob);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // get list of jobs to import and import location
                var jobsToImport = dlg.GetSelectedItems();
                LocationInformation location = dlg.GetLocation();
                DialogResult overwriteResult = DialogResult.Yes;
                bool processDbStatus = dlg.ProcessDatabaseStatus;
                try
                {
                    overwriteResult = DialogResult.Yes;
                    // import each job and its associated database
                    foreach (string jobName in jobsToImport)
                    {
                        // Only "Yes to all" (Retry) is kept across iterations. Otherwise each job
                        // starts from Yes, so a job whose folder does not exist yet is imported
                        // even after No was answered for an earlier one.
                        if (overwriteResult != DialogResult.Retry)
                        {
                            overwriteResult = DialogResult.Yes;
                            // check if job name is a duplicate of an existing one, ask to overwrite if so
                            if (Directory.Exists(GarvarenEnvironment.Current.JobsPath + jobName))
                            {
                                string escapedJobName = jobName.Replace(@"&", @"&&");
                                // Names the source in the prompt: the USB text for a drive, the UI
                                // text for any other location.
                                string locationString = location.IsUSB ? Resources.USB : Resources.UI;
                                overwriteResult = GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_FILE_OVERWRITE_CONFIRMATION, escapedJobName, locationString), 
                                                                                  Resources.IDS_IMPORT_CONFIRMATION, MessageBoxButtons.YesNoCancel);
                                if (overwriteResult == DialogResult.Ignore)
                                {
                                    // drop out of loop
                                    break;
                                }
                            }
                        }
                        // Any other result, including No and Cancel, skips only this job. The loop
                        // ends early only on Ignore or a failed controller import.
                        if (overwriteResult == DialogResult.Yes || overwriteResult == DialogResult.Retry)
                        {	
							string escapedJobName = jobName.Replace(@"&", @"&&");
                            string importStatus = string.Format(Resources.IDS_IMPORTING_JOBS_FROM, escapedJobName, location.ToString());
                            EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", importStatus));
							SplashScreen.SplashScreen.ShowSplashScreen();
                            SplashScreen.SplashScreen.SetStatus(importStatus);
                            
                            // The target folder must be cleared before anything is copied in. When
                            // ClearDirectory returns false, the job is skipped with no message,
                            // and the splash screen still closes below.
                            if (GarvarenFileTransfer.ClearDirectory(GarvarenEnvironment.Current.JobsPath + jobName))
                            {
                                if (location.IsCE && m_selectedGarvarenCEUI != null)
                                {
                                    // import job from the GARVAREN CE device
                                    if (!GarvarenFileTransfer.Current.ImportJob(m_selectedGarvarenCEUI.IPAddress.ToString(), jobName))
                                    {
                                        SplashScreen.SplashScreen.CloseForm();
                                        string messageBoxText = string.Format(Resources.IDS_IMPORT_JOB_ERROR, escapedJobName, location.ToString());
                                        GARVARENMessageBox.ShowGARVARENMessageBox(messageBoxText);
                                        EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", messageBoxText));
                                        // Ends the whole import. The splash screen was closed just
                                        // above because this break skips the CloseForm at the end
                                        // of the iteration.
                                        break;
                                    }
                                }
                                if (location.IsUSB)
                                {
                                    // import job from selected drive
                                    GarvarenFileTransfer.Current.ImportJobToDrive(location.VolumeName, jobName);
                                }

                                // process any database included in import
                                if (processDbStatus)
                                {
                                    // Properties are read from the local copy just imported, so
                                    // the database step sees that job's new settings.
                                    JobProperties props = GarvarenManager.Current.LoadJobProperties(jobName);
                                    if (props.UseEmbeddedDatabase)
                                    {
                                        DatabaseProcessor processor = new DatabaseProcessor();
                                        processor.ProcessDatabaseOnJobImport(jobName, props);
                                    }
                                }
                            }
							
							SplashScreen.SplashScreen.CloseForm();
                        }
                    }
                }
                catch (Exception ex)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_ERROR_IMPORT + "\r\n\r\n" + ex.Message);
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Needs the controller's UI to be running, which is why requiresUIRunning is true. It
        /// sends a FLASH_DEVICE discovery message to the controller's IP and tells the user to look
        /// for the device.
        /// </summary>
        private void u_locate_Click(object sender, EventArgs e)
        {
            if (IsGarvarenCEUIOperationAllowed(true))
            {
                FlashDevice flashDevice = new FlashDevice(m_selectedGarvarenCEUI.IPAddress, true);
                DiscoveryManager.Current.SendMessage(m_selectedGarvarenCEUI.IPAddress, DiscoveryMessages.FLASH_DEVICE, flashDevice);
                GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_LOCATE_CE_MESSAGE, GarvarenEnvironment.Current.CeProductName),Resources.IDS_LOCATE_CE_DIALOG, MessageBoxButtons.OK);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
        }

        /// <summary>
        /// Needs the controller's UI to be shut down. The file dialog opens in an update folder
        /// chosen by the Oem setting, and that folder is created first if it is missing. Only a
        /// .zip file is sent, together with the platform from Device.xml. With no Device.xml, a
        /// chosen zip is not sent and no message is shown.
        /// </summary>
        private void u_updateSoftware_Click(object sender, EventArgs e)
        {
            if (IsGarvarenCEUIOperationAllowed(false))
            {
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.DefaultExt = "*.zip";
                openDialog.Filter = Resources.SelectSoftwareUpdateFilter;
                openDialog.Title = Resources.SelectSoftwareUpdateTitle;
                Oem oem = GarvarenEnvironment.Current.Oem;
                if (oem == Oem.OEM_HP)
                {
                    openDialog.InitialDirectory = GarvarenEnvironment.Current.SelectSoftwareUpdatePathHP;
                }
                else
                {
                    openDialog.InitialDirectory = GarvarenEnvironment.Current.SelectSoftwareUpdatePath;
                }

                if (!Directory.Exists(openDialog.InitialDirectory))
                    Directory.CreateDirectory(openDialog.InitialDirectory);

                if (openDialog.ShowDialog()== DialogResult.OK)
                {
                    // The extension is upper-cased before comparing, so update.Zip passes while
                    // update.7z shows IDS_SELECT_UPDATE_FILE.
                    if (Path.GetExtension(openDialog.FileName).ToUpper() == ".ZIP")
                    {
                        if (m_selectedDevice != null)
                            GarvarenFileTransfer.Current.UpdateCESoftware(m_selectedGarvarenCEUI.IPAddress.ToString(),
                                                                     openDialog.FileName, m_selectedDevice.Platform);
                    }
                    else
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_SELECT_UPDATE_FILE);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog does the deleting itself. This handler only supplies the selected controller,
        /// or empty values, and disposes the dialog afterwards.
        /// </summary>
        private void u_deleteJobs_Click(object sender, EventArgs e)
        {
            // get current job from GARVAREN
            string currentJob = GarvarenManager.Current.GetCurrentJobName();

            string garvarenName = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.Name : "";
            IPAddress garvarenAddress = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.IPAddress : null;
            var dlg = new ExistingJobsDeleteDialog(garvarenAddress, garvarenName, currentJob);
            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Returns true when a controller is selected and is either connected or a removable drive
        /// is present. deviceFound reports the connection and is left unchanged when nothing is
        /// selected. Both not-connected cases show a message and refresh the UI, and only the
        /// no-drive case returns false.
        /// </summary>
        private bool CanImportExportJobs(ref bool deviceFound)
        {
            bool result = false;

            if (m_selectedGarvarenCEUI != null)
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
                deviceFound = GarvarenFileTransfer.Current.IsConnected(m_selectedGarvarenCEUI.IPAddress);
                bool driveFound = GarvarenFileTransfer.Current.IsRemovableDriveExists();
                result = true;
                if (!deviceFound)
                {
                    if (driveFound)
                    {
                        // prompt to continue
                        GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_CE_NOT_CONNECTED_DRIVE_ONLY,
                                               Resources.IDS_GARVAREN_CE_NOT_CONNECTED,
                                               MessageBoxButtons.OK);
                    }
                    else
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_CE_NOT_CONNECTED_NO_DRIVES,GarvarenEnvironment.Current.CeProductName),
                                               Resources.IDS_GARVAREN_CE_NOT_CONNECTED,
                                               MessageBoxButtons.OK);
                        result = false;
                    }

                    UpdateUI(); ;
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
            return result;
        }

        /// <summary>
        /// Both connection handlers cast without a type check, relying on EventManager passing the
        /// event type they subscribed to.
        /// </summary>
        private void OnClientConnected(object eventData)
        {
            ClientConnectedEvent connectedEvent = (ClientConnectedEvent)eventData;
            HandleClientConnectionChanged(connectedEvent.Client.ServerIpAddress);
        }

        private void OnClientDisconnected(object eventData)
        {
            ClientDisconnectedEvent disconnectedEvent = (ClientDisconnectedEvent)eventData;
            HandleClientConnectionChanged(disconnectedEvent.Client.ServerIpAddress);
        }

        /// <summary>
        /// Refreshes only when the connection that changed belongs to the selected controller,
        /// compared as IP strings. Events for other controllers, or any event when nothing is
        /// selected, are ignored.
        /// </summary>
        private void HandleClientConnectionChanged(string remoteIPAddress)
        {
            if (m_selectedGarvarenCEUI != null)
            {
                string myIPAddress = m_selectedGarvarenCEUI.IPAddress.ToString();
                if (remoteIPAddress == myIPAddress)
                {
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// Gate for restore, locate and software update. It refuses when the controller is not
        /// connected, when its UI state cannot be read, or when that state is the opposite of
        /// requiresUIRunning, and each refusal shows its own message. If the UI is running but must
        /// not be, or is stopped but must run, the answer is false; the other two combinations are
        /// allowed.
        /// </summary>
        private bool IsGarvarenCEUIOperationAllowed(bool requiresUIRunning)
        {
            bool isAllowed = false;
            bool isConnected = false;

            if (m_selectedGarvarenCEUI != null)
            {
                isConnected = GarvarenFileTransfer.Current.IsConnected(m_selectedGarvarenCEUI.IPAddress);
            }
            // No selection counts as not connected, so every later branch can use
            // m_selectedGarvarenCEUI.
            if (!isConnected)
            {
                GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_CE_NOT_CONNECTED);
                UpdateUI();
            }
            else
            {
                bool isRunning = false;
                if (GarvarenFileTransfer.Current.CheckIfIPSCEUIRunning(m_selectedGarvarenCEUI.IPAddress.ToString(), ref isRunning))
                {
                    if (isRunning && !requiresUIRunning)
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_GARVAREN_CE_UI_MUST_BE_SHUTDOWN,
                                                                      m_selectedGarvarenCEUI.Name, m_selectedGarvarenCEUI.IPAddress.ToString()));
                    }
                    else if (!isRunning & requiresUIRunning)
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_GARVAREN_CE_UI_MUST_BE_RUNNING,
                                                                      m_selectedGarvarenCEUI.Name, m_selectedGarvarenCEUI.IPAddress.ToString()));
                    }
                    else
                    {
                        isAllowed = true;
                    }
                }
                else
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(string.Format(Resources.IDS_GARVAREN_CE_UI_UNKNOWN_STATE,
                                                                 m_selectedGarvarenCEUI.Name, m_selectedGarvarenCEUI.IPAddress.ToString()));
                }
            }
            return isAllowed;
        }

        /// <summary>
        /// WaitAny returns the lowest index that is signalled, so a kill request wins over a
        /// pending discover request. Each round resets m_foundDeviceEvent, starts discovery and
        /// waits up to DISCOVER_TIMEOUT. If no device is reported through FoundTIPSDevice in that
        /// time, DiscoveryTimeoutEvent is fired.
        /// </summary>
        private void DiscoveryThread()
        {
            WaitHandle[] items = new WaitHandle[2];
            items[0] = m_killDiscoveryThreadEvent;
            items[1] = m_discoverEvent;
            bool loop = true;
            try
            {
                while (loop)
                {
                    int idx = WaitHandle.WaitAny(items);
                    if (idx == 0)
                    {
                        loop = false;
                    }
                    else if (idx == 1)
                    {
                        // Reset before Discover, so a device found in an earlier round or a late
                        // reply does not end this round's wait.
                        m_foundDeviceEvent.Reset();
                        DiscoveryManager.Current.Discover();
                        // Only the first reply is awaited. Devices that answer after the wait are
                        // still handled by OnDiscoveredNewDevice, just without a timeout check.
                        if (!m_foundDeviceEvent.WaitOne(DISCOVER_TIMEOUT, false))
                        {
                            // Timeout waiting for reply.  Could not find an GARVAREN
                            EventManager.FireEvent(Guid.Empty, new DiscoveryTimeoutEvent());
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Sets the kill event first, so a thread sitting in WaitAny leaves its loop. It then calls
        /// Abort, which also ends a round still waiting on the timeout; DiscoveryThread catches the
        /// resulting ThreadAbortException.
        /// </summary>
        private void SetupForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_killDiscoveryThreadEvent.Set();
            try
            {
                m_discoveryThread.Abort();
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// On timeout the list is still rebuilt from disk, so controllers saved in earlier sessions
        /// stay selectable. The splash screen that RefreshLineConfigList opened is closed here.
        /// </summary>
        private void OnDiscoveryTimeout(object eventData)
        {
            FillConfigurationsFromLocalStorage();

            SplashScreen.SplashScreen.CloseForm();
            // With DISCOVER_TIMEOUT at 5000, the message ends with "timeout = 5000 ms".
            string logMessage = string.Format("Timeout occurred while discovering {0}, timeout = {1} ms",
                                              GarvarenEnvironment.Current.ProductName, DISCOVER_TIMEOUT);
            EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", logMessage));
        }

        /// <summary>
        /// For a controller source this only starts a discovery round, and the device found in that
        /// round downloads the configurations. For a USB source it copies from the drive and
        /// rebuilds the list only when the copy reports success.
        /// </summary>
        private void u_importConfiguration_Click(object sender, EventArgs e)
        {
            ImportComponentDialog dlg = new ImportComponentDialog(m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.IPAddress : null,
                                                                  m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.Name : "", Resources.ImportConfigurationTitle);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    LocationInformation location = dlg.GetLocation();
                    if (location != null)
                    {
                        if (location.IsCE && m_selectedGarvarenCEUI != null)
                        {
                            RefreshLineConfigList();
                        }
                        if (location.IsUSB)
                        {
                            SplashScreen.SplashScreen.SetStatus(Resources.IDS_IMPORT_CONFIRMATION);
                            SplashScreen.SplashScreen.ShowSplashScreen();

                            if (GarvarenFileTransfer.Current.ImportConfigurationFromUSBDrive(location.VolumeName))
                            {
                                FillConfigurationsFromLocalStorage();
                            }

                            SplashScreen.SplashScreen.CloseForm();

                        }
                    }
                    else
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_MISSING_IMPORT_LOCATION);
                    }
                }
                catch (Exception ex)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_ERROR_IMPORT + "\r\n\r\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Nothing happens when no controller is selected. The viewer gets the controller's Guid
        /// and is disposed when it closes.
        /// </summary>
        private void u_viewLogs_Click(object sender, EventArgs e)
        {
            if (m_selectedGarvarenCEUI != null)
            {
                using (LogViewerDialog logViewer = new LogViewerDialog())
                {
                    logViewer.Data.GarvarenGuid = m_selectedGarvarenCEUI.Guid;
                    logViewer.ShowDialog();
                }
            }
        }

        /// <summary>
        /// A controller source imports logs under the controller's Guid and name. A USB source also
        /// needs a selected controller, because the Guid names where the logs go. A failed
        /// controller import closes the splash screen and shows and logs an error.
        /// </summary>
        private void u_importLogs_Click(object sender, EventArgs e)
        {
            string garvarenName = m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.Name : "";
            ImportComponentDialog dlg = new ImportComponentDialog(m_selectedGarvarenCEUI != null ? m_selectedGarvarenCEUI.IPAddress : null,
                                                                  garvarenName, Resources.ImportLogsTitle);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    LocationInformation location = dlg.GetLocation();
                    if (location != null)
                    {
                        if (location.IsCE && m_selectedGarvarenCEUI != null)
                        {
                            // import log from specified the CE device
                            if (!GarvarenFileTransfer.Current.ImportLogs(m_selectedGarvarenCEUI.IPAddress.ToString(), m_selectedGarvarenCEUI.Guid.ToString(), m_selectedGarvarenCEUI.Name))
                            {
                                SplashScreen.SplashScreen.CloseForm();
                                string messageBoxText = string.Format(Resources.IDS_IMPORT_LOGS_ERROR, location.ToString());
                                GARVARENMessageBox.ShowGARVARENMessageBox(messageBoxText);
                                EventManager.FireEvent(Guid.Empty, new Garvaren.Interface.LogMessageToGUIEvent(GUILogType.LOG_LEVEL_INFO, "Setup", messageBoxText));
                            }
                        }
                        if (location.IsUSB && m_selectedGarvarenCEUI != null)
                        {
							SplashScreen.SplashScreen.SetStatus(Resources.IDS_IMPORT_LOGS);
							SplashScreen.SplashScreen.ShowSplashScreen();
                            // import log from the specified USB device
                            GarvarenFileTransfer.Current.ImportLogsFromUSBDrive(m_selectedGarvarenCEUI.Guid.ToString(), location.VolumeName);
							SplashScreen.SplashScreen.CloseForm();
                        }
                        
                    }
                    else
                    {
                        GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_MISSING_IMPORT_LOCATION);
                    }
                }
                catch (Exception ex)
                {
                    GARVARENMessageBox.ShowGARVARENMessageBox(Resources.IDS_ERROR_IMPORT + "\r\n\r\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Only an existing window whose caption is exactly the one below is brought forward, and
        /// no process is launched here. The show command passed to ShowWindowAsync depends on
        /// embedded mode. Any exception shows FailedToConnectToDirector with its message.
        /// </summary>
        private void u_Director_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;// set cursor to hourglass 
                string fileName = "garvaren.director.exe";

                string windowCaption = "GARVAREN Director UI";

                IntPtr hDirectorForm = FindWindow(null, windowCaption);
                Utils.SetForegroundWindow(hDirectorForm);
                if (GarvarenManager.Current.GarvarenGUI.IsEmbeddedMode())
                {
                    Utils.ShowWindowAsync(hDirectorForm, 3);
                }
                else
                {
                    Utils.ShowWindowAsync(hDirectorForm, 9); // undocked
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format(Resources.FailedToConnectToDirector + ex.Message, _garvarenDirectorPath));
            }
            finally
            {
                this.Cursor = Cursors.Default; // set cursor back to normal
            }
        }

        /// <summary>
        /// Writes the device through its own WriteXml as an XML fragment without a declaration,
        /// into ConfigurationsPath, then DeviceId, then Device.xml. It creates the folder when
        /// needed and replaces any earlier file. LoadDeviceFromFile reads it back as an element
        /// fragment.
        /// </summary>
        private void SaveDeviceToFile(EthernetDevice device)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(device.GetType());
            // The folder is named after DeviceId, the same name FillConfigurationsFromLocalStorage
            // walks and selection looks up by GarvarenId.
            string fileName = Path.Combine(GarvarenEnvironment.Current.ConfigurationsPath, device.DeviceId.ToString());
            if (!Directory.Exists(fileName))
            {
                Directory.CreateDirectory(fileName);
            }
            fileName = Path.Combine(fileName, "Device.xml");
            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fileName, settings))
            {
                device.WriteXml(writer);
            }
        }

        /// <summary>
        /// Returns null when the folder has no Device.xml; otherwise it returns a new
        /// EthernetDevice filled by its own ReadXml. The text is parsed as an element fragment to
        /// match the declaration-free file SaveDeviceToFile writes.
        /// </summary>
        private EthernetDevice LoadDeviceFromFile(string configFolder)
        {
            string fileName = Path.Combine(configFolder, "Device.xml");
            if (!File.Exists(fileName))
            {
                return null;
            }
            EthernetDevice device = new EthernetDevice();
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(device.GetType());

            string xml = File.ReadAllText(fileName);
            System.Xml.XmlNamespaceManager ns = new System.Xml.XmlNamespaceManager(new System.Xml.NameTable());
            System.Xml.XmlParserContext context = new System.Xml.XmlParserContext(null, ns, null, System.Xml.XmlSpace.None);
            //Implemented from http://msdn.microsoft.com/en-us/library/system.xml.serialization.xmlserializer.deserialize.aspx
            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(xml, System.Xml.XmlNodeType.Element, context))
            {
                // With no resolver, external entities and DTDs are not fetched while the file is
                // read.
                reader.XmlResolver = null;
                reader.MoveToContent();
                device.ReadXml(reader);
            }
            return device;

        }

        /// <summary>
        /// Deletes the whole folder that holds the selected line file. That is the controller's
        /// folder, with all its lines and Device.xml. The matching entries are then removed from
        /// the bound list.
        /// </summary>
        private void mnuDelete_Click(object sender, EventArgs e)
        {
            ConfigurationItem item = (ConfigurationItem)u_configurationList.SelectedItem;
            // The prompt names the controller because the whole controller folder is deleted, not
            // just one line.
            if (MessageBox.Show(string.Format(Resources.AreYouSure, item.GarvarenName), Resources.IDS_DELETE_CONFIRMATION, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    Directory.Delete(Path.GetDirectoryName(item.LineConfigFilePath), true);
                    // ToList takes a copy so that removing from m_lineConfigs does not change the
                    // sequence being enumerated. Entries are matched by GarvarenName, and every entry
                    // with that name is removed.
                    foreach (var itemItems in m_lineConfigs.Where(x => x.GarvarenName == item.GarvarenName).ToList()) 
                    { 
                        m_lineConfigs.Remove(itemItems);
                    }

                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.ToString(), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
