/*
 * Holds the settings of one print line: its number, conveyor and pen direction, resolution,
 * page-sync options, serial port settings, nested pen and bidirectional settings, the last printed
 * job and its print controller configurations. Load and Save extend the base device serialization
 * with these keys and then hand the same serializer to the nested configs; each value is read with
 * the default Init assigns. AddPrintController builds a new controller with four pens, adds them
 * to the shared system device list, and links parents and children by Guid. The query methods
 * combine the line's flags with its controllers' input settings to decide page-sync checking and
 * remote start.
 */
using System;
using System.Collections.Generic;
using Brarimex.Utilities;
using System.Net;
using System.IO.Ports;
using LorneZo.Jobs;
using LorneZo.DynamicData;

namespace LorneZo.Configuration
{
    public class LineConfig : Device
    {
        #region Member Data
        /// <summary>
        /// Read by IsPageSyncCheckingEnabled and IsConfiguredForRemoteStart. AddPrintController
        /// does not add to this list; it adds devices to SystemConfiguration.Devices.
        /// </summary>
        private List<PrintControllerConfig> m_printControllerConfigs;
        private int m_lineNumber;
        private ConveyorDirection m_conveyorDirection;
        private PenDirection m_defaultPenMounting;
        private GlobalPenConfig m_globalPenConfig;
        private VerticalResolution m_verticalResolution;
        private bool m_enableDoubleSpeedPrinting;
        private bool m_enablePageSyncChecking;
        private int m_pageSyncTolerance;
        private bool m_useLineConfigurationScript;
        private bool m_disableCounterMismatchWarning;
        private bool m_enablePausePrint;
        private bool m_enablePrintLimitEntry;

        private BiDirectionalPrintConfig m_biDirectionalPrintConfig;
        #endregion

        #region Public Interface
        public int LineNumber
        {
            get { return m_lineNumber; }
            set { m_lineNumber = value; }
        }

        public List<PrintControllerConfig> PrintControllerConfigs
        {
            get { return m_printControllerConfigs; }
        }

        public ComPortConfig SerialConfig
        { get; set; }

        

        public ConveyorDirection ConveyorDirection
        {
            set { m_conveyorDirection = value; }
            get { return m_conveyorDirection; }
        }

        public PenDirection DefaultPenMounting
        {
            set { m_defaultPenMounting = value; }
            get { return m_defaultPenMounting; }
        }

        public string ShortName
        {
            get
            {
                // The line number is formatted into a pattern from the resources, so the exact
                // text depends on the resource string.
                return String.Format(Properties.Resources.LineNumberLabel, this.m_lineNumber);
            }
        }

        public string LongName
        {
            get
            {
                // Name comes from the Device base class.
                return String.Format("{0} ({1})", ShortName, this.Name);
            }
        }

        public GlobalPenConfig GlobalPenConfig
        {
            get
            {
                return m_globalPenConfig;
            }
        }

        public VerticalResolution VerticalResolution
        {
            set { m_verticalResolution = value; }
            get { return m_verticalResolution; }
        }

        public bool EnableDoubleSpeedPrinting
        {
            set { m_enableDoubleSpeedPrinting = value; }
            get { return m_enableDoubleSpeedPrinting; }
        }

        public bool EnablePageSyncChecking
        {
            set { m_enablePageSyncChecking = value; }
            get { return m_enablePageSyncChecking; }
        }

        public int PageSyncTolerance
        {
            set { m_pageSyncTolerance = value; }
            get { return m_pageSyncTolerance; }
        }

        public bool UseLineConfigurationScript
        {
            set { m_useLineConfigurationScript = value; }
            get { return m_useLineConfigurationScript; }
        }

        public bool DisableCounterMismatchWarning
        {
            set { m_disableCounterMismatchWarning = value; }
            get { return m_disableCounterMismatchWarning; }
        }

        public bool EnablePausePrint
        {
            set { m_enablePausePrint = value; }
            get { return m_enablePausePrint; }
        }

        public bool EnablePrintLimitEntry
        {
            set { m_enablePrintLimitEntry = value; }
            get { return m_enablePrintLimitEntry; }
        }

        public BiDirectionalPrintConfig BiDirectionalPrintConfig
        {
            get
            {
                return m_biDirectionalPrintConfig;
            }
        }
        
        public JobFileInfo LastJobPrinting
        {
            get;
            set;
        }

        #endregion

        public LineConfig()
        {
            Init();
        }

