using System;
using System.IO;
using System.Xml;

using LorneZo.Properties;

using FenleZo.Database;
using FenleZo.UI.CE;
using System.Drawing;

namespace LorneZo.Configuration
{
    /// <summary>
    /// Manages OEM specific configuration.
    /// </summary>
    public class OemSettings
    {
        // config file name containing OEM settings
        const string ConfigFile = "custom.config";

        // the singleton instance of OemSettings
        static OemSettings m_oemSettings = null;

        string _folderName = null;

        #region settings
        Oem m_oem;
        int m_maxLines;
        int m_maxJetEngines;
        string m_defaultLanguage;
        SystemUnit m_defaultSystemUnit;
        PrintSpeedDisplayUnit m_defaultPrintSpeedDisplayUnit;
        bool m_defaultDisablePenTestErrors;
        bool m_defaultDisablePenTestWarnings;
        string m_defaultUIName;
        string m_productName = "";
        float m_defaultDriveVoltage;
        string m_defaultPassword;
        string m_jetEngineLabel;
        string m_jetEngineShortLabel;
        bool m_allowToEditPenGroups;
        bool m_supportBulkInk;
        bool m_supportPrintControllerOnly;
        bool m_supportDoubleSpeedPrinting;
        bool m_supportExternalIO;
        bool m_supportSensorSensorEncoderMode;
        bool m_supportPowerUpDelay;
        double m_maxEncoderSpeedAllowed;
        string m_storageRootFolder;
        string m_ceProductInstallFolder;
        bool m_supportAutoGenerateSensorMode;
        bool m_supportAutoEncoderMode;
        bool m_showIPAddress;
        bool m_allowToExportConfiguration;
        bool m_supportMultipleLanguages;
        bool m_showDefaultPenMounting;
        InkSupplyType m_defaultInkSupplyType;
        bool m_showIOConfiguration;
        bool m_showDriveParameters;
        string m_defaultDriveParametersLabel;
        bool m_showOutputStatus;
        bool m_defaultPageSyncChecking;

        #endregion

        OemSettings(string folderName)
        {
            _folderName = folderName;
            Initialize();
        }

        /// <summary>
        /// Create the instance of OemSettings.
        /// The instance will be initialized with specified folder path.
        /// 
        /// If the specified folder doesn't exists, OemSettings will be set to Dorridex default settings.
        /// If the the file doesn't exists, OemSettings will be set to Dorridex default settings.
        /// 
        /// </summary>
        /// <param name="folderName">path to the folder containing the configuration file</param>
        public static void CreateInstance(string folderName)
        {
            // Only the first call creates the instance. Later calls keep the first folder and do
            // not reload the file, even if they pass a different folder.
            if (m_oemSettings == null)
            {
                // The constructor has already applied the Dorridex defaults, so Load starts from a
                // complete set of values. It only overwrites them when the file parses fully.
                m_oemSettings = new OemSettings(folderName);
                m_oemSettings.Load();
            }
        }

        public static void CreateDefaultInstance()
        {
            if (m_oemSettings == null)
            {
                // No file is read and no message is shown here, so the instance keeps the Dorridex
                // defaults. The folder is empty, so GetCustomConfigFilePath returns the bare name
                // "custom.config", which resolves against the working directory.
                m_oemSettings = new OemSettings(string.Empty);
            }
        }

        /// <summary>
        /// Access OemSettings singleton instance.
        /// </summary>
        public static OemSettings Current
        {
            get
            {
                if (m_oemSettings == null)
                {
                    // Every caller depends on CreateInstance or CreateDefaultInstance having run
                    // first. Reading Current before that throws instead of returning null.
                    throw new ApplicationException("OemSettings should be initialized first");
                }
                return m_oemSettings;
            }
        }

        #region public properties

        /// <summary>
        /// Gets the oem.
        /// </summary>
        /// <value>The oem.</value>
        public Oem Oem
        {
            get { return m_oem; }
        }

        /// <summary>
        /// Gets the maximum number of lines.
        /// </summary>
        /// <value>The maximum number of lines.</value>
        public int MaxLines
        {
            get { return m_maxLines; }
        }

        /// <summary>
        /// Gets the maximum number of jet engines per line.
        /// </summary>
        /// <value>The maximum number of jet engines per line.</value>
        public int MaxJetEngines
        {
            get { return m_maxJetEngines; }
        }

        /// <summary>
        /// Gets the default language.
        /// </summary>
        /// <value>The default language.</value>
        public string DefaultLanguage
        {
            get { return m_defaultLanguage; }
        }

        /// <summary>
        /// Gets the default system unit.
        /// </summary>
        /// <value>The default system unit.</value>
        public SystemUnit DefaultSystemUnit
        {
            get { return m_defaultSystemUnit; }
        }

