using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Drawing;
using System.Configuration;
using System.Threading;

namespace Garvaren.Management
{
    /// <summary>
    /// A process-wide singleton. Its constructor creates local folders and reads and writes the exe
    /// config file, so the first access has side effects on disk.
    /// </summary>
    public class GarvarenEnvironment
    {
        // This is the singleton instance of the GarvarenEnvironment
        private static GarvarenEnvironment m_environment;

        // Allows application to use a culture that is independent of CultureInfo.CurrentCulture
        private CultureInfo m_formatCulture;

        // This is the folder the executing assembly is located in
        private string m_rootFolder;

        // This is the User Storage path of the GARVAREN on-board user interface
        private string m_ceUserStoragePath;

        // The name of the GARVAREN On-Board installation folder
        private string m_ceProductInstallFolder;

        // This is the name of the root GARVAREN on-board user interface folder in the install folder
        private string m_ceProductRootFolder;

        // This is the user storage root name
        private string m_storageFolder;

        private string m_productName;

        private string m_ceProductName;

        private string m_resourceName;

        // The OEM customer for this instance of the environment
        private Oem m_oem;

        public static void CreateInstance()
        {
            // Not thread-safe: two threads touching Current at the same time could each build an
            // instance.
            if (m_environment == null)
            {
                m_environment = new GarvarenEnvironment();
            }
        }

        public static GarvarenEnvironment Current
        {
            get
            {
                if (m_environment == null)
                {
                    CreateInstance();
                }
                return m_environment;
            }
        }

        public string ResourceName
        {
            get { return m_resourceName; }
            set { m_resourceName = value; }
        }

        public CultureInfo FormatCulture
        {
            get { return m_formatCulture; }
        }

        public Oem Oem
        {
            get { return m_oem;  }
            // Assigning an OEM overwrites product names and CE folders, and with them any values
            // set earlier through SetCeFolders or the name setters.
            set
            {
                m_oem = value;
                SetOemSpecificOptions();
            }
        }

        public string ProductName
        {
            get { return m_productName; }
            set { m_productName = value; }
        }

        public string CeProductName
        {
            get { return m_ceProductName; }
            set { m_ceProductName = value; }
        }

        public string CeUIUserStoragePath
        {
            get { return m_ceUserStoragePath; }
            set { m_ceUserStoragePath = value; }
        }

        public string ApplicationPath
        {
            get { return m_rootFolder; }
        }

        public string ConfigurationsPath
        {
            get { return m_rootFolder + "Configurations\\"; }
        }

        public string SelectSoftwareUpdatePathHP
        {
            get
            {
                return m_rootFolder + "UI Software\\";
            }

        }

        public string SelectSoftwareUpdatePath
        {
            get
            {
                return m_rootFolder + "GARVAREN Director Software\\";
            }

        }

        /// <summary>
        /// Set only by LoadConfigFile. It comes from the config file when that folder exists,
        /// otherwise it is &lt;root&gt;\Jobs\.
        /// </summary>
        public string JobsPath
        {
            get; private set;
        }

        public string USBJobsPath
        {
            get { return m_storageFolder + "Jobs\\"; }
        }

        public string USBConfigurationsPath
        {
            get { return m_storageFolder + "Configurations\\"; }
        }

        public string USBLogsPath
        {
            get { return m_storageFolder + "Logs\\"; }
        }

        public string ObjectTemplatePath
        {
            get { return m_rootFolder + "CustomObjects\\"; }
        }

        public string ObjectTemplateExt
        {
            get { return ".obt"; }
        }

        // Used for storing temporary working files.
        public string TempWorkingPath
        {
            get { return m_rootFolder + "TempWorking\\"; }
        }

        // Used for storing backed up files.
        public string BackupPath
        {
            get { return m_rootFolder + "Backup\\"; }
        }

        public string CeUIInstallFolder
        {
            get { return m_ceProductInstallFolder; }
            set { m_ceProductInstallFolder = value; }
        }