        /// <summary>
        /// Public, so calling it later resets every setting and replaces the controller list,
        /// nested configs, serial settings and last job with new objects.
        /// </summary>
        public void Init()
        {
            m_lineNumber = 0;
            m_printControllerConfigs = new List<PrintControllerConfig>();
            m_conveyorDirection = ConveyorDirection.LeftToRight;
            m_defaultPenMounting = PenDirection.Up;
            m_globalPenConfig = new GlobalPenConfig();
            m_verticalResolution = LorneZo.VerticalResolution.DPI_600;
            m_enableDoubleSpeedPrinting = false;
            // The page-sync default comes from the current OEM settings, and Load uses the same
            // source when the key is missing.
            m_enablePageSyncChecking = OemSettings.Current.DefaultPageSyncChecking;
            m_pageSyncTolerance = 150;
            m_useLineConfigurationScript = false;
            m_disableCounterMismatchWarning = false;
            m_enablePausePrint = false;
            m_enablePrintLimitEntry = false;
            // The defaults are 115200 baud, 8 data bits, no parity and one stop bit. Load keeps
            // them when no SerialConfig section exists.
            SerialConfig = new ComPortConfig() {BaudRate=115200, DataBits = 8, Parity=Parity.None, StopBits = StopBits.One};
            m_biDirectionalPrintConfig = new BiDirectionalPrintConfig();
            LastJobPrinting = new JobFileInfo();
        }

        #region ISerializer Implementation
        public override void Load(Serializer serializer)
        {
            base.Load(serializer);
            // Enum names are parsed case-insensitively, so "lefttoright" is accepted. A string
            // that is neither a member name nor a number makes Enum.Parse throw ArgumentException,
            // which stops the rest of this load.
            m_conveyorDirection = (ConveyorDirection)Enum.Parse(typeof(ConveyorDirection), serializer.Read("conveyorDirection", ConveyorDirection.LeftToRight.ToString()), true);
            m_defaultPenMounting = (PenDirection)Enum.Parse(typeof(PenDirection), serializer.Read("defaultPenMounting", PenDirection.Up.ToString()), true);
            m_verticalResolution = (VerticalResolution)Enum.Parse(typeof(VerticalResolution), serializer.Read("verticalResolution", VerticalResolution.DPI_600.ToString()), true);
            m_enableDoubleSpeedPrinting = serializer.Read("enableDoubleSpeedPrinting", false);
            m_enablePageSyncChecking = serializer.Read("enablePageSyncChecking", OemSettings.Current.DefaultPageSyncChecking);
            m_pageSyncTolerance = serializer.Read("pageSyncTolerance", 150);
            m_useLineConfigurationScript = serializer.Read("useLineConfigurationScript", false);
            m_disableCounterMismatchWarning = serializer.Read("disableCounterMismatchWarning", false);
            m_enablePausePrint = serializer.Read("enablePausePrint", false);
            m_enablePrintLimitEntry = serializer.Read("enablePrintLimitEntry", false);

            LastJobPrinting.JobName = serializer.Read("lastJobPrintingName", "");
            LastJobPrinting.JobPath = serializer.Read("lastJobPrintingPath", "");
            // Save writes location and type as enum names; here they come back through the typed
            // Read overload, whose result is cast to the enum.
            LastJobPrinting.Location = (JobFileInfo.JobLocation)(serializer.Read("lastJobPrintingLocation", JobFileInfo.JobLocation.Unknown, typeof(JobFileInfo.JobLocation)));
            LastJobPrinting.Type = (JobFileInfo.JobType)(serializer.Read("lastJobPrintingJobType", JobFileInfo.JobType.Unknown, typeof(JobFileInfo.JobType)));

            // Without this section SerialConfig keeps its current values, which for a new instance
            // are the Init defaults.
            if (serializer.IsSectionExists("SerialConfig"))
            {
                serializer.ReadObject("SerialConfig", SerialConfig);
            }
            // Nested configs read from the same serializer after the line's own keys.
            m_globalPenConfig.Load(serializer);
            m_biDirectionalPrintConfig.Load(serializer);
        }

        public override void Save(Serializer serializer)
        {
            base.Save(serializer);
            // Enums are written by name, matching the Enum.Parse calls in Load.
            serializer.Write("conveyorDirection", m_conveyorDirection.ToString());
            serializer.Write("defaultPenMounting", m_defaultPenMounting.ToString());
            serializer.Write("verticalResolution", m_verticalResolution.ToString());
            serializer.Write("enableDoubleSpeedPrinting", m_enableDoubleSpeedPrinting);
            serializer.Write("enablePageSyncChecking", m_enablePageSyncChecking);
            serializer.Write("pageSyncTolerance", m_pageSyncTolerance);
            serializer.Write("useLineConfigurationScript", m_useLineConfigurationScript);
            serializer.Write("disableCounterMismatchWarning", m_disableCounterMismatchWarning);
            serializer.Write("enablePausePrint", m_enablePausePrint);
            serializer.Write("enablePrintLimitEntry", m_enablePrintLimitEntry);

            serializer.Write("lastJobPrintingName", LastJobPrinting.JobName);
            serializer.Write("lastJobPrintingPath", LastJobPrinting.JobPath);
            serializer.Write("lastJobPrintingLocation", LastJobPrinting.Location.ToString());
            serializer.Write("lastJobPrintingJobType", LastJobPrinting.Type.ToString());

            // SerialConfig is written on every save, whereas Load reads it only when its section
            // exists.
            serializer.WriteObject("SerialConfig", SerialConfig);
            m_globalPenConfig.Save(serializer);
            m_biDirectionalPrintConfig.Save(serializer);
        }

