/*
 * Holds the system-wide settings as a Device subclass and persists them to a configuration XML
 * file. Init sets the built-in and OEM defaults. Load(string) reads the file through
 * Load(Serializer) and then writes it straight back. Save(Serializer) writes the base device
 * fields followed by these settings. Permissions start from defaults and are overlaid by any saved
 * entries, and ModifyForXP replaces the IP address and storage folder with values found on the
 * running machine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Brarimex.Utilities;
using System.Net;
using System.Reflection;
using System.IO;

namespace LorneZo.Configuration
{
    public class TipsConfig : Device
    {
        /// <summary>
        /// Only Load and ModifyForXP assign this, so it stays null until one of them runs, and Save
        /// calls ToString on it.
        /// </summary>
        private IPAddress m_ipAddress;
        private MACAddress m_MACAddress;
        /// <summary>
        /// Created by the constructor and exposed read-only; nothing in this class reads or changes
        /// its contents.
        /// </summary>
        private List<LineConfig> m_lineConfigs;
        private SystemUnit m_systemUnit;
        private PrintSpeedDisplayUnit m_printSpeedDisplayUnit;
        private bool m_automaticFirmwareUpdate;
        private bool m_disablePenTestErrors;
        private bool m_disablePenTestWarnings;
        private LogType m_debugLogType;
        private string m_softwareVersion;
        private string m_userStorageFolder;
        /// <summary>
        /// Init seeds this with the current language, and Load rebuilds it from scratch on every
        /// call.
        /// </summary>
        private List<string> m_supportedLanguages;
        private string m_language;

        public List<LineConfig> LineConfigs { get { return m_lineConfigs; } }
        public SystemUnit SystemUnit { get { return m_systemUnit; } set { m_systemUnit = value; } }
        public PrintSpeedDisplayUnit PrintSpeedDisplayUnit { get { return m_printSpeedDisplayUnit; } set { m_printSpeedDisplayUnit = value; } }
        public IPAddress IPAddress { get { return m_ipAddress; } }

        /// <summary>
        /// Gets or sets the MAC address.
        /// </summary>
        /// <value>The MAC address.</value>
        public MACAddress MACAddress { get { return m_MACAddress; } set { m_MACAddress = value; } }

        public bool AutomaticFirmwareUpdate { get { return m_automaticFirmwareUpdate; } set { m_automaticFirmwareUpdate = value; } }
        public LogType DebugLogType { get { return m_debugLogType; } set { m_debugLogType = value; } }
        public string SoftwareVersion { get { return m_softwareVersion; } set { m_softwareVersion = value; } }
        public bool DisablePenTestErrors { get { return m_disablePenTestErrors; } set { m_disablePenTestErrors = value; } }
        public bool DisablePenTestWarnings { get { return m_disablePenTestWarnings; } set { m_disablePenTestWarnings = value; } }
        public string UserStorageFolder { get { return m_userStorageFolder; } set { m_userStorageFolder = value; } }
        public List<string> SupportedLanguages { get { return m_supportedLanguages; } }
        public string Language { get { return m_language; } set { m_language = value; } }
        /// <summary>
        /// The private setter is only used by Init, so the value stays 5000; Save writes it, but
        /// Load never reads it back.
        /// </summary>
        public int SimpleGarvarenKeepAlivePeriod { get; private set; }
        public bool DisableEncoderMismatchError { get; set; }
        /// <summary>
        /// Keyed by element, and each value also carries its own element, which Load uses as the
        /// key when it overlays saved entries.
        /// </summary>
        public Dictionary<PermissionElement, PermissionElementConfig> Permissions { get; set; }
        public bool DebugLogAutoSave { get; set; }
        public bool HideDDErrors { get; set; }
        public bool StopOnDataUnderrun { get; set; }
        public bool IndependentEncoderAndSensor { get; set; }
        public bool SaveUserEnteredData { get; set; }
        public bool EnableMultiLineButtons { get; set; }
        public bool StopOnPenIdMisread { get; set; }

        public bool DisableOnScreenKeyboard { get; set; }

        public bool EnableImagePreview { get; set; }

	    public string Priority { get; set; }

        public bool AutoLoadLastJob { get; set; }

        public bool AutoStartPrintLastJob { get; set; }

        public bool UnloadJobWhenCompleted { get; set; }

        /// <summary>
        /// Init runs first so the defaults are in place before any Load; the line list is then
        /// created empty.
        /// </summary>
        public TipsConfig()
        {
            Init();
            m_lineConfigs = new List<LineConfig>();
        }

        private void Init()
        {
            m_systemUnit = SystemUnit.Imperial;
            m_printSpeedDisplayUnit = PrintSpeedDisplayUnit.InchesPerSecond;
            m_automaticFirmwareUpdate = true;
            m_debugLogType = LogType.Simple;
            m_softwareVersion = "Unknown";
            // The pen test flags take the same OEM defaults that Load uses as fallbacks for
            // missing keys.
            m_disablePenTestErrors = OemSettings.Current.DefaultDisablePenTestErrors;
            m_disablePenTestWarnings = OemSettings.Current.DefaultDisablePenTestWarnings;

            m_language = "English";
            m_supportedLanguages = new List<string>();
            // Until Load runs, English is both the language and the only supported language.
            m_supportedLanguages.Add(m_language);

            m_MACAddress = MACAddress.Empty;

            SimpleGarvarenKeepAlivePeriod = 5000; // the periiod is 5000 millseconds.

            DisableEncoderMismatchError = false; // by default it is enabled

            //set all defaults 
            Permissions = new Dictionary<PermissionElement, PermissionElementConfig>();
            // Only these five elements get defaults; any other element has no entry until a saved
            // Permissions section supplies one.
            Permissions[PermissionElement.DateTime] = new PermissionElementConfig() { Element = PermissionElement.DateTime, Level = PermissionLevel.Operator };
            Permissions[PermissionElement.PenAlignment] = new PermissionElementConfig() { Element = PermissionElement.PenAlignment, Level = PermissionLevel.Technician };
            Permissions[PermissionElement.LoadJob] = new PermissionElementConfig() { Element = PermissionElement.LoadJob, Level = PermissionLevel.Operator };
            Permissions[PermissionElement.LoadAllJobs] = new PermissionElementConfig() { Element = PermissionElement.LoadAllJobs, Level = PermissionLevel.Operator };
            Permissions[PermissionElement.Counter] = new PermissionElementConfig() { Element = PermissionElement.Counter, Level = PermissionLevel.Technician };
            DebugLogAutoSave = false;
            HideDDErrors = false;
            StopOnDataUnderrun = false;
            IndependentEncoderAndSensor = false;
            SaveUserEnteredData = false;
            EnableMultiLineButtons = false;
            StopOnPenIdMisread = false;
            DisableOnScreenKeyboard = false;
            EnableImagePreview = false;
	        Priority = "High";
            AutoLoadLastJob = false;
            AutoStartPrintLastJob = false;
            UnloadJobWhenCompleted = false;

            this.Name = OemSettings.Current.DefaultUIName;
        }

        public void Load(string configFile)
        {
            try
            {
                // Load followed by Save on the same path rewrites the file, so keys that were
                // missing are written back with the values Load fell back to. If Load throws, the
                // save is skipped and the file is left as it was, while fields read before the
                // failure keep their new values.
                Serializer s = new Serializer(configFile, "configuration", false);
                Load(s);
                Save(configFile);
            }
            catch (System.Xml.XmlException e)
            {
                // Malformed XML goes to TryToSaveInvalidFile, and other failures, such as a bad
                // log type name or IP string, show a message box; neither is rethrown.
                Miscellaneous.TryToSaveInvalidFile(configFile, e, "TIPSConfiguration");
            }
            catch (Exception e)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Properties.Resources.ConfigurationLoadError, e.Message));
            }
        }

        public void Save(string configFile)
        {
            try
            {
                // Save(Serializer) fills the document and s.Save writes it. Any failure, such as a
                // null IP address, is shown in a message box and not rethrown.
                Serializer s = new Serializer(configFile, "configuration", true);
                Save(s);
                s.Save();
            }
            catch (Exception e)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(string.Format(Properties.Resources.ConfigurationSaveError, e.Message));
            }
        }

        public override void Load(Serializer serializer)
        {
            // The base fields are read first, in the same order Save writes them.
            base.Load(serializer);
            // The enum settings are stored by name and fall back to the OEM defaults, not the Init
            // values, when the key is missing.
            m_systemUnit = (SystemUnit)serializer.Read("systemUnit", OemSettings.Current.DefaultSystemUnit, typeof(SystemUnit));
            m_printSpeedDisplayUnit = (PrintSpeedDisplayUnit)serializer.Read("printSpeedDisplayUnit", OemSettings.Current.DefaultPrintSpeedDisplayUnit, typeof(PrintSpeedDisplayUnit));
            m_automaticFirmwareUpdate = serializer.Read("automaticFirmwareUpdate", true);
            // Parsed case-insensitively, so "simple" and "SIMPLE" both give LogType.Simple; an
            // unknown name throws ArgumentException and stops Load part way.
            m_debugLogType = (LogType)Enum.Parse(typeof(LogType), serializer.Read("debugLogType", LogType.Simple.ToString()), true);
            // A missing key gives an empty version string, not the "Unknown" that Init sets.
            m_softwareVersion = serializer.Read("softwareVersion", "");
            m_disablePenTestErrors = serializer.Read("disablePenTestErrors", OemSettings.Current.DefaultDisablePenTestErrors);
            m_disablePenTestWarnings = serializer.Read("disablePenTestWarnings", OemSettings.Current.DefaultDisablePenTestWarnings);
            // When the key is absent, the fallback folder is computed by
            // Utils.GetUserStorageFolder during each Load.
            m_userStorageFolder = serializer.Read("userStorageFolder", Utils.GetUserStorageFolder());
            m_language = serializer.Read("language", OemSettings.Current.DefaultLanguage);
            // Rebuilt on each Load, so entries from earlier calls do not accumulate.
            m_supportedLanguages = new List<string>();
            if (OemSettings.Current.SupportMultipleLanguages)
            {
                string supportedLanguagesString = serializer.Read("supportedLanguages", "English,Chinese (Simplified)");
                // Split keeps surrounding spaces and empty parts: "English, French" gives
                // "English" and " French", and a trailing comma adds an empty entry.
                string[] split = supportedLanguagesString.Split(new char[] { ',' });
                m_supportedLanguages.AddRange(split);
            }
            else
            {
                // Without multi-language support, the saved list is ignored and only the current
                // language is offered.
                m_supportedLanguages.Add(m_language);
            }
            string ipString = serializer.Read("ipAddress", IPAddress.None.ToString());
            m_ipAddress = IPAddress.Parse(ipString);
            DisableEncoderMismatchError = serializer.Read("DisableEncoderMismatchError", false);
            DebugLogAutoSave = serializer.Read("DebugLogAutoSave", false);
            HideDDErrors = serializer.Read("HideDDErrors", false);
            StopOnDataUnderrun = serializer.Read("StopOnDataUnderrun", false);
            IndependentEncoderAndSensor = serializer.Read("IndependentEncoderAndSensor", false);
            SaveUserEnteredData = serializer.Read("SaveUserEnteredData", false);
            EnableMultiLineButtons = serializer.Read("EnableMultiLineButtons", false);
            StopOnPenIdMisread = serializer.Read("StopOnPenIdMisread", false);
            DisableOnScreenKeyboard = serializer.Read("DisableOnScreenKeyboard", false);
            EnableImagePreview = serializer.Read("EnableImagePreview", false);
	        Priority = serializer.Read("Priority", "High");
            AutoLoadLastJob = serializer.Read("AutoLoadLastJob", false);
            AutoStartPrintLastJob = serializer.Read("AutoStartPrintLastJob", false);
            UnloadJobWhenCompleted = serializer.Read("UnloadJobWhenCompleted", false);
                
            // The section is optional; without it, the Init defaults stay as they are.
            if (serializer.IsSectionExists("Permissions"))
            {
                ArrayList permissionsLoaded = serializer.ReadCollection("Permissions", "Permission", typeof(PermissionElementConfig));
                foreach (PermissionElementConfig config in permissionsLoaded)
                {
                    // Saved entries overlay the defaults by element. Elements absent from the file
                    // keep their defaults, and if an element appears twice, the later entry wins.
                    Permissions[config.Element] = config;
                }
            }
        }

        public override void Save(Serializer serializer)
        {
            base.Save(serializer);
            // Throws NullReferenceException when no IP address has been loaded or set, since
            // neither the constructor nor Init assigns one.
            serializer.Write("ipAddress", m_ipAddress.ToString());
            serializer.Write("systemUnit", m_systemUnit.ToString());
            serializer.Write("printSpeedDisplayUnit", m_printSpeedDisplayUnit.ToString());
            serializer.Write("automaticFirmwareUpdate", m_automaticFirmwareUpdate);
            serializer.Write("debugLogType", m_debugLogType.ToString());
            serializer.Write("softwareVersion", m_softwareVersion);
            serializer.Write("disablePenTestErrors", m_disablePenTestErrors);
            serializer.Write("disablePenTestWarnings", m_disablePenTestWarnings);
            serializer.Write("userStorageFolder", m_userStorageFolder);
            serializer.Write("language", m_language);
            // Joined with commas to match the Split in Load, so a language name that contains a
            // comma comes back as two entries.
            string supportedLanguages = String.Join(",", m_supportedLanguages.ToArray());
            serializer.Write("supportedLanguages", supportedLanguages);
            serializer.Write("SimpleGarvarenKeepAlivePeriod", SimpleGarvarenKeepAlivePeriod);
            serializer.Write("DisableEncoderMismatchError", DisableEncoderMismatchError);
            // Every permission entry is written, defaults included, so a reload reproduces the
            // full dictionary.
            serializer.WriteCollection("Permissions", "Permission", Permissions.Values.GetEnumerator());
            serializer.Write("DebugLogAutoSave", DebugLogAutoSave);
            serializer.Write("HideDDErrors", HideDDErrors);
            serializer.Write("StopOnDataUnderrun", StopOnDataUnderrun);
            serializer.Write("IndependentEncoderAndSensor", IndependentEncoderAndSensor);
            serializer.Write("SaveUserEnteredData", SaveUserEnteredData);
            serializer.Write("EnableMultiLineButtons", EnableMultiLineButtons);
            serializer.Write("StopOnPenIdMisread", StopOnPenIdMisread);
            serializer.Write("DisableOnScreenKeyboard", DisableOnScreenKeyboard);
            serializer.Write("EnableImagePreview", EnableImagePreview);
	        serializer.Write("Priority", Priority);
            serializer.Write("AutoLoadLastJob", AutoLoadLastJob);
            serializer.Write("AutoStartPrintLastJob", AutoStartPrintLastJob);
            serializer.Write("UnloadJobWhenCompleted", UnloadJobWhenCompleted);
        }

        public void ModifyForXP()
        {
            // Get the first external IP address that isn't 192.168.55.101
            IPHostEntry hostInfo = Dns.GetHostEntry(Dns.GetHostName());
            // Reset first so that None remains when no address qualifies.
            m_ipAddress = IPAddress.None;
            foreach (IPAddress ipAddress in hostInfo.AddressList)
            {
                // IPv6 and loopback entries are skipped as well, and the winner is the first
                // qualifying address in the order AddressList returns them.
                if (ipAddress.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6 && !IPAddress.IsLoopback(ipAddress) && ipAddress.ToString() != "192.168.55.101")
                {
                    m_ipAddress = ipAddress;
                    break;
                }
            }

            // Get the folder where the executable is running from
            Module[] modules = Assembly.GetExecutingAssembly().GetModules();
            // Three steps: take the directory of the first module's file, then its parent, then
            // append "Storage Card\" under that. For a module at C:\App\bin\Main.exe, this gives
            // C:\App\Storage Card\ with the trailing backslash kept.
            m_userStorageFolder = Path.GetDirectoryName(modules[0].FullyQualifiedName);
            m_userStorageFolder = Path.GetDirectoryName(m_userStorageFolder);
            m_userStorageFolder = Path.Combine(m_userStorageFolder, @"Storage Card\");
        }
    }
}
