/*
 * Acts as the single process-wide controller. CreateInstance builds it once, and the constructor
 * derives the install root, loads TIPSConfiguration.xml plus one LineN.xml per line, subscribes to
 * events and builds a LineController for each valid line. Firmware loading and line startup wait
 * for a StartControllerEvent, which runs LoadFirmwareImage when automatic update is on and then
 * Startup. After that, event handlers save changed configuration, route remote protocol commands
 * to line controllers by 1-based line number, and answer discovery requests. Shutdown and
 * RestartController tear down and rebuild the event registration, the processor and the line
 * controllers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brarimex.Discovery;
using static Brarimex.Discovery.DiscoveryMessages;
using Brarimex.IO;
using Brarimex.Messaging;
using Brarimex.Utilities;
using FenleZo.UI.CE;
using LorneZo.Configuration;
using LorneZo.DynamicData;
using LorneZo.Jobs;
using LorneZo.Properties;
using LorneZo.SimpleGarvaren;
using V4Communications;

namespace LorneZo.Hardware
{
    /// <summary>
    /// Top level controller of the system. Owns the configuration and the line controllers.
    /// </summary>
    public class TipsController
    {
        /// <summary>
        /// These map the log categories used in this class to Logger levels; detail messages are
        /// written at Normal level.
        /// </summary>
        private const LogType InfoLogType = LogType.Info;
        private const LogType DetailLogType = LogType.Normal;
        private const LogType ErrorLogType = LogType.Error;

        /// <summary>
        /// These are the hardware-type buckets LoadFirmwareImage sorts images into; the default
        /// (Unknown) takes any image at or below the lowest version threshold.
        /// </summary>
        private const JetEngineHardwareType HardwareTypeDefault = JetEngineHardwareType.Unknown;
        private const JetEngineHardwareType HardwareTypeVersion2 = JetEngineHardwareType.V4Hardware;
        private const JetEngineHardwareType HardwareTypeVersion5 = JetEngineHardwareType.V5Hardware;
        private const JetEngineHardwareType HardwareTypeVersion9 = JetEngineHardwareType.V7Hardware;

        /// <summary>
        /// CreateInstance sets this single instance; Current returns null until it has run.
        /// </summary>
        private static TipsController m_tipsController;
        private string m_rootFolder;
        private TipsConfig m_configuration;
        private List<LineController> m_lineControllers;
        private UserConfig m_currentUser;
        private Dictionary<JetEngineHardwareType, FirmwareImage> m_firmwareImages;
        private DynamicDataProcessor _ddProcessor;
        /// <summary>
        /// This is the default USB root until ModifyForXP replaces it with the first ready
        /// removable drive, or with null when none is ready.
        /// </summary>
        private string m_usbDrivePath = "\\USB Hard Disk\\";

        public static void CreateInstance()
        {
            // Later calls keep the existing instance, so the constructor's configuration load and
            // event subscriptions happen only once.
            if (m_tipsController == null)
            {
                m_tipsController = new TipsController();
            }
        }

        public static TipsController Current
        {
            get { return m_tipsController; }
        }

        public DynamicDataProcessor DDProcessor
        {
            get { return _ddProcessor; }
        }

        public string ApplicationPath
        {
            // m_rootFolder ends in a backslash, so plain concatenation yields <root>\Bin\ and the
            // other root-based paths below.
            get { return m_rootFolder + "Bin\\"; }
        }

        public string ConfigurationsPath
        {
            get { return m_rootFolder + "Configurations\\"; }
        }

        public string JobsPath
        {
            get { return m_rootFolder + "Jobs\\"; }
        }

        public string RemoteXmlJobsPath
        {
            get { return JobsPath + "RemoteXml\\"; }
        }

        public string FirmwarePath
        {
            get { return m_rootFolder + "Firmware\\"; }
        }

        public string LicensePath
        {
            get { return m_rootFolder + "License\\"; }
        }

        public string UserStoragePath
        {
            // The value is read from the current configuration, so it changes whenever
            // m_configuration is replaced.
            get { return m_configuration.UserStorageFolder; }
        }

        /// <summary>
        /// The storage paths append OemSettings' StorageRootFolder by plain concatenation: storage
        /// X\ and root R\ give X\R\Jobs\, so both values need a trailing separator.
        /// </summary>
        public string UserStorageJobsPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + "Jobs\\"; }
        }

        public string UserStorageLogsPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + "Logs\\"; }
        }

        public string UserStorageScriptsPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + "Scripts\\"; }
        }

        public string USBDrivePath
        {
            // On systems that call ModifyForXP this is null when no removable drive is ready;
            // UpdateConfigForXP checks for that before building USB paths.
            get { return m_usbDrivePath; }
        }

        public string USBDriveJobsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + "Jobs\\"; }
        }

        public string USBDriveLogsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + "Logs\\"; }
        }

        public string USBDriveConfigurationsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + "Configurations\\"; }
        }

        public string USBDriveLicensePath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + "License\\"; }
        }

        public string USBDriveScriptsPath
        {
            get { return USBDrivePath + OemSettings.Current.StorageRootFolder + "Scripts\\"; }
        }

        public string BackupPath
        {
            get { return UserStoragePath + OemSettings.Current.StorageRootFolder + "Backups\\"; }
        }

        public string ProductionLogsPath
        {
            // Production and operations logs share the user storage Logs folder.
            get { return UserStorageLogsPath; }
        }

        public string OperationsLogsPath
        {
            get { return UserStorageLogsPath; }
        }

        public string DebugLogsPath
        {
            get { return UserStorageLogsPath + "Debug Logs\\"; }
        }

        public string DataLogsPath
        {
            get { return UserStorageLogsPath + "Data Logs\\"; }
        }

        public string UsersPath
        {
            get { return ConfigurationsPath + "Users.xml"; }
        }

        public string RootFolder
        {
            get { return m_rootFolder; }
        }

        public TipsConfig Configuration
        {
            get { return m_configuration; }
        }

        public List<LineController> LineControllers
        {
            get { return m_lineControllers; }
        }

        public UserConfig CurrentUser
        {
            get { return m_currentUser; }
            set { m_currentUser = value; }
        }

        public string CurrentUserID
        {
            get
            {
                // With no user signed in, the ID is an empty string.
                if (m_currentUser == null)
                {
                    return "";
                }
                return m_currentUser.UserName;
            }
        }

        public PermissionLevel CurrentUserPermissionLevel
        {
            get
            {
                // With no user signed in, the level falls back to Technician.
                if (m_currentUser == null)
                {
                    return PermissionLevel.Technician;
                }
                return m_currentUser.PermissionLevel;
            }
        }

        public List<JobFileInfo> RecentJobsList
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructor is private, so instances come only from CreateInstance.
        /// </summary>
        private TipsController()
        {
            // The root is the parent of the folder holding the first module: an assembly at
            // <root>\Bin\App.exe gives <root>\ after two GetDirectoryName calls and the appended
            // backslash, which matches ApplicationPath.
            Module[] modules = Assembly.GetExecutingAssembly().GetModules();
            m_rootFolder = Path.GetDirectoryName(modules[0].FullyQualifiedName);
            m_rootFolder = Path.GetDirectoryName(m_rootFolder);
            m_rootFolder += "\\";

            // These folders under the install root must exist before configuration and jobs are
            // read; CreateDirectory does nothing when a folder already exists.
            Directory.CreateDirectory(JobsPath);
            Directory.CreateDirectory(RemoteXmlJobsPath);
            Directory.CreateDirectory(ConfigurationsPath);

            m_configuration = null;
            // Loading also subscribes to events and creates the line controllers, but nothing
            // starts until a StartControllerEvent arrives.
            LoadConfiguration();

            string languageCode = Brarimex.Resources.Localizer.GetLanguageCode(m_configuration.Language);
            // The language comes from configuration, so the culture can only be chosen after
            // LoadConfiguration has run.
            try
            {
                Resources.Culture = new CultureInfo(languageCode);
                // Reading a resource verifies that the culture can be used.
                string resourceCheck = Resources.ErrorPenDriverError;
            }
            catch (Exception)
            {
                // If either the culture code or the resource lookup throws, the UI falls back to
                // en-US.
                Resources.Culture = new CultureInfo("en-US");
            }

            RecentJobsList = new List<JobFileInfo>();
            m_currentUser = null;
        }

        private void OnStartController(object eventData)
        {
            // This order puts the firmware dictionary in place before any line is started.
            if (m_configuration.AutomaticFirmwareUpdate)
            {
                LoadFirmwareImage();
            }
            Startup();
        }

        private void LoadConfiguration()
        {
            // A new TipsConfig is built on every call, so RestartController gets fresh line
            // configs rather than appending to the old list.
            string configurationFile = Path.Combine(ConfigurationsPath, "TIPSConfiguration.xml");
            m_configuration = new TipsConfig();
            m_configuration.Load(configurationFile);

            // User storage subfolders are created only when the configured storage folder already
            // exists; otherwise nothing is created there.
            if (Directory.Exists(m_configuration.UserStorageFolder))
            {
                Directory.CreateDirectory(UserStorageJobsPath);
                Directory.CreateDirectory(UserStorageLogsPath);
                Directory.CreateDirectory(BackupPath);
                Directory.CreateDirectory(ProductionLogsPath);
                Directory.CreateDirectory(OperationsLogsPath);
                Directory.CreateDirectory(DebugLogsPath);
                Directory.CreateDirectory(DataLogsPath);
            }

            // Line numbers run from 1 to MaxLines inclusive, and each reads
            // Configurations\LineN.xml, the same name SaveConfiguration writes.
            for (int lineNumber = 1; lineNumber <= OemSettings.Current.MaxLines; lineNumber++)
            {
                LineConfig lineConfig = null;
                SystemConfiguration systemConfiguration = new SystemConfiguration();
                string lineFile = string.Format("{0}Line{1}.xml", ConfigurationsPath, lineNumber);

                // The first LineConfig device in a loadable file is used; a missing file, a failed
                // load or a file with no LineConfig leaves lineConfig null.
                if (File.Exists(lineFile) && systemConfiguration.Load(lineFile))
                {
                    foreach (Device device in systemConfiguration.Devices)
                    {
                        if (device is LineConfig)
                        {
                            lineConfig = (LineConfig)device;
                            break;
                        }
                    }
                }

                if (lineConfig == null)
                {
                    lineConfig = new LineConfig();
                    lineConfig.Name = OemSettings.Current.GetDefaultLineName(lineNumber);
                    lineConfig.Enabled = OemSettings.Current.MaxLines == 1;
                    systemConfiguration.Devices.Add(lineConfig);
                    lineConfig.BuildDependencies(systemConfiguration);

                    if (lineNumber == 1)
                    {
                        IPAddress ipAddress = IPAddress.Parse("192.168.0.2");
                        IPAddress subnetMask = IPAddress.Parse("255.255.255.0");
                        IPAddress gateway = IPAddress.Parse("0.0.0.0");
                        lineConfig.AddPrintController(1, MACAddress.Empty, ipAddress, subnetMask, gateway);
                    }
                }

                // Solo mode reshapes every line, whether loaded or default, to one print
                // controller with one pen.
                if (OemSettings.Current.GarvarenSolo)
                {
                    ForceGarvarenSoloConfiguration(lineConfig);
                }

                // The loop index overrides any line number stored in the file, which keeps
                // LineNumber tied to the file name.
                lineConfig.LineNumber = lineNumber;
                m_configuration.LineConfigs.Add(lineConfig);
            }

            UpgradeConfigurationIfRequired();

            Logger.Current.LogLevel = m_configuration.DebugLogType;

            // Registration uses the configuration Guid, and the subscriptions are made again on
            // each call. Shutdown removes them, which lets RestartController call this method a
            // second time.
            EventManager.Register(this, m_configuration.Guid);
            EventManager.Subscribe(Guid.Empty, typeof(LineConfigChangedEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnLineConfigurationChangedEvent));
            EventManager.Subscribe(Guid.Empty, typeof(StartControllerEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnStartController));
            EventManager.Subscribe(Guid.Empty, typeof(TipsConfigChangedEvent), this, new EventManager.ProcessEventHandler(OnTipsConfigChanged));
            EventManager.Subscribe(Guid.Empty, typeof(DiscoveryMessageEvent), this, new EventManager.ProcessEventHandler(OnDiscoveryMessage));
            EventManager.Subscribe(Guid.Empty, typeof(SimpleGarvarenEvent), this, new EventManager.ProcessEventHandler(OnSimpleGarvarenEvent));
            EventManager.Subscribe(Guid.Empty, typeof(JobLoadedEvent), this, new EventManager.ProcessEventHandler(OnJobLoaded));

            // Controllers are built from the lines just added, replacing any previous list.
            CreateLineControllers();
        }

        private static void ForceGarvarenSoloConfiguration(LineConfig lineConfig)
        {
            lineConfig.Enabled = true;
            lineConfig.EnablePageSyncChecking = false;

            // Extra print controllers are removed at index 1 until only the first remains, and
            // each one is also removed from the system configuration.
            while (lineConfig.PrintControllerConfigs.Count > 1)
            {
                PrintControllerConfig extraController = lineConfig.PrintControllerConfigs[1];
                lineConfig.PrintControllerConfigs.Remove(extraController);
                lineConfig.SystemConfiguration.RemoveDevice(extraController, true);
            }

            // With no print controller there is nothing more to force.
            if (lineConfig.PrintControllerConfigs.Count > 0)
            {
                PrintControllerConfig printController = lineConfig.PrintControllerConfigs[0];
                printController.JetEngineType = new JetHardware(JetHW.PrintController);

                // Pen groups are trimmed to the first; if none exist, an HP_Industrial group is
                // created, parented to the controller and given default pen distances.
                while (printController.PenGroupConfigs.Count > 1)
                {
                    printController.RemovePenGroup(printController.PenGroupConfigs[1]);
                }

                if (printController.PenGroupConfigs.Count == 0)
                {
                    PenGroupConfig penGroup = new PenGroupConfig();
                    penGroup.PenStallID = PenStallIDs.HP_Industrial;
                    penGroup.Name = penGroup.PenStallID.ToString();
                    penGroup.ParentId = printController.Guid;
                    penGroup.Enabled = true;
                    printController.SystemConfiguration.Devices.Add(penGroup);
                    penGroup.BuildDependencies(printController.SystemConfiguration);
                    printController.SetDefaultPenDistances(penGroup);
                }

                // These settings need at least one pen config, seven input event configs and three
                // output event configs; the input event at index 6 and the output event at index 2
                // are disabled.
                printController.PenGroupConfigs[0].NumberOfPens = 1;
                printController.PenGroupConfigs[0].FirstPen = 1;
                printController.PenConfigs[0].PowerEnable = true;
                printController.PenConfigs[0].PrintDirection = false;
                printController.EnableStackLight = false;
                printController.IOEventsConfig.InputEventConfigs[6].Enable = false;
                printController.IOEventsConfig.OutputEventConfigs[2].Enable = false;
            }
        }

        private void UpgradeConfigurationIfRequired()
        {
        }

        public void SaveConfiguration()
        {
            // The global file is written first, then each line goes to LineN.xml by its
            // LineNumber, mirroring the names LoadConfiguration reads.
            string configurationFile = ConfigurationsPath + "TIPSConfiguration.xml";
            m_configuration.Save(configurationFile);

            foreach (LineConfig lineConfig in m_configuration.LineConfigs)
            {
                string lineFile = string.Format("{0}Line{1}.xml", ConfigurationsPath, lineConfig.LineNumber);
                lineConfig.SystemConfiguration.Save(lineFile);
            }
        }

        private void LoadFirmwareImage()
        {
            // A missing folder is logged and leaves m_firmwareImages untouched, which is null if
            // it was never loaded, so OnTipsConfigChanged will try again later.
            if (!Directory.Exists(FirmwarePath))
            {
                Logger.AddLog(ErrorLogType, "TipsController", "Firmware folder does not exist: {0}", new object[] { FirmwarePath });
                return;
            }

            // Each call that finds the folder rebuilds the dictionary from scratch.
            m_firmwareImages = new Dictionary<JetEngineHardwareType, FirmwareImage>();

            foreach (string firmwareFile in Directory.GetFiles(FirmwarePath))
            {
                FirmwareImage image = new FirmwareImage();
                image.LoadImageInfo(firmwareFile);

                // Thresholds are checked from the highest down: 5100000 is not above 9000000 but
                // is above 5000000, so it maps to HardwareTypeVersion5. Versions at or below
                // 2000000 stay Unknown.
                JetEngineHardwareType hardwareType = HardwareTypeDefault;
                if (image.Version > 9000000u)
                {
                    hardwareType = HardwareTypeVersion9;
                }
                else if (image.Version > 5000000u)
                {
                    hardwareType = HardwareTypeVersion5;
                }
                else if (image.Version > 2000000u)
                {
                    hardwareType = HardwareTypeVersion2;
                }

                Logger.AddLog(DetailLogType, "TipsController", string.Format("Loading firmware file: {0}. Version: {1}, Hardware Type: {2}", firmwareFile, image.Version, hardwareType.ToString()), new object[0]);

                FirmwareImage existingImage;
                // For each hardware type the highest version wins; on equal versions the file
                // enumerated later replaces the earlier one.
                if (!m_firmwareImages.TryGetValue(hardwareType, out existingImage))
                {
                    m_firmwareImages.Add(hardwareType, image);
                }
                else if (image.Version >= existingImage.Version)
                {
                    m_firmwareImages[hardwareType] = image;
                }
            }
        }

        public void CreateLineControllers()
        {
            // Lines that fail validation get no controller, so the list can be shorter than
            // LineConfigs. An exception stops the loop but keeps the controllers already added.
            m_lineControllers = new List<LineController>();
            try
            {
                CallContext context = new CallContext();
                foreach (LineConfig lineConfig in m_configuration.LineConfigs)
                {
                    if (lineConfig.SystemConfiguration != null && lineConfig.SystemConfiguration.Validate(context))
                    {
                        LineController lineController = new LineController(lineConfig);
                        lineController.Create();
                        m_lineControllers.Add(lineController);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(ex, "TipsController", "CreateLineControllers Caught exception", new object[0]);
            }
        }

        public void Startup()
        {
            Logger.AddLog(InfoLogType, "TipsController", "Received Startup command", new object[0]);
            try
            {
                // Remote XML jobs left from before are purged before any line starts.
                RemoteXMLJobHelper.PurgeRemoteXmlJobs();

                foreach (LineController lineController in m_lineControllers)
                {
                    // Disabled lines are not started, but they still join the list passed to the
                    // DynamicDataProcessor.
                    if (lineController.Configuration.Enabled)
                    {
                        lineController.Startup();
                    }
                }

                // The processor is created after the lines start. An exception earlier in this
                // block leaves it unset, yet Shutdown disposes it.
                _ddProcessor = new DynamicDataProcessor(m_lineControllers);

                // Auto-load is flagged only on enabled lines, after their Startup, when either
                // auto-load or auto-print of the last job is configured.
                if (m_configuration.AutoLoadLastJob || m_configuration.AutoStartPrintLastJob)
                {
                    foreach (LineController lineController in m_lineControllers)
                    {
                        if (lineController.Configuration.Enabled)
                        {
                            lineController.AutoLoadJobOnStartup = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(ex, "TipsController", "Startup Caught exception", new object[0]);
            }
        }

        public void Shutdown()
        {
            // Events are dropped first so that no handler runs against lines being shut down;
            // LoadConfiguration registers them again.
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(m_configuration.Guid);
            // This call expects Startup to have created the processor.
            _ddProcessor.Dispose();

            // Lines are shut down while a lock on the list object is held.
            lock (m_lineControllers)
            {
                foreach (LineController lineController in m_lineControllers)
                {
                    lineController.Shutdown();
                }
            }
        }

        private void OnLineConfigurationChangedEvent(object eventData)
        {
            LineConfigChangedEvent changedEvent = (LineConfigChangedEvent)eventData;

            LineController changedLine = null;
            // The line is matched by configuration Guid; an event for an unknown line is ignored.
            foreach (LineController lineController in m_lineControllers)
            {
                if (lineController.Configuration.Guid == changedEvent.LineId)
                {
                    changedLine = lineController;
                    break;
                }
            }

            if (changedLine == null)
            {
                return;
            }

            // A restart shuts the line down before its file is saved. The line stays down unless
            // the saved configuration validates and is enabled.
            if (changedEvent.RestartLine)
            {
                changedLine.Shutdown();
            }

            string lineFile = string.Format("{0}Line{1}.xml", ConfigurationsPath, changedLine.Configuration.LineNumber);
            changedLine.Configuration.SystemConfiguration.Save(lineFile);

            if (changedEvent.RestartLine)
            {
                CallContext context = new CallContext();
                if (changedLine.Configuration.SystemConfiguration != null
                    && changedLine.Configuration.SystemConfiguration.Validate(context)
                    && changedLine.Configuration.Enabled)
                {
                    changedLine.Create();
                    changedLine.Startup();
                    // Listeners are told of the restart on the line's own Guid.
                    EventManager.FireEvent(changedLine.Configuration.Guid, new LineRestartedEvent(changedLine.Configuration.Guid));
                }
            }
            else if (changedLine.Configuration.Enabled)
            {
                // Without a restart, an enabled line only has its com port settings refreshed and,
                // if the event asks for it, its hardware configuration resent; a disabled line
                // gets nothing.
                EventManager.FireEvent(Guid.Empty, new ComPortConfigurationChangedEvent(changedLine.Configuration.LineNumber));
                if (changedEvent.SendHWConfiguration)
                {
                    EventManager.FireEvent(Guid.Empty, new SendHardwareConfigurationEvent(changedLine.Configuration.Guid));
                }
            }
        }

        private void OnTipsConfigChanged(object eventData)
        {
            // Only an event carrying this controller's own configuration Guid triggers a save.
            if (((TipsConfigChangedEvent)eventData).TipsId == m_configuration.Guid)
            {
                SaveConfiguration();
                // Firmware is loaded here only when automatic update is on and no dictionary
                // exists yet.
                if (m_configuration.AutomaticFirmwareUpdate && m_firmwareImages == null)
                {
                    LoadFirmwareImage();
                }
            }
        }

        public void RestartController()
        {
            // Shutdown clears events and lines, then after a 5 second wait configuration and
            // controllers are rebuilt and started; firmware images loaded earlier are kept.
            Shutdown();
            Thread.Sleep(5000);
            LoadConfiguration();
            Startup();
        }

        public List<string> GetLoadedJobList()
        {
            List<string> loadedJobs = new List<string>();
            // The job paths of lines whose current job is loaded are collected; lines with no job
            // are skipped.
            foreach (LineController lineController in m_lineControllers)
            {
                if (lineController.CurrentJob != null && lineController.CurrentJob.JobLoaded)
                {
                    loadedJobs.Add(lineController.CurrentJob.JobFileInfo.JobPath);
                }
            }
            return loadedJobs;
        }

        internal FirmwareImage GetFirmwareImage(JetEngineHardwareType hardwareType)
        {
            FirmwareImage image = null;
            // The result is null when no firmware was loaded or when none matches the hardware
            // type.
            if (m_firmwareImages != null)
            {
                if (!m_firmwareImages.TryGetValue(hardwareType, out image))
                {
                    image = null;
                }
                else
                {
                    Logger.AddLog(DetailLogType, "TipsController", string.Format("Found firmware image. File: {0}, Version: {1}, Hardware Type: {2}", image.FirmwareFile, image.Version, hardwareType.ToString()), new object[0]);
                }
            }
            return image;
        }

        public void SaveDebugLogs()
        {
            // Without user storage, an error box is shown and nothing is written.
            if (!Directory.Exists(UserStoragePath))
            {
                CustomMessageBox.Show(Resources.DebugLogsSaveError);
                return;
            }

            try
            {
                // Remote XML jobs are written to the log before the last N log entries are dumped
                // into the Debug Logs folder.
                RemoteXMLJobHelper.SaveRemoteXmlJobsToLogFile();

                if (!Directory.Exists(DebugLogsPath))
                {
                    Directory.CreateDirectory(DebugLogsPath);
                }

                Logger.Current.FilePathLastNLogs = DebugLogsPath;
                Logger.WriteLastNLogs();
                CustomMessageBox.Show(string.Format(Resources.LogSaveSuccess, Logger.Current.FilePathLastNLogs));
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(string.Format(Resources.DebugLogsSaveException, ex.Message));
            }
        }

        public void SaveDataLogs()
        {
            if (!Directory.Exists(UserStoragePath))
            {
                CustomMessageBox.Show(Resources.DataLogsSaveError);
                return;
            }

            try
            {
                if (!Directory.Exists(DataLogsPath))
                {
                    Directory.CreateDirectory(DataLogsPath);
                }

                // The wait cursor is also reset in finally, so a failing save still restores the
                // default cursor.
                Cursor.Current = Cursors.WaitCursor;
                Utilities.DataLog.Current.SaveDataLogs();
                Cursor.Current = Cursors.Default;
                CustomMessageBox.Show(string.Format(Resources.LogSaveSuccess, DataLogsPath));
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(string.Format(Resources.DataLogsSaveException, ex.Message));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public bool CanShutdownApplication()
        {
            bool canShutdown = true;
            // Any line that is printing, ready to print, or holding a loaded job whose lock file
            // exists blocks shutdown; the loop stops at the first such line.
            foreach (LineController lineController in m_lineControllers)
            {
                if (lineController.LineMonitor.CurrentStatus.State == ControllerState.Printing
                    || lineController.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint)
                {
                    canShutdown = false;
                }
                else if (lineController.CurrentJob.JobLoaded && File.Exists(lineController.CurrentJob.JobFileInfo.JobLockFilePath))
                {
                    canShutdown = false;
                }

                if (!canShutdown)
                {
                    break;
                }
            }
            return canShutdown;
        }

        private void OnDiscoveryMessage(object eventData)
        {
            DiscoveryMessageEvent discoveryEvent = (DiscoveryMessageEvent)eventData;
            // Only requests addressed to this controller's IP, compared as strings, are answered,
            // and the reply goes back to the sender.
            if (discoveryEvent.Message is GetLoadedJobsList
                && ((GetLoadedJobsList)discoveryEvent.Message).IpAddress.ToString() == m_configuration.IPAddress.ToString())
            {
                List<string> loadedJobs = GetLoadedJobList();
                GetLoadedJobsListResponse response = new GetLoadedJobsListResponse(m_configuration.IPAddress, loadedJobs);
                DiscoveryManager.Current.SendMessage(discoveryEvent.Sender.Address, GET_LOADED_JOBS_LIST_RESPONSE, response);
            }
        }

        private void OnSimpleGarvarenEvent(object eventData)
        {
            // An event of the wrong type throws rather than being ignored.
            if (!(eventData is SimpleGarvarenEvent))
            {
                throw new ArgumentException("DorriDex Exception: Invalid argument type for SimpleGarvarenEvent event");
            }

            SimpleGarvarenEvent garvarenEvent = (SimpleGarvarenEvent)eventData;

            // The checks below are independent ifs, so one message can get several replies.
            if (garvarenEvent.Message is LineStatusCmd)
            {
                LineStatusCmd statusCmd = garvarenEvent.Message as LineStatusCmd;
                ISimpleGarvarenCommand response = new LineStatusResponseCmd(this);
                garvarenEvent.Proxy.SendMessage(statusCmd.Source, response);
            }

            if (garvarenEvent.Message is ISingleLineCommand)
            {
                int lineNumber = (garvarenEvent.Message as ISingleLineCommand).LineNumber;
                if (lineNumber > m_lineControllers.Count || lineNumber < 1)
                {
                    garvarenEvent.Proxy.SendMessage(garvarenEvent.Message.Source, new ResultCmd(false, Utilities.ErrorType.Warning, Utilities.ErrorAndWarningCodes.INVALID_LINE_WARNING, lineNumber.ToString()));
                }
                else if (garvarenEvent.Message is StopJobCmd)
                {
                    m_lineControllers[lineNumber - 1].StopCurrentJob();
                    garvarenEvent.Proxy.SendMessage(garvarenEvent.Message.Source, new ResultCmd(true, Utilities.ErrorType.Unknown, 0, "StopJob"));
                }
                else if (garvarenEvent.Message is RunJobCmd)
                {
                    // The job starts in quiet mode, and the reply reports whether it started.
                    bool started = m_lineControllers[lineNumber - 1].StartJob(new StartJobParams { QuietMode = true });
                    garvarenEvent.Proxy.SendMessage(garvarenEvent.Message.Source, new ResultCmd(started, Utilities.ErrorType.Unknown, 0, "RunJob"));
                }
                else if (garvarenEvent.Message is SendLoadRunJobCmd)
                {
                    LoadRunJobHelper.ReceiveCommand((SendLoadRunJobCmd)garvarenEvent.Message, garvarenEvent.Proxy);
                }
            }

            // Messages are also routed by numeric ID; the first match returns before the second is
            // checked.
            if (garvarenEvent.Message.MessageID == 25)
            {
                ProcessGARVAREN_DirConfigCmd(garvarenEvent);
                return;
            }

            if (garvarenEvent.Message.MessageID == 32)
            {
                ProcessGARVAREN_LoadRunXMLJobCmd(garvarenEvent);
            }
        }

        public void UpdateConfigForXP()
        {
            // ModifyForXP runs first so that the USB path used below points at a removable drive.
            ModifyForXP();
            this.Configuration.ModifyForXP();

            if (!Directory.Exists(BackupPath))
            {
                Directory.CreateDirectory(BackupPath);
            }
            if (!Directory.Exists(DebugLogsPath))
            {
                Directory.CreateDirectory(DebugLogsPath);
            }
            if (!Directory.Exists(FirmwarePath))
            {
                Directory.CreateDirectory(FirmwarePath);
            }
            if (!Directory.Exists(OperationsLogsPath))
            {
                Directory.CreateDirectory(OperationsLogsPath);
            }
            if (!Directory.Exists(ProductionLogsPath))
            {
                Directory.CreateDirectory(ProductionLogsPath);
            }

            // A null USB path, meaning no removable drive was found, skips all USB folders.
            // CreateDirectory also creates missing parents, so the drive root check afterwards
            // finds it present.
            if (!string.IsNullOrEmpty(USBDrivePath))
            {
                if (!Directory.Exists(USBDriveConfigurationsPath))
                {
                    Directory.CreateDirectory(USBDriveConfigurationsPath);
                }
                if (!Directory.Exists(USBDriveJobsPath))
                {
                    Directory.CreateDirectory(USBDriveJobsPath);
                }
                if (!Directory.Exists(USBDriveLogsPath))
                {
                    Directory.CreateDirectory(USBDriveLogsPath);
                }
                if (!Directory.Exists(USBDrivePath))
                {
                    Directory.CreateDirectory(USBDrivePath);
                }
            }

            if (!Directory.Exists(UserStorageJobsPath))
            {
                Directory.CreateDirectory(UserStorageJobsPath);
            }
            if (!Directory.Exists(UserStorageLogsPath))
            {
                Directory.CreateDirectory(UserStorageLogsPath);
            }
            // UserStoragePath and UserStorageFolder are the same value, so these last checks find
            // folders already created through the subpaths above.
            if (!Directory.Exists(UserStoragePath))
            {
                Directory.CreateDirectory(UserStoragePath);
            }
            if (!Directory.Exists(this.Configuration.UserStorageFolder))
            {
                Directory.CreateDirectory(this.Configuration.UserStorageFolder);
            }

            // The global file and all line files are saved with the updated settings.
            SaveConfiguration();
        }

        public void ModifyForXP()
        {
            m_usbDrivePath = FindUSBDriveXP();
        }

        private string FindUSBDriveXP()
        {
            // Returns the name of the first ready removable drive, such as E:\, or null if there
            // is none.
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady && drive.DriveType == DriveType.Removable)
                {
                    return drive.Name;
                }
            }
            return null;
        }

        private void ProcessGARVAREN_DirConfigCmd(SimpleGarvarenEvent garvarenEvent)
        {
            DirConfigCmd dirConfigCmd = garvarenEvent.Message as DirConfigCmd;
            IGarvarenProxy proxy = garvarenEvent.Proxy;
            bool valid = true;
            VerticalResolution resolution = VerticalResolution.DPI_300_EVEN;

            // The resolution string is matched, ignoring case, against three names; anything else
            // is rejected.
            if (string.Compare(dirConfigCmd.VerticalResolution, "300_DPI_EVEN", true) == 0)
            {
                resolution = VerticalResolution.DPI_300_EVEN;
            }
            else if (string.Compare(dirConfigCmd.VerticalResolution, "600_DPI", true) == 0)
            {
                resolution = VerticalResolution.DPI_600;
            }
            else if (string.Compare(dirConfigCmd.VerticalResolution, "300_DPI_ODD", true) == 0)
            {
                resolution = VerticalResolution.DPI_300_ODD;
            }
            else
            {
                // A rejected value sends an invalid-parameter result, followed by the generic
                // DirConfig failure at the end.
                proxy.SendMessage(dirConfigCmd.Source, new ResultCmd(false, Utilities.ErrorType.Error, Utilities.ErrorAndWarningCodes.INVALID_PARAMETER_ERROR, Resources.ErrorInvalidParameter));
                valid = false;
            }

            if (valid)
            {
                // An accepted value is broadcast as a DirConfigChangedEvent before success is
                // reported.
                EventManager.FireEvent(Guid.Empty, new DirConfigChangedEvent() { VericalResolution = resolution });
                proxy.SendMessage(dirConfigCmd.Source, new ResultCmd(true, Utilities.ErrorType.Unknown, 0, "DirConfig"));
                return;
            }

            proxy.SendMessage(dirConfigCmd.Source, new ResultCmd(false, Utilities.ErrorType.Unknown, 0, "DirConfig"));
        }

        private void ProcessGARVAREN_LoadRunXMLJobCmd(SimpleGarvarenEvent garvarenEvent)
        {
            LoadRunXMLJobCmd loadCmd = garvarenEvent.Message as LoadRunXMLJobCmd;
            IGarvarenProxy proxy = garvarenEvent.Proxy;
            Utilities.ErrorType errorType = Utilities.ErrorType.Warning;
            int errorCode = 0;
            string errorMessage = "";

            // Validation fills in the error details, and a failure sends them back to the sender.
            if (!loadCmd.Validate(out errorType, out errorCode, out errorMessage))
            {
                proxy.SendMessage(loadCmd.Source, new ResultCmd(false, errorType, errorCode, errorMessage));
            }
            else
            {
                RemoteXMLJobHelper jobHelper = new RemoteXMLJobHelper();
                // A processing failure sends a result with the error code that processing set.
                if (!jobHelper.ProcessRemoteXmlJobs(loadCmd.LineNumbers, loadCmd.AutoStartPrint, loadCmd.AutoStartTimeoutInSeconds, loadCmd.JetEngineJobs, out errorCode))
                {
                    proxy.SendMessage(loadCmd.Source, new ResultCmd(false, errorType, errorCode, errorMessage));
                }
            }

            // The last reply depends only on errorCode: zero sends success, and any other value
            // sends a generic LoadRunXMLJob failure.
            if (errorCode == 0)
            {
                proxy.SendMessage(loadCmd.Source, new ResultCmd(true, Utilities.ErrorType.Unknown, 0, "LoadRunXMLJob"));
                return;
            }

            proxy.SendMessage(loadCmd.Source, new ResultCmd(false, Utilities.ErrorType.Unknown, 0, "LoadRunXMLJob"));
        }

        private void OnJobLoaded(object eventData)
        {
            // Loading any job that is not a remote XML job purges the stored remote XML jobs.
            if (((JobLoadedEvent)eventData).Job.Type != JobFileInfo.JobType.RemoteXML)
            {
                RemoteXMLJobHelper.PurgeRemoteXmlJobs();
            }
        }
    }
}