        // Where the configurations are located on the CE target.
        //
        //  This path depends on the path to the .exe, i.e. on the install folder, 
        //      for example, "\harddisk\GARVAREN Director\configurations\"
        public string CeUIConfigurationsPath
        {
            get {
                // m_ceProductInstallFolder already ends in "\\", so Combine gives e.g.
                // "\harddisk\GARVAREN Director\configurations\".
                return Path.Combine(m_ceProductInstallFolder, "configurations\\");
            }
        }

        // the GARVAREN on-board user interface binaries, makes it convienient
        // to update the interface
        //
        //  This path depends on the path to the .exe, i.e. on the install folder, 
        //      for example, "\harddisk\GARVAREN Director\bin\"
        public string CeUIBinPath
        {
            get { return Path.Combine(m_ceProductInstallFolder, "bin\\"); }
        }

        public string UIBinPath
        {
            get { return m_rootFolder + "TempWorking\\" + m_ceProductRootFolder + "\\bin"; }
        }

        // the GARVAREN on-board user interface firmware, makes it convienient
        // to update the interface with latest firmware components
        //
        //  This path depends on the path to the .exe, i.e. on the install folder, 
        //      for example, "\harddisk\GARVAREN Director\Firmware\"
        public string CeUIFirmwarePath
        {
            get { return Path.Combine(m_ceProductInstallFolder, "Firmware\\"); }
        }

        public string UIFirmwarePath
        {
            get { return m_rootFolder + "TempWorking\\" +  m_ceProductRootFolder + "\\Firmware"; }
        }

        // the jobs path defined in the same way as the USB root path
        public string CeJobsPath
        {
            // CE user storage path + storage folder. Both are blank or OEM-specific until set,
            // e.g. "" + "inc.jet GARVAREN\" + "Jobs\OnBoard RIP".
            get { return m_ceUserStoragePath + m_storageFolder + "Jobs\\OnBoard RIP"; }
        }

        // the logs path defined in the same way as the USB root path
        public string CeLogsPath
        {
            get { return m_ceUserStoragePath + m_storageFolder + "Logs\\"; }
        }

        // the variables values in the configurations folder.
        public string GlobalVariablesPath
        {
            get { return ConfigurationsPath + "GlobalVariables.xml"; }
        }
        // the variables names in the configurations folder
        public string GlobalVariableNamesPath
        {
            get { return ConfigurationsPath + "GlobalVariableNames.xml"; }
        }

        // the license configurations folder
        public string UILicensePath
        {
            get { return m_rootFolder + "TempWorking\\" + m_ceProductRootFolder + "\\License"; }
        }

        // the license configurations folder
        public string CeUILicensePath
        {
            get { return Path.Combine(m_ceProductInstallFolder, "License\\"); }
        }

        // The path to job variables is appended to the same path as the job file
        public string JobVariableFileName
        {
            // These names start with a backslash so they can be appended to a job folder path that
            // has no trailing separator.
            get { return @"\JobVariables.xml"; }
        }

        public string JobVariableNameFileName
        {
            get { return @"\JobVariableNames.xml"; }
        }

        public string JobPropertiesFileName
        {
            get { return @"\JobProperties.xml"; }
        }

        public string IconsPath
        {
            get { return m_rootFolder + "Icons\\"; }
        }

        public string DatabasesPath
        {
            get { return m_rootFolder + "Databases\\"; }
        }

        public string DatabaseArchivalPath
        {
            get { return m_rootFolder + "Databases\\Archive\\"; }
        }

        // Where the Database Editor stores processed records to
        public string DatabaseProcessedPath
        {
            get { return m_rootFolder + "Databases\\Processed\\"; }
        }

        public string DatabaseProcessedLockedPath
        {
            get { return m_rootFolder + "Databases\\Processed\\LOCKED"; }
        }