        /// <summary>
        /// Gets the default PrintSpeedDisplayUnit.
        /// </summary>
        /// <value>The default PrintSpeedDisplayUnit.</value>
        public PrintSpeedDisplayUnit DefaultPrintSpeedDisplayUnit
        {
            get { return m_defaultPrintSpeedDisplayUnit; }
        }

        /// <summary>
        /// Gets the default disable pen test generation of errors.
        /// </summary>
        /// <value>The default disable pen test generation of errors.</value>
        public bool DefaultDisablePenTestErrors
        {
            get { return m_defaultDisablePenTestErrors; }
        }

        /// <summary>
        /// Gets the default disable pen test generation of warnings.
        /// </summary>
        /// <value>The default disable pen test generation of warnings.</value>
        public bool DefaultDisablePenTestWarnings
        {
            get { return m_defaultDisablePenTestWarnings; }
        }

        /// <summary>
        /// Gets the default UI name.
        /// </summary>
        /// <value>The name of the UI.</value>
        public string DefaultUIName
        {
            get { return m_defaultUIName; }
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public string ProductName
        {
            get { return m_productName; }
        }

        /// <summary>
        /// Gets the default drive voltage.
        /// </summary>
        /// <value>The default drive voltage.</value>
        public float DefaultDriveVoltage
        {
            get { return m_defaultDriveVoltage; }
        }

        /// <summary>
        /// Gets the default password.
        /// </summary>
        /// <value>The default password.</value>
        public string DefaultPassword
        {
            get { return m_defaultPassword; }
        }

        /// <summary>
        /// Gets the jet engine label.
        /// Ej. JetEngine
        /// </summary>
        /// <value>The jet engine label.</value>
        public string JetEngineLabel
        {
            get { return m_jetEngineLabel; }
        }

        /// <summary>
        /// Gets the jet engine short label.
        /// Ej. JE{0}
        /// </summary>
        /// <value>The jet engine short label.</value>
        public string JetEngineShortLabel
        {
            get { return m_jetEngineShortLabel; }
        }

        /// <summary>
        /// Determines if this OEM allows to edit the pen groups.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if allow to edit pen groups; otherwise, <c>No</c>.
        /// </value>
        public bool AllowToEditPenGroups
        {
            get { return m_allowToEditPenGroups; }
        }

        /// <summary>
        /// Determines if this OEM supports barrel and bulk inks.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if supports bulk inks; otherwise, <c>No</c>.
        /// </value>
        public bool SupportBulkInk
        {
            get { return m_supportBulkInk; }
        }

        /// <summary>
        /// Determines if this OEM supports printing with print controller only.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if it supports printing with print controller only; otherwise, <c>No</c>.
        /// </value>
        public bool SupportPrintControllerOnly
        {
            get { return m_supportPrintControllerOnly; }
        }

        /// <summary>
        /// Determines if OEM supports double speed printing.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if it supports double speed printing; otherwise, <c>No</c>.
        /// </value>
        public bool SupportDoubleSpeedPrinting
        {
            get { return m_supportDoubleSpeedPrinting; }
        }

        /// <summary>
        /// Determines if this OEM supports external I/O configuration.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if it supports external I/O configuration; otherwise, <c>No</c>.
        /// </value>
        public bool SupportExternalIO
        {
            get { return m_supportExternalIO; }
        }

        /// <summary>
        /// Determines if it supports sensor and encoder print mode.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if it supports sensor and encoder print mode; otherwise, <c>No</c>.
        /// </value>
        public bool SupportSensorSensorEncoderMode
        {
            get { return m_supportSensorSensorEncoderMode; }
        }

        /// <summary>
        /// Determines if OEM supports powering up with delay configuration setting.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if it supports powering up with delay configuration setting; otherwise, <c>No</c>.
        /// </value>
        public bool SupportPowerUpDelay
        {
            get { return m_supportPowerUpDelay; }
        }

        /// <summary>
        /// Gets the maximum encoder speed allowed.
        /// </summary>
        /// <value>The maximum encoder speed allowed.</value>
        public double MaxEncoderSpeedAllowed
        {
            get { return m_maxEncoderSpeedAllowed; }
        }

        /// <summary>
        /// Gets the storage root folder.
        /// </summary>
        /// <value>The storage root folder.</value>
        public string StorageRootFolder
        {
            get { return m_storageRootFolder; }
        }

        /// <summary>
        /// Gets the CE product install folder.
        /// </summary>
        /// <value>The CE product install folder.</value>
        public string CEProductInstallFolder
        {
            get { return m_ceProductInstallFolder; }
        }

        /// <summary>
        /// Determines that OEM supports auto generated sensor mode.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM supports auto generated sensor mode; otherwise, <c>No</c>.
        /// </value>
        public bool SupportAutoGenerateSensorMode
        {
            get { return m_supportAutoGenerateSensorMode; }
        }

        /// <summary>
        /// Determines if OEM supports auto generated encoder mode.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if [support auto encoder mode]; otherwise, <c>No</c>.
        /// </value>
        public bool SupportAutoEncoderMode
        {
            get { return m_supportAutoEncoderMode; }
        }

        /// <summary>
        /// Determines if OEM supports showing the IP address in the GroupAdvSetting page.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM supports showing the IP address; otherwise, <c>No</c>.
        /// </value>
        public bool ShowIPAddress
        {
            get { return m_showIPAddress; }
        }

        /// <summary>
        /// Determines if OEM allows to export/import system configuration.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM allows to export/import system configuration; otherwise, <c>No</c>.
        /// </value>
        public bool AllowToExportConfiguration
        {
            get { return m_allowToExportConfiguration; }
        }

        /// <summary>
        /// Determines if OEM supports switching in between multiple languages.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM supports multiple languages; otherwise, <c>No</c>.
        /// </value>
        public bool SupportMultipleLanguages
        {
            get { return m_supportMultipleLanguages; }
        }

        /// <summary>
        /// Determines that OEM supports defaulting pen mounting configurations.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM supports defaulting pen mounting configurations; otherwise, <c>No</c>.
        /// </value>
        public bool ShowDefaultPenMounting
        {
            get { return m_showDefaultPenMounting; }
        }

        /// <summary>
        /// Gets the type of the default ink supply.
        /// </summary>
        /// <value>The type of the default ink supply.</value>
        public InkSupplyType DefaultInkSupplyType
        {
            get { return m_defaultInkSupplyType; }
        }

        /// <summary>
        /// Determines that OEM supports showing IO configuration page.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM supports show IO configuration page; otherwise, <c>No</c>.
        /// </value>
        public bool ShowIOConfiguration
        {
            get { return m_showIOConfiguration; }
        }

        /// <summary>
        /// Determines that OEM supports showing jet drive configuration page.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM supports show jet drive configuration; otherwise, <c>No</c>.
        /// </value>
        public bool ShowDriveParameters
        {
            get { return m_showDriveParameters; }
        }

        /// <summary>
        /// Gets the default drive parameters label.
        /// </summary>
        /// <value>The default drive parameters label.</value>
        public string DefaultDriveParametersLabel
        {
            get { return m_defaultDriveParametersLabel; }
        }

        /// <summary>
        /// Determines if OEM supports showing output status in the jet status bar.
        /// </summary>
        /// <value>
        /// <c>Yes</c> if OEM support shows output status; otherwise, <c>No</c>.
        /// </value>
        public bool ShowOutputStatus
        {
            get { return m_showOutputStatus; }
        }

        /// <summary>
        /// Gets a value indicating whether [default page sync checking].
        /// </summary>
        /// <value><c>true</c> if [default page sync checking]; otherwise, <c>false</c>.</value>
        public bool DefaultPageSyncChecking
        {
            get { return m_defaultPageSyncChecking; }
        }

        /// <summary>
        /// Gets or sets the splash image.
        /// </summary>
        /// <value>The splash image.</value>
        public Bitmap SplashImage { get; set; }

        /// <summary>
        /// Gets or sets the background image.
        /// </summary>
        /// <value>The background image.</value>
        public Bitmap BackgroundImage { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public Icon Icon { get; set; }

        /// <summary>
        /// Gets the company address.
        /// </summary>
        /// <value>The address.</value>
        public string Address { get; private set; }

        /// <summary>
        /// Gets the support info.
        /// </summary>
        /// <value>The support info.</value>
        public string SupportInfo { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the GARVAREN solo setting is enabled.
        /// </summary>
        public bool GarvarenSolo { get; private set; }
        #endregion

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Each field gets a value here before Load runs. A failed or partial load therefore
            // never leaves an unset field behind.
            InitializeToDorridexDefaults(); // default default
        }

        /// <summary>
        /// This sets the profile for Oem.HP. It leaves Address, SupportInfo, GarvarenSolo and the images
        /// as they were, so they must already hold values before it is called.
        /// </summary>
        private void InitializeToHPDefaults()
        {
            
            m_oem = Oem.HP;
            m_maxLines = 1;
            m_maxJetEngines = 2;
            m_defaultLanguage = "Chinese (Simplified)";
            m_defaultSystemUnit = SystemUnit.Metric;
            m_defaultPrintSpeedDisplayUnit = PrintSpeedDisplayUnit.MetersPerMinute;
            m_defaultDisablePenTestErrors = true;
            m_defaultDisablePenTestWarnings = true;
            m_defaultUIName = "HP UI";
            m_defaultDriveVoltage = 11;
            m_defaultPassword = "<oem-default-password>";
            // The labels and product name come from resources, so they follow the resource culture
            // in effect when this runs.
            m_jetEngineLabel = Resources.PrintEngineLabel;
            m_jetEngineShortLabel = Resources.PrintEngineShortName;
            m_productName = Resources.ProductNameHP;
            m_allowToEditPenGroups = false;
            m_supportBulkInk = false;
            m_supportPrintControllerOnly = true;
            m_supportDoubleSpeedPrinting = false;
            m_supportExternalIO = false;
            m_supportSensorSensorEncoderMode = false;
            m_supportPowerUpDelay = false;
            m_maxEncoderSpeedAllowed = 13.2;
            m_storageRootFolder = "ICoder\\";
            m_ceProductInstallFolder = "\\harddisk\\ICoder UI\\";
            m_supportAutoGenerateSensorMode = false;
            m_supportAutoEncoderMode = false;
            m_showIPAddress = true;
            m_allowToExportConfiguration = true;
            m_supportMultipleLanguages = true;
            m_showDefaultPenMounting = true;
            m_defaultInkSupplyType = InkSupplyType.Cartridge;
            m_showIOConfiguration = true;
            m_showDriveParameters = true;
            m_showOutputStatus = true;
            m_defaultDriveParametersLabel = "";
            m_defaultPageSyncChecking = false;
        }

        /// <summary>
        /// Initializes to dorridex defaults.
        /// </summary>
        public void InitializeToDorridexDefaults()
        {
            // These defaults cover every field that Load reads except the images. The catch in
            // Load relies on that to return to a consistent state.
            m_oem = Oem.DorriDex;
            m_maxLines = 4;
            m_maxJetEngines = 4;
            m_allowToEditPenGroups = true;
            m_supportSensorSensorEncoderMode = true;
            m_showIPAddress = true;
            m_showDefaultPenMounting = true;
            m_supportPowerUpDelay = true;
            m_supportDoubleSpeedPrinting = true;
            m_defaultInkSupplyType = InkSupplyType.Cartridge;
            m_showIOConfiguration = true;
            m_supportPrintControllerOnly = false;
            m_defaultDriveParametersLabel = "";
            m_showOutputStatus = true;
            m_defaultDisablePenTestErrors = false;
            m_defaultDisablePenTestWarnings = false;
            m_defaultPageSyncChecking = false;
            m_defaultUIName = "inc.jet GARVAREN UI";
            m_allowToExportConfiguration = true;
            m_showDriveParameters = true;
            m_supportMultipleLanguages = false;
            m_defaultLanguage = "English";
            m_defaultSystemUnit = SystemUnit.Imperial;
            m_defaultPrintSpeedDisplayUnit = PrintSpeedDisplayUnit.InchesPerSecond;
            // The f suffix is required because the field is a float. The value 10.6 is stored with
            // float precision.
            m_defaultDriveVoltage = 10.6f;
            m_defaultPassword = "<default-password>";
            m_jetEngineLabel = Resources.JetEngineLabel;
            m_jetEngineShortLabel = Resources.JetEngineShortName;
            m_productName = Resources.ProductName;
            Address = "";
            // The support text spans several lines separated by CRLF, so it is shown as a block.
            SupportInfo = "Technical Support:\r\nVoice: (555) 010-0100\r\nFax: (555) 010-0199\r\nEmail: support@vendor.example";
            m_supportBulkInk = true;
            m_supportExternalIO = true;
            m_maxEncoderSpeedAllowed = 15;
            // Both folders end in a backslash, so callers can append a file name to them directly.
            m_storageRootFolder = "inc.jet GARVAREN\\";
            m_ceProductInstallFolder = "\\harddisk\\GARVAREN Director\\";
            m_supportAutoGenerateSensorMode = true;
            m_supportAutoEncoderMode = true;
            GarvarenSolo = false;
        }

        #region public functions

        /// <summary>
        /// Gets the default name of the line, based on an OEM and line number.
        /// </summary>
        /// <param name="lineNumber">The line number in base-1 (1, 2, 3, etc).</param>
        /// <returns>Default line name</returns>
        public string GetDefaultLineName(int lineNumber)
        {
            string name = "";
            // Oem.HP gets an empty line name. Every other Oem formats the LineNumberLabel resource
            // with the 1-based number, so line 2 fills {0} with 2.
            if (m_oem != Oem.HP)
            {
                name = String.Format(Resources.LineNumberLabel, lineNumber);
            }
            return name;
        }

        /// <summary>
        /// Gets the short-cut name of jet engine, based on the jet number.
        /// </summary>
        /// <param name="jetEngineNumber">The jet engine number.</param>
        /// <returns>short-cut name</returns>
        public string GetJetEngineShortName(int jetEngineNumber)
        {
            // The short label is a composite format string. With "JE{0}" and jet engine 3, the
            // result is "JE3". A label with no placeholder returns the same text for every engine,
            // and stray braces make String.Format throw FormatException.
            return String.Format(m_jetEngineShortLabel, jetEngineNumber);
        }
        #endregion

        /// <summary>
        /// Gets the full path to the custom config file. You can customize this file to 
        /// incorporate various UI elements.
        /// </summary>
        /// <returns>Full path to the custom config file</returns>
        public String GetCustomConfigFilePath()
        {
            // With the empty folder from CreateDefaultInstance, this is just the file name,
            // relative to the working directory.
            return Path.Combine(_folderName, ConfigFile);
        }

        #region private methods

        /// <summary>
        /// Loads the configration from an xml file.
        /// </summary>
        private void Load()
        {
            // The existence check comes before the try, so a missing file gets its own message
            // instead of an exception text.
            string pathToFile = Path.Combine(_folderName, ConfigFile);
            if (!File.Exists(pathToFile))
            {
                // A missing file is reported and then treated like an unreadable one, with the
                // Dorridex defaults reapplied.
                string msg = String.Format(Resources.LoadingDefaultOemConfig, String.Format("{0}\r\nFile does not exists.", ConfigFile));
                CustomMessageBox.Show(msg);
                InitializeToDorridexDefaults();
                return;
            }
	        
            try
            {
                var xmlDoc = new XmlDocument();
                // With no resolver, the document loader does not fetch external DTDs or entities
                // named in the file. Only the inline content is used.
                xmlDoc.XmlResolver = null;
                var xmlHelper = new XmlHelper();
                // The file content goes through XmlHelper.DecryptXml and comes back as a string.
                // LoadXml parses that string, not the raw file.
                xmlDoc.LoadXml(xmlHelper.DecryptXml(pathToFile, false));

                // All reads below can throw if a tag is missing, text will not convert, or an
                // image will not decode. Any such exception jumps to the catch, which reapplies
                // the Dorridex defaults to every field it sets. Values read before the failure are
                // then replaced.
                m_maxLines = Convert.ToInt32(GetNodeValue(xmlDoc, ConfigXml.MaxLines.ToString()));
                m_maxJetEngines = Convert.ToInt32(GetNodeValue(xmlDoc, ConfigXml.MaxJetEngines.ToString()));
                m_defaultLanguage = GetNodeValue(xmlDoc, ConfigXml.DefaultLanguage.ToString());
                // Enum.Parse is case-sensitive here and also accepts numeric text, so "1" maps to
                // the member with value 1. An unknown name throws ArgumentException.
                m_defaultSystemUnit =
                    (SystemUnit)System.Enum.Parse(typeof(SystemUnit), GetNodeValue(xmlDoc, ConfigXml.DefaultSystemUnit.ToString()));
                m_defaultPrintSpeedDisplayUnit =
                    (PrintSpeedDisplayUnit)System.Enum.Parse(typeof(PrintSpeedDisplayUnit), GetNodeValue(xmlDoc, ConfigXml.DefaultPrintSpeedDisplayUnit.ToString()));
                // Convert.ToBoolean accepts "True" or "False" in any letter case, ignoring
                // surrounding spaces. Any other text, including "1" or "yes", throws
                // FormatException.
                m_defaultDisablePenTestErrors = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.DefaultDisablePenTestErrors.ToString()));
                m_defaultDisablePenTestWarnings = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.DefaultDisablePenTestWarnings.ToString()));
                m_defaultUIName = GetNodeValue(xmlDoc, ConfigXml.DefaultUIName.ToString());
                // The voltage is parsed with the invariant culture, so "10.6" reads as 10.6 on
                // every machine, whatever its regional settings.
                m_defaultDriveVoltage = Convert.ToSingle(GetNodeValue(xmlDoc, ConfigXml.DefaultDriveVoltage.ToString()), System.Globalization.CultureInfo.InvariantCulture);
                m_defaultPassword = GetNodeValue(xmlDoc, ConfigXml.DefaultPassword.ToString());
                m_jetEngineLabel = GetNodeValue(xmlDoc, ConfigXml.JetEngineLabel.ToString());
                m_jetEngineShortLabel = GetNodeValue(xmlDoc, ConfigXml.JetEngineShortLabel.ToString());
                m_productName = GetNodeValue(xmlDoc, ConfigXml.ProductName.ToString());
                Address = GetNodeValue(xmlDoc, ConfigXml.Address.ToString());
                SupportInfo = GetNodeValue(xmlDoc, ConfigXml.SupportInfo.ToString());
                m_allowToEditPenGroups = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.AllowToEditPenGroups.ToString()));
                m_supportBulkInk = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportBulkInk.ToString()));
                m_supportPrintControllerOnly = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportPrintControllerOnly.ToString()));
                m_supportDoubleSpeedPrinting = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportDoubleSpeedPrinting.ToString()));
                m_supportExternalIO = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportExternalIO.ToString()));
                // The XML tag is SupportSensorEncoderMode, while the field name repeats "Sensor".
                // The file must use the tag spelling.
                m_supportSensorSensorEncoderMode = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportSensorEncoderMode.ToString()));
                m_supportPowerUpDelay = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportPowerUpDelay.ToString()));
                // This value is parsed with the invariant culture, like the voltage, so "13.2"
                // reads as 13.2 on every machine.
                m_maxEncoderSpeedAllowed = Convert.ToDouble(GetNodeValue(xmlDoc, ConfigXml.MaxEncoderSpeedAllowed.ToString()), System.Globalization.CultureInfo.InvariantCulture);
                m_storageRootFolder = GetNodeValue(xmlDoc, ConfigXml.StorageRootFolder.ToString());
                m_ceProductInstallFolder = GetNodeValue(xmlDoc, ConfigXml.CEProductInstallFolder.ToString());
                m_supportAutoGenerateSensorMode = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportAutoGenerateSensorMode.ToString()));
                m_supportAutoEncoderMode = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportAutoEncoderMode.ToString()));
                m_showIPAddress = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowIPAddress.ToString()));
                m_allowToExportConfiguration = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.AllowToExportConfiguration.ToString()));
                m_supportMultipleLanguages = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.SupportMultipleLanguages.ToString()));
                m_showDefaultPenMounting = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowDefaultPenMounting.ToString()));
                m_defaultInkSupplyType =
                    (InkSupplyType)System.Enum.Parse(typeof(InkSupplyType), GetNodeValue(xmlDoc, ConfigXml.DefaultInkSupplyType.ToString()));
                m_showIOConfiguration = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowIOConfiguration.ToString()));
                m_showDriveParameters = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowDriveParameters.ToString()));
                m_showOutputStatus = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.ShowOutputStatus.ToString()));
                m_defaultDriveParametersLabel = GetNodeValue(xmlDoc, ConfigXml.DefaultDriveParametersLabel.ToString());
                m_defaultPageSyncChecking = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.DefaultPageSyncChecking.ToString()));
                
                {
                    // Each image is stored as Base64 text in its tag. An empty tag decodes to zero
                    // bytes, and the Bitmap or Icon constructor then throws, which sends Load to
                    // the defaults.
                    var stream = new MemoryStream();
                    var buf=Convert.FromBase64String(GetNodeValue(xmlDoc, ConfigXml.SplashImage.ToString()));
                    stream.Write(buf, 0, buf.Length);
                    stream.Position = 0;
                    SplashImage = new Bitmap(stream);

                    stream = new MemoryStream();
                    buf = Convert.FromBase64String(GetNodeValue(xmlDoc, ConfigXml.BackgroundImage.ToString()));
                    stream.Write(buf, 0, buf.Length);
                    stream.Position = 0;
                    BackgroundImage = new Bitmap(stream);

                    stream = new MemoryStream();
                    buf = Convert.FromBase64String(GetNodeValue(xmlDoc, ConfigXml.Icon.ToString()));
                    stream.Write(buf, 0, buf.Length);
                    // Icon reads from the current stream position. After Write the position is at
                    // the end, so the stream is rewound first.
                    stream.Position = 0;
                    Icon = new Icon(stream);
                }
                
                // GarvarenSolo is the only optional tag. When it is absent, the fallback text "False"
                // converts to false instead of throwing.
                GarvarenSolo = Convert.ToBoolean(GetNodeValue(xmlDoc, ConfigXml.GarvarenSolo.ToString(), Convert.ToString(false)));
            }
            catch (Exception ex)
            {
                // The error text from the exception is appended to the message so the operator can
                // see which tag or value failed before the defaults are applied.
                string msg = string.Format(Resources.LoadingDefaultOemConfig, ConfigFile) + "\r\nERROR: " + ex.Message;
                CustomMessageBox.Show(msg);
                InitializeToDorridexDefaults();
            }
        }

        /// <summary>
        /// Saves the configuration into an xml file.
        /// </summary>
        private void Save()
        {
            var xmlHelper = new XmlHelper();
            #region save default custom.config file

            // create doc
            XmlDocument d = new XmlDocument();
            XmlDeclaration xmldecl;
            XmlElement root;
            // The document shape is a declaration, then the LookAndFeel root, then one Parameters
            // element. GetNodeValue reads from that same shape.
            xmldecl = d.CreateXmlDeclaration("1.0", "utf-8", null);
            root = d.CreateElement("LookAndFeel");
            d.InsertBefore(xmldecl, d.DocumentElement);
            d.AppendChild(root);

            //create parameters node
            XmlNode parameters = d.CreateNode(XmlNodeType.Element, "Parameters", "");
            // The Parameters element must be attached before any SetNodeValue call, because
            // SetNodeValue looks it up under the root.
            d.DocumentElement.AppendChild(parameters);

            // The tags are written in the same order as Load reads them. Load finds tags by name,
            // so the order in the file is not required.
            SetNodeValue(d, ConfigXml.MaxLines.ToString(), m_maxLines);
            SetNodeValue(d, ConfigXml.MaxJetEngines.ToString(), m_maxJetEngines);
            SetNodeValue(d, ConfigXml.DefaultLanguage.ToString(), m_defaultLanguage);
            SetNodeValue(d, ConfigXml.DefaultSystemUnit.ToString(), m_defaultSystemUnit);
            SetNodeValue(d, ConfigXml.DefaultPrintSpeedDisplayUnit.ToString(), m_defaultPrintSpeedDisplayUnit);
            SetNodeValue(d, ConfigXml.DefaultDisablePenTestErrors.ToString(), m_defaultDisablePenTestErrors);
            SetNodeValue(d, ConfigXml.DefaultDisablePenTestWarnings.ToString(), m_defaultDisablePenTestWarnings);
            SetNodeValue(d, ConfigXml.DefaultUIName.ToString(), m_defaultUIName);
            // The float is written with ToString in the current culture. Load reads this tag with
            // the invariant culture, so a comma separator written here will not read back as the
            // same value.
            SetNodeValue(d, ConfigXml.DefaultDriveVoltage.ToString(), m_defaultDriveVoltage);
            SetNodeValue(d, ConfigXml.DefaultPassword.ToString(), m_defaultPassword);
            SetNodeValue(d, ConfigXml.JetEngineLabel.ToString(), m_jetEngineLabel);
            SetNodeValue(d, ConfigXml.JetEngineShortLabel.ToString(), m_jetEngineShortLabel);
            SetNodeValue(d, ConfigXml.ProductName.ToString(), m_productName);
            SetNodeValue(d, ConfigXml.Address.ToString(), Address);
            SetNodeValue(d, ConfigXml.SupportInfo.ToString(), SupportInfo);
            SetNodeValue(d, ConfigXml.AllowToEditPenGroups.ToString(), m_allowToEditPenGroups);
            SetNodeValue(d, ConfigXml.SupportBulkInk.ToString(), m_supportBulkInk);
            SetNodeValue(d, ConfigXml.SupportPrintControllerOnly.ToString(), m_supportPrintControllerOnly);
            SetNodeValue(d, ConfigXml.SupportDoubleSpeedPrinting.ToString(), m_supportDoubleSpeedPrinting);
            SetNodeValue(d, ConfigXml.SupportExternalIO.ToString(), m_supportExternalIO);
            SetNodeValue(d, ConfigXml.SupportSensorEncoderMode.ToString(), m_supportSensorSensorEncoderMode);
            SetNodeValue(d, ConfigXml.SupportPowerUpDelay.ToString(), m_supportPowerUpDelay);
            SetNodeValue(d, ConfigXml.MaxEncoderSpeedAllowed.ToString(), m_maxEncoderSpeedAllowed);
            SetNodeValue(d, ConfigXml.StorageRootFolder.ToString(), m_storageRootFolder);
            SetNodeValue(d, ConfigXml.CEProductInstallFolder.ToString(), m_ceProductInstallFolder);
            SetNodeValue(d, ConfigXml.SupportAutoGenerateSensorMode.ToString(), m_supportAutoGenerateSensorMode);
            SetNodeValue(d, ConfigXml.SupportAutoEncoderMode.ToString(), m_supportAutoEncoderMode);
            SetNodeValue(d, ConfigXml.ShowIPAddress.ToString(), m_showIPAddress);
            SetNodeValue(d, ConfigXml.AllowToExportConfiguration.ToString(), m_allowToExportConfiguration);
            SetNodeValue(d, ConfigXml.SupportMultipleLanguages.ToString(), m_supportMultipleLanguages);
            SetNodeValue(d, ConfigXml.ShowDefaultPenMounting.ToString(), m_showDefaultPenMounting);
            SetNodeValue(d, ConfigXml.DefaultInkSupplyType.ToString(), m_defaultInkSupplyType);
            SetNodeValue(d, ConfigXml.ShowIOConfiguration.ToString(), m_showIOConfiguration);
            SetNodeValue(d, ConfigXml.ShowDriveParameters.ToString(), m_showDriveParameters);
            SetNodeValue(d, ConfigXml.ShowOutputStatus.ToString(), m_showOutputStatus);
            SetNodeValue(d, ConfigXml.DefaultDriveParametersLabel.ToString(), m_defaultDriveParametersLabel);
            SetNodeValue(d, ConfigXml.DefaultPageSyncChecking.ToString(), m_defaultPageSyncChecking);
            SetNodeValue(d, ConfigXml.GarvarenSolo.ToString(), GarvarenSolo);

            // save file
            d.Save(Path.Combine(_folderName, ConfigFile));
            #endregion
        }
     
        /// <summary>
        /// Gets the node value from an xml.
        /// </summary>
        /// <param name="xmlDoc">XmlDocument instance.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <returns>Node value</returns>
        private string GetNodeValue(XmlDocument xmlDoc, string nodeName)
        {
            // If the root has no Parameters element, the indexer returns null and this line throws
            // NullReferenceException. Load catches that as well.
            if (xmlDoc.DocumentElement["Parameters"][nodeName] == null)
                throw new ApplicationException("Configuration file is missing a tag: " + nodeName);

            // InnerText joins all text under the element, so a tag with child elements yields
            // their combined text.
            return xmlDoc.DocumentElement["Parameters"][nodeName].InnerText;
        }

        /// <summary>
        /// This overload is for optional tags. An absent tag returns defaultValue, but a present
        /// tag with empty text returns an empty string.
        /// </summary>
        private string GetNodeValue(XmlDocument xmlDoc, string nodeName, string defaultValue)
        {
            if (xmlDoc.DocumentElement["Parameters"][nodeName] == null)
                return defaultValue;

            return xmlDoc.DocumentElement["Parameters"][nodeName].InnerText;
        }
        /// <summary>
        /// Sets the node value to an xml.
        /// </summary>
        /// <param name="xmlDoc">XmlDocument instance.</param>
        /// <param name="nodeName">Name of the node.</param>
        /// <param name="value">The value.</param>
        private void SetNodeValue(XmlDocument xmlDoc, string nodeName, object value)
        {
            // A new element is appended on every call, so setting the same name twice leaves two
            // tags. GetNodeValue then reads only the first one.
            XmlNode node = xmlDoc.CreateElement(nodeName);
            // The value's ToString gives the stored text, so enums are stored by member name and
            // bools as "True" or "False". A null value throws here.
            node.AppendChild(xmlDoc.CreateTextNode(value.ToString()));
            xmlDoc.DocumentElement["Parameters"].AppendChild(node);
        }

        #endregion

        /// <summary>
        /// Each member name, through ToString, is the XML element name in the file. Renaming a
        /// member changes the tag that Load expects and that Save writes.
        /// </summary>
        private enum ConfigXml
        {
            MaxLines,
            MaxJetEngines,
            DefaultLanguage,
            DefaultSystemUnit,
            DefaultPrintSpeedDisplayUnit,
            DefaultDisablePenTestErrors,
            DefaultDisablePenTestWarnings,
            DefaultUIName,
            DefaultDriveVoltage,
            DefaultPassword,
            JetEngineLabel,
            JetEngineShortLabel,
            ProductName,
            Address,
            SupportInfo,
            AllowToEditPenGroups,
            SupportBulkInk,
            SupportPrintControllerOnly,
            SupportDoubleSpeedPrinting,
            SupportExternalIO,
            SupportSensorEncoderMode,
            SupportPowerUpDelay,
            SupportAlignPensInTechModeOnly,
            MaxEncoderSpeedAllowed,
            StorageRootFolder,
            CEProductInstallFolder,
            SupportAutoGenerateSensorMode,
            SupportAutoEncoderMode,
            ShowIPAddress,
            AllowToExportConfiguration,
            SupportMultipleLanguages,
            ShowDefaultPenMounting,
            DefaultInkSupplyType,
            ShowIOConfiguration,
            ShowDriveParameters,
            ShowOutputStatus,
            DefaultDriveParametersLabel,
            DefaultPageSyncChecking,
            SplashImage,
            BackgroundImage,
            Icon,
            GarvarenSolo,
        }
    }
}