        #endregion
        
        public override void BuildDependencies(SystemConfiguration systemConfiguration)
        {
            base.BuildDependencies(systemConfiguration);
        }

        /// <summary>
        /// Requires SystemConfiguration to be set, because the controller and its pens are added to
        /// SystemConfiguration.Devices. The controller's ParentId is this line's Guid, which links
        /// it to the line.
        /// </summary>
        public void AddPrintController(int pcNumber,
            MACAddress macAddress, IPAddress ipAddress, IPAddress ipMask, IPAddress ipGateway)
        {
            PrintControllerConfig printControllerConfig = new PrintControllerConfig();
            printControllerConfig.Number = pcNumber;
            printControllerConfig.MACAddress = macAddress;
            printControllerConfig.IPAddress = ipAddress;
            printControllerConfig.IPMask = ipMask;
            printControllerConfig.IPGateway = ipGateway;
            printControllerConfig.JetEngineType = new JetHardware(JetHW.PrintController);
            printControllerConfig.ParentId = this.Guid;
            this.SystemConfiguration.Devices.Add(printControllerConfig);

            // Creates pens 1 to 4, each parented to the controller's Guid. Pen 1 disables 0 pixels
            // and pens 2 to 4 disable 4 each.
            for (int j = 1; j <= 4; ++j)
            {
                PenConfig penConfig = new PenConfig();
                penConfig.Name = String.Format("Pen {0}", j);
                penConfig.ParentId = printControllerConfig.Guid;
                // Each pen is in Devices before its own BuildDependencies call runs.
                this.SystemConfiguration.Devices.Add(penConfig);
                
                penConfig.PixelsToDisable = j == 1 ? 0 : 4;

                penConfig.BuildDependencies(this.SystemConfiguration);
            }

            // The controller's dependencies are built only once all four pens are in Devices. Its
            // default pen groups and pen letters are set up next, and finally it is validated with
            // a new CallContext.
            printControllerConfig.BuildDependencies(this.SystemConfiguration);
            printControllerConfig.SetupDefaultPenGroups();
            printControllerConfig.UpdatePenLetters();

            CallContext context = new CallContext();
            printControllerConfig.Validate(context);
        }

        /// <summary>
        /// True only when the flag is set and the line has more than one controller, so the flag
        /// with a single controller gives false.
        /// </summary>
        public bool IsPageSyncCheckingEnabled()
        {
            bool enabled = false;
            if (m_enablePageSyncChecking && m_printControllerConfigs.Count > 1)
            {
                enabled = true;
            }

            return enabled;
        }

        public bool IsConfiguredForRemoteStart()
        {
            //To be able to turn on "Enable Remote Start" checkbox:
            //  Must Inputs 5 or 6 enabled and required to call a "Start Button"-like function
            //  Must Inputs 5 or 6 enabled and required to call a "Stop Button"-like function

            int leadingActionIndex = 0;
            int trailingActionIndex = 0;

            // Remote start needs one enabled input, 5 or 6, whose leading and trailing lists both
            // contain Alert and whose two alert texts map to the start and stop IDs. Example:
            // leading StartJobAlert gives 0x40000001 and trailing StopJobAlert gives 0x40000002,
            // so the method returns true. Both edges must be on the same input, so a start on
            // input 5 with a stop on input 6 does not count.
            foreach (PrintControllerConfig pcConfig in PrintControllerConfigs)
            {
                foreach (InputEventConfig inputConfig in pcConfig.IOEventsConfig.InputEventConfigs.Values)
                {
                    if (inputConfig.Enable)
                    {
                        if (inputConfig.InputNumber == 5 || inputConfig.InputNumber == 6)
                        {
                            // IndexOf only tests presence here; the alert texts, not the
                            // positions, decide the IDs.
                            leadingActionIndex = Array.IndexOf(inputConfig.LeadingEdgeActions, InputEventConfig.InputAction.Alert);
                            trailingActionIndex = Array.IndexOf(inputConfig.TrailingEdgeActions, InputEventConfig.InputAction.Alert);
                            if (leadingActionIndex != -1 && trailingActionIndex != -1)
                            {
                                int leadingID = InputEventConfig.ActionToId(InputEventConfig.InputAction.Alert, inputConfig.LeadingEdgeAlertText);
                                int trailingID = InputEventConfig.ActionToId(InputEventConfig.InputAction.Alert, inputConfig.TrailingEdgeAlertText);
                                // Either edge may start the job, so the start/stop pair is
                                // accepted in both orders.
                                if ((leadingID == InputEventConfig.AlertStartJobID && trailingID == InputEventConfig.AlertStopJobID) ||
                                    (leadingID == InputEventConfig.AlertStopJobID && trailingID == InputEventConfig.AlertStartJobID))
                                {
                                    return true;        
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no controller has a qualifying input, including when the line has no
            // controllers.
            return false;
        }
    }   

}