        public string DatabaseDefinitionFileExt
        {
            get { return ".ijdb.xml"; }
        }

        public string LogsPath
        {
            get { return m_rootFolder + "Logs\\"; }
        }

        public string JobLockFileExt
        {
            get { return ".lock"; }
        }

        public Bitmap FoundNewUISplashScreenFile { get; set; }

        // Connection Strings and table names are saved in the exe config file, 
        // so database Preview Tool has access to the last one used, to help the
        // user redo the same thing again without re-entering stuff.
        public DBCon PreviewDBConnection { get; set; }

        private GarvarenEnvironment()
        {
            // Set up the Format Culture to a culture associated with the
            // current Ui culture.
            m_formatCulture = null;
            // Takes the first specific culture with the same UI language, e.g. "de" may resolve to
            // any German region. It stays null when none matches.
            foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                if (ci.TwoLetterISOLanguageName == Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    m_formatCulture = ci;
                    break;
                }
            }

            // Chinese time formats are forced to 24-hour. This edits the shared CultureInfo
            // instance returned by GetCultures.
            if ((m_formatCulture != null) && (m_formatCulture.TwoLetterISOLanguageName == "zh"))
            {
                m_formatCulture.DateTimeFormat.LongTimePattern = "HH:mm:ss";
                m_formatCulture.DateTimeFormat.ShortTimePattern = "HH:mm";
            } 

            // get the location where the .exe file is located
            Module[] modules = Assembly.GetExecutingAssembly().GetModules();
            // The root always ends in "\\" because every path property concatenates directly onto
            // it.
            m_rootFolder = Path.GetDirectoryName(modules[0].FullyQualifiedName);
            m_rootFolder += @"\";

            // JobsPath has to be resolved before the CreateDirectory calls below use it.
            LoadConfigFile(m_rootFolder);
            Directory.CreateDirectory(ConfigurationsPath);
            Directory.CreateDirectory(JobsPath);
            Directory.CreateDirectory(IconsPath);
            Directory.CreateDirectory(ObjectTemplatePath);
            Directory.CreateDirectory(DatabasesPath);

            // default USB path is blank, until updated by user action
            m_ceUserStoragePath = "";
            m_oem = Oem.OEM_DORRIDEX;
            SetOemSpecificOptions();

            PreviewDBConnection = new DBCon();
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            try
            {
                // The last connection is restored only when all three keys exist. A bad DB type
                // name is ignored, leaving an empty DBCon.
                if ((config.ConnectionStrings.ConnectionStrings["LastUsed"] != null) &&
                    (config.AppSettings.Settings["LastUsedTable"] != null) &&
                    (config.AppSettings.Settings["LastUsedDBType"] != null))
                {
                    PreviewDBConnection.ConnectionString = config.ConnectionStrings.ConnectionStrings["LastUsed"].ConnectionString;
                    PreviewDBConnection.TableName = config.AppSettings.Settings["LastUsedTable"].Value;
                    PreviewDBConnection.DBType = (Interface.DB_Type)Enum.Parse(typeof(Interface.DB_Type), config.AppSettings.Settings["LastUsedDBType"].Value);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Load the exe configuration file, and the check the paths.
        /// </summary>
        /// <param name="rootFolder"></param>
        private void LoadConfigFile(string rootFolder)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings["JobsPath"] != null)
            {
                JobsPath = config.AppSettings.Settings["JobsPath"].Value;
            }
            // A missing or vanished jobs folder falls back to the default, and that default is
            // written back to the config file.
            if (String.IsNullOrEmpty(JobsPath) || !Directory.Exists(JobsPath))
            {
                JobsPath = Path.Combine(rootFolder, "Jobs\\");
                config.AppSettings.Settings.Remove("JobsPath");
                config.AppSettings.Settings.Add("JobsPath", JobsPath);
                config.Save();
            }
        }

        /// <summary>
        /// Update environment variables that are OEM specific.
        /// </summary>
        private void SetOemSpecificOptions()
        {
            switch (m_oem)
            {
                case Oem.OEM_DORRIDEX:
                    m_productName = Management.Properties.Resources.IDS_PRODUCT_NAME;
                    m_ceProductName = Management.Properties.Resources.IDS_CE_PRODUCT_NAME;
                    m_ceProductInstallFolder = @"\harddisk\GARVAREN Director\";
                    m_ceProductRootFolder = "GARVAREN Director";
                    m_storageFolder = @"inc.jet GARVAREN\";
                    FoundNewUISplashScreenFile = null;
                    break;
                case Oem.OEM_HP:
                    m_productName = Management.Properties.Resources.IDS_PRODUCT_NAME_HP;
                    m_ceProductName = Management.Properties.Resources.IDS_CE_PRODUCT_NAME_HP;
                    m_ceProductInstallFolder = @"\harddisk\ICoder UI\";
                    m_ceProductRootFolder = "ICoder UI";
                    m_storageFolder = @"ICoder\";
                    FoundNewUISplashScreenFile = null;
                    break;
                default:
                    m_productName = Management.Properties.Resources.IDS_PRODUCT_NAME;
                    m_ceProductName = Management.Properties.Resources.IDS_CE_PRODUCT_NAME;
                    m_ceProductInstallFolder = @"\harddisk\GARVAREN Director\";
                    m_ceProductRootFolder = "GARVAREN Director";
                    m_storageFolder = @"inc.jet GARVAREN\";
                    FoundNewUISplashScreenFile = null;
                    break;
            }
        }

        // Sets the user storage short name and install folder of the on-board user interface for the OEM
        internal void SetCeFolders(String rootFolder, String storageFolder, String installFolder)
        {
            m_ceProductRootFolder = rootFolder;
            m_ceProductInstallFolder = installFolder;
            m_storageFolder = storageFolder;
        }

        /// <summary>
        /// This function creates the full path to the configurations folder, given the
        /// application (director engine) path.
        /// </summary>
        /// <param name="directorAppPath"></param>
        /// <returns></returns>
        public static string GetDirectorConfigPath(string directorAppPath)
        {
            return Path.Combine(directorAppPath, "configurations\\");
        }

        public static void SavePreviewDBConnection(string connectionString, string tableName, Interface.DB_Type dbType)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            try
            {
                config.AppSettings.Settings.Remove("LastUsedTable");
                config.AppSettings.Settings.Add("LastUsedTable", tableName);
                config.AppSettings.Settings.Remove("LastUsedDBType");
                config.AppSettings.Settings.Add("LastUsedDBType", dbType.ToString());
                config.ConnectionStrings.ConnectionStrings.Clear();
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings("LastUsed", connectionString));
                // The connection string section is encrypted with DPAPI, so the saved config can
                // only be read on the same machine.
                if (!config.ConnectionStrings.SectionInformation.IsProtected)
                {
                    config.ConnectionStrings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                }
                SaveProtected(config);
            }
            catch (ConfigurationErrorsException)
            {
                File.Delete(config.FilePath);
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                config.AppSettings.Settings.Add("LastUsedTable", tableName);
                config.AppSettings.Settings.Add("LastUsedDBType", dbType.ToString());
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings("LastUsed", connectionString));
                if (!config.ConnectionStrings.SectionInformation.IsProtected)
                {
                    config.ConnectionStrings.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
                }
                SaveProtected(config);
            }
        }

        // Mono has no DPAPI provider (saving a protected section throws NotSupportedException
        // there): the section is then saved unprotected, so the last connection is still restored.
        private static void SaveProtected(Configuration config)
        {
            try
            {
                config.Save();
            }
            catch (NotSupportedException)
            {
                config.ConnectionStrings.SectionInformation.UnprotectSection();
                config.Save();
            }
        }

    }
}
