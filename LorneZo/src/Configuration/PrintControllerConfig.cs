/*
 * Holds the stored settings for one print controller on a line: network addresses, status polling,
 * stack-light and alarm flags, and the I/O, communication, I/O-event, encoder and sensor
 * sub-configurations. Load and Save move these through a key-value Serializer, handing each
 * sub-configuration the same serializer in a fixed order. BuildDependencies links the controller
 * to its parent LineConfig and gives it its number. Validate and UpdatePenLetters need that link.
 * The pen helpers map pen numbers to letters using an order set by conveyor direction, pen
 * mounting and hardware family. They also compute or mirror each pen's alignment distance within
 * its group, and ExtractHardwareType resets pens and groups when the firmware reports another
 * hardware type.
 */
namespace LorneZo.Configuration {
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Brarimex.Utilities;
    using LorneZo.Configuration;
    using V4Communications;

    /// <summary>
    /// Derives from Device, and each override below calls the base version first so the shared
    /// device fields are handled before the controller's own.
    /// </summary>
    public class PrintControllerConfig : Device {
        /// <summary>
        /// One-based position of this controller on its line. Save does not write it;
        /// BuildDependencies recomputes it, and Validate reports an error while it is zero or less.
        /// </summary>
        private int m_number;
        /// <summary>
        /// Null until BuildDependencies finds a LineConfig parent. GlobalPenConfig,
        /// BiDirectionalPrintConfig, ShortNameWithLine, GetPenOrder and SetDefaultPenDistances read
        /// it without a null check.
        /// </summary>
        private LineConfig m_lineConfig;
        private MACAddress m_macAddress;
        private IPAddress m_ipAddress;
        private IPAddress m_ipMask;
        private IPAddress m_ipGateway;
        private bool m_useEmulator;
        /// <summary>
        /// Period in milliseconds. Init sets 1000, but Load falls back to 2500 when the key is
        /// absent.
        /// </summary>
        private int m_statusPollingPeriod;
        private bool m_enableStackLight;
        private bool m_enableStackLightAlarmOnErrors;
        private bool m_enableStackLightAlarmOnWarnings;
        private bool m_enableBulkInkEmptyAlarm;
        private bool m_enableCommandLogging;
        private IOConfig m_ioConfig;
        private List<PenConfig> m_penConfigs;
        private List<PenGroupConfig> m_penGroupConfigs;
        /// <summary>
        /// Decides which pen order applies and whether alignment swapping happens, through
        /// IsPrintControllerDerivative.
        /// </summary>
        private JetHardware m_jetEngineTypeEx;
        private CommunicationConfig m_communicationConfig;
        private IOEventsConfig m_ioEventsConfig;
        /// <summary>
        /// Has no public setter. Load, Init and ExtractHardwareType change it, and GetHardwareType
        /// reads it.
        /// </summary>
        private JetEngineHardwareType m_hardwareType;
        private PenIds m_penIds;
        public int Number {
            get {
                return m_number; }
            set {
                m_number = value; } }
        public LineConfig LineConfig {
            get {
                return m_lineConfig; } }
        public GlobalPenConfig GlobalPenConfig {
            get {
                return m_lineConfig.GlobalPenConfig; } }
        public MACAddress MACAddress {
            get {
                return m_macAddress; }
            set {
                m_macAddress = value; } }
        public IPAddress IPAddress {
            get {
                return m_ipAddress; }
            set {
                m_ipAddress = value; } }
        public IPAddress IPMask {
            get {
                return m_ipMask; }
            set {
                m_ipMask = value; } }
        public IPAddress IPGateway {
            get {
                return m_ipGateway; }
            set {
                m_ipGateway = value; } }
        public bool UseEmulator {
            get {
                return m_useEmulator; }
            set {
                m_useEmulator = value; } }
        public int StatusPollingPeriod {
            get {
                return m_statusPollingPeriod; }
            set {
                m_statusPollingPeriod = value; } }
        public bool EnableStackLight {
            get {
                return m_enableStackLight; }
            set {
                m_enableStackLight = value; } }
        public bool EnableStackLightAlarmOnErrors {
            get {
                return m_enableStackLightAlarmOnErrors; }
            set {
                m_enableStackLightAlarmOnErrors = value; } }
        public bool EnableStackLightAlarmOnWarnings {
            get {
                return m_enableStackLightAlarmOnWarnings; }
            set {
                m_enableStackLightAlarmOnWarnings = value; } }
        public bool EnableBulkInkEmptyAlarm {
            get {
                return m_enableBulkInkEmptyAlarm; }
            set {
                m_enableBulkInkEmptyAlarm = value; } }
        public bool EnableCommandLogging {
            get {
                return m_enableCommandLogging; }
            set {
                m_enableCommandLogging = value; } }
        public IOConfig IOConfig {
            get {
                return m_ioConfig; } }
        public List<PenConfig> PenConfigs {
            get {
                return m_penConfigs; } }
        public List<PenGroupConfig> PenGroupConfigs {
            get {
                return m_penGroupConfigs; } }
        public string ShortName {
            get {
                // Depends on m_number, so the name is only meaningful after BuildDependencies has
                // numbered the controller.
                return OemSettings.Current.GetJetEngineShortName(m_number); } }
        public string ShortNameWithLine {
            get {
                return string.Format("L{0}.{1}", m_lineConfig.LineNumber, ShortName); } }
        public string ShortNameWithIPAddress {
            get {
                return string.Format("{0}: {1}", ShortName, IPAddress.ToString()); } }
        public string LongName {
            get {
                // Uses the device Name when it is non-empty, otherwise the IP address text, after
                // the short name and a colon.
                return string.Format("{0}: {1}", ShortName, (Name.Length > 0) ? Name : IPAddress.ToString()); } }
        public JetHardware JetEngineType {
            get {
                return m_jetEngineTypeEx; }
            set {
                m_jetEngineTypeEx = value; } }
        public CommunicationConfig CommunicationConfig {
            get {
                return m_communicationConfig; } }
        public IOEventsConfig IOEventsConfig {
            get {
                return m_ioEventsConfig; } }
        public PenIds PenIds {
            get {
                return m_penIds; } }
        public EncoderConfig Encoder {
            get;
            private set;
        }
        public SensorConfig Sensor {
            get;
            private set;
        }

        public BiDirectionalPrintConfig BiDirectionalPrintConfig {
            get {
                return m_lineConfig.BiDirectionalPrintConfig; } }

        public PrintControllerConfig() {
            Init();
        }

        public void Init() {
            m_number = 0;
            m_lineConfig = null;
            m_macAddress = MACAddress.Empty;
            m_ipAddress = IPAddress.None;
            m_ipMask = IPAddress.Parse("255.255.255.0");
            m_ipGateway = new IPAddress(0);
            m_useEmulator = false;
            m_statusPollingPeriod = 1000; // ms
            m_enableStackLight = false;
            m_enableStackLightAlarmOnErrors = false;
            m_enableStackLightAlarmOnWarnings = false;
            m_enableBulkInkEmptyAlarm = false;
            m_enableCommandLogging= false;
            m_penConfigs = new List<PenConfig>();
            m_penGroupConfigs = new List<PenGroupConfig>();
            m_ioConfig = new IOConfig();
            m_communicationConfig = new CommunicationConfig();
            m_ioEventsConfig = new IOEventsConfig();
            m_penIds = new PenIds();
            m_hardwareType = JetEngineHardwareType.V4Hardware;
            m_jetEngineTypeEx = (JetHardware)JetHW.Unknown;

            Encoder = new EncoderConfig();
            Sensor = new SensorConfig();
        }

        public override void Load(Serializer serializer) {
            base.Load(serializer);

            // An empty or absent macAddress key leaves the MAC as MACAddress.Empty instead of
            // parsing an empty string.
            string addressString = serializer.Read("macAddress", "");
            if (addressString.Length > 0) {
                m_macAddress = new MACAddress(addressString);
            } else {
                m_macAddress = MACAddress.Empty;
            }
            m_useEmulator = serializer.Read("useEmulator", false);
            addressString = serializer.Read("ipAddress", "255.255.255.255");
            // IPAddress.Parse throws FormatException on text that is not an address, so a bad
            // stored value stops the load here.
            m_ipAddress = IPAddress.Parse(addressString);
            addressString = serializer.Read("ipMask", "255.255.255.0");
            m_ipMask = IPAddress.Parse(addressString);
            addressString = serializer.Read("ipGateway", "0.0.0.0");
            m_ipGateway = IPAddress.Parse(addressString);
            m_statusPollingPeriod = serializer.Read("statusPollingPeriod", 2500);
            m_enableStackLight = serializer.Read("enableStackLight", false);
            m_enableStackLightAlarmOnErrors = serializer.Read("enableStackLightAlarmOnErrors", false);
            m_enableStackLightAlarmOnWarnings = serializer.Read("enableStackLightAlarmOnWarnings", false);
            m_enableBulkInkEmptyAlarm = serializer.Read("enableBulkInkEmptyAlarm", false);
            m_enableCommandLogging = serializer.Read("enableCommandLogging", false);
            // Enum.Parse is case-sensitive here, so a stored name that does not match a
            // JetEngineHardwareType member throws instead of falling back to V4Hardware.
            m_hardwareType = (JetEngineHardwareType)Enum.Parse(typeof(JetEngineHardwareType), serializer.Read("hardwareType", JetEngineHardwareType.V4Hardware.ToString()), false);
            // IOConfig must load before the output-event loop below; loading it later would
            // overwrite the relay flags that loop clears.
            m_ioConfig.Load(serializer);
            // Stored as a JetHW name, matching the string Save writes, then converted to
            // JetHardware.
            m_jetEngineTypeEx = (JetHardware)(JetHW)serializer.Read("jetEngineTypeEx", JetHW.Unknown, typeof(JetHW));
            m_communicationConfig.Load(serializer);
            m_ioEventsConfig.Load(serializer);

            // Any enabled output event whose action is InkError or InkWarning takes over its
            // output. On output 1 or 2 it turns off that output's relay enable. Output numbers
            // other than 1 and 2 are not touched.
            foreach (OutputEventConfig outputEvent in m_ioEventsConfig.OutputEventConfigs.Values) {
                if (outputEvent.Enable) {
                    if (outputEvent.Action == OutputEventConfig.OutputAction.InkError ||
                        outputEvent.Action == OutputEventConfig.OutputAction.InkWarning) {
                        if (outputEvent.OutputNumber == 1) {
                            m_ioConfig.Output1RelayEnable = false;
                        }
                        if (outputEvent.OutputNumber == 2) {
                            m_ioConfig.Output2RelayEnable = false;
                        }
                    }

                }
            }

            Encoder.Load(serializer);
            Sensor.Load(serializer);
        }

        public override void Save(Serializer serializer) {
            base.Save(serializer);

            serializer.Write("macAddress", m_macAddress.ToString());
            serializer.Write("useEmulator", m_useEmulator);
            serializer.Write("ipAddress", m_ipAddress.ToString());
            serializer.Write("ipMask", m_ipMask.ToString());
            serializer.Write("ipGateway", m_ipGateway.ToString());
            serializer.Write("statusPollingPeriod", m_statusPollingPeriod);
            serializer.Write("enableStackLight", m_enableStackLight);
            serializer.Write("enableStackLightAlarmOnErrors", m_enableStackLightAlarmOnErrors);
            serializer.Write("enableStackLightAlarmOnWarnings", m_enableStackLightAlarmOnWarnings);
            serializer.Write("enableBulkInkEmptyAlarm", m_enableBulkInkEmptyAlarm);
            serializer.Write("enableCommandLogging", m_enableCommandLogging);
            serializer.Write("hardwareType", m_hardwareType.ToString());

            // Copies the sensor's input-2 debounce into slot 2 of the IOConfig debounce array
            // before IOConfig saves, so the stored I/O settings carry the sensor value. This
            // changes m_ioConfig as a side effect of saving.
            m_ioConfig.InputsDebounceSelect[2] = Sensor.Input2Debounce;
            m_ioConfig.Save(serializer);
            // Written as the JetHW name so Load can read it back with the JetHW type.
            serializer.Write("jetEngineTypeEx", ((JetHW)m_jetEngineTypeEx).ToString());
            m_communicationConfig.Save(serializer);
            m_ioEventsConfig.Save(serializer);
            Encoder.Save(serializer);
            Sensor.Save(serializer);
        }

        public override void BuildDependencies(SystemConfiguration systemConfiguration) {
            base.BuildDependencies(systemConfiguration);

            // The parent is looked up by ParentId in the system's device set. A parent that is not
            // a LineConfig leaves m_lineConfig null, which Validate later reports.
            Device device = SystemConfiguration.Devices.Find(ParentId);
            if (device != null && device is LineConfig) {
                m_lineConfig = (LineConfig)device;
                // Numbering follows the order in which controllers join the line. If two
                // controllers are already listed, this one becomes 3 and is then appended.
                m_number = m_lineConfig.PrintControllerConfigs.Count + 1;
                m_lineConfig.PrintControllerConfigs.Add(this);
            }
        }

        public override void Validate(CallContext context) {
            base.Validate(context);
            if (m_number <= 0) {
                // The message says ImagerNumber, but it refers to m_number.
                context.AddError("Invalid ImagerNumber setting");
            }
            if (m_penConfigs.Count == 0) {
                // Create default pens
                for (int pen = 1; pen <= 4; pen++) {
                    PenConfig penConfig = new PenConfig();
                    penConfig.ParentId = Guid;
                    penConfig.Name = string.Format("Pen {0}", pen);
                    SystemConfiguration.Devices.Add(penConfig);
                    penConfig.BuildDependencies(SystemConfiguration);
                }

            }
            if (m_lineConfig != null) {
                // Letters are assigned only when a line is linked, because GetPenOrder reads the
                // line's conveyor direction and pen mounting.
                UpdatePenLetters();
            } else {
                context.AddError("Invalid line configuration setting");
            }
        }

        public void UpdatePenLetters() {
            if (m_lineConfig != null) {
                // The order array holds four letters, and pens take them in list order. This
                // relies on the list holding at most four pens.
                PenLetter[] penOrder = GetPenOrder();
                int penIndex = 0;
                foreach (PenConfig penConfig in m_penConfigs) {
                    penConfig.PenLetter = penOrder[penIndex++];
                    // Every pen's direction is reset to the line's default mounting, overwriting
                    // any per-pen value.
                    penConfig.PenDirection = m_lineConfig.DefaultPenMounting;
                }
            }
        }


        public void SwapPenDistances() {
            // Only print-controller-derivative hardware gets mirrored distances; for other
            // hardware this does nothing.
            if (!m_jetEngineTypeEx.IsPrintControllerDerivative()) {
                return;
            }
            foreach (PenGroupConfig penGroup in m_penGroupConfigs) {
                SwapPenDistancesInPenGroup(penGroup);
            }
        }

        public void SwapPenDistancesInPenGroup(PenGroupConfig penGroup) {
            if (!m_jetEngineTypeEx.IsPrintControllerDerivative()) {
                return;
            }
            // GetPens clips to the existing pens, so the count can be smaller than NumberOfPens.
            List<PenConfig> pens = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
            // Mirrors the alignment adjustments end to end. With three pens the middle one keeps
            // its value. Four pens [10,20,30,40] become [40,30,20,10]. Counts of 0, 1 or more than
            // 4 leave the pens unchanged.
            switch (pens.Count) {
            case 2:
                SwapPenAlignments(pens, 0, 1);
                break;
            case 3:
                SwapPenAlignments(pens, 0, 2);
                break;
            case 4:
                SwapPenAlignments(pens, 0, 3);
                SwapPenAlignments(pens, 1, 2);
                break;
            }
        }

        /// <summary>
        /// Exchanges only AlignmentAdjustment between the two pens; the other pen settings stay
        /// where they are.
        /// </summary>
        private void SwapPenAlignments(List<PenConfig> pens, int index1, int index2) {
            int swap = pens[index1].AlignmentAdjustment;
            pens[index1].AlignmentAdjustment = pens[index2].AlignmentAdjustment;
            pens[index2].AlignmentAdjustment = swap;
        }

        /// <summary>
        /// The position in the returned array is the pen number minus one. GetPenNumber,
        /// GetPenLetter and UpdatePenLetters all use this mapping.
        /// </summary>
        public PenLetter[] GetPenOrder(){
            PenLetter[] penOrder;
            if (!m_jetEngineTypeEx.IsPrintControllerDerivative()) {
                // jet direction
                bool ilc;
                // For non-derivative hardware this branch reads m_lineConfig, so a line must
                // already be linked.
                if (m_lineConfig.ConveyorDirection == ConveyorDirection.LeftToRight) {
                    ilc = true; // inverted image order
                } else {
                    ilc = false; // normal image order
                }
                // Example: a LeftToRight conveyor sets the flag, and Down mounting clears it
                // again, giving the order B, D, C, A.
                if (m_lineConfig.DefaultPenMounting == PenDirection.Down) {
                    // toggle because printing through pen mount
                    ilc = !ilc;
                }
                if (ilc) {
                    penOrder = new PenLetter[] { PenLetter.C, PenLetter.D, PenLetter.B, PenLetter.A };
                } else {
                    penOrder = new PenLetter[] { PenLetter.B, PenLetter.D, PenLetter.C, PenLetter.A };
                }
            } else {
                // no ilc
                penOrder = new PenLetter[] { PenLetter.A, PenLetter.B, PenLetter.C, PenLetter.D };
            }
            return penOrder;
        }

        /// <summary>
        /// Returns the one-based position of the letter in the current order. With the order C, D,
        /// B, A, letter B gives 3. A letter not in the order, such as None, gives 0.
        /// </summary>
        public int GetPenNumber(PenLetter penLetter) {
            PenLetter[] penOrder = GetPenOrder();
            int penNumber = 0;
            for (int i = 0; i < penOrder.Length; i++) {
                if (penOrder[i] == penLetter) {
                    penNumber = i + 1;
                    break;
                }
            }
            return penNumber;
        }

        /// <summary>
        /// Numbers outside 1 to 4 return PenLetter.None instead of throwing.
        /// </summary>
        public PenLetter GetPenLetter(int penNumber) {
            PenLetter penLetter = PenLetter.None;
            PenLetter[] penOrder = GetPenOrder();
            if (penNumber > 0 && penNumber <= penOrder.Length) {
                penLetter = penOrder[penNumber - 1];
            }
            return penLetter;
        }

        /// <summary>
        /// firstPen is one-based, and the result stops at the end of m_penConfigs. With four pens,
        /// firstPen 3 and numberOfPens 4 give only pens 3 and 4.
        /// </summary>
        public List<PenConfig> GetPens(int firstPen, int numberOfPens) {
            List<PenConfig> list = new List<PenConfig>();
            for (int i = firstPen - 1, count = 0; i < m_penConfigs.Count && count < numberOfPens; i++, count++) {
                list.Add(m_penConfigs[i]);
            }
            return list;
        }

        /// <summary>
        /// Returns true when the pen sits after the first position of a group. The first group that
        /// contains the pen decides the answer, and a pen in no group gives false.
        /// </summary>
        public bool IsStitchedToPreviousPen(PenConfig testPen) {
            bool result = false;
            bool found = false;
            foreach (PenGroupConfig penGroup in m_penGroupConfigs) {
                List<PenConfig> penConfigs = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
                int index = 0;
                foreach (PenConfig penConfig in penConfigs) {
                    if (penConfig == testPen) {
                        if (index > 0) {
                            result = true;
                        }
                        found = true;
                        break;
                    }
                    index++;
                }
                if (found) {
                    break;
                }
            }
            return result;
        }

        public bool IsStitchedToNextPen(PenConfig testPen) {
            bool result = false;
            bool found = false;
            foreach (PenGroupConfig penGroup in m_penGroupConfigs) {
                List<PenConfig> penConfigs = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
                int index = 0;
                foreach (PenConfig penConfig in penConfigs) {
                    // The index is raised before the comparison, so it is one-based. In a group of
                    // three, pens 1 and 2 return true and pen 3 returns false.
                    index++;
                    if (penConfig == testPen) {
                        if (index < penConfigs.Count) {
                            result = true;
                        }
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first pen holding the letter, or null when no pen has it.
        /// </summary>
        public PenConfig GetPenConfig(PenLetter penLetter) {
            PenConfig penConfig = null;
            foreach (PenConfig pen in m_penConfigs) {
                if (pen.PenLetter == penLetter) {
                    penConfig = pen;
                    break;
                }
            }
            return penConfig;
        }

        public void SetDefaultPenDistances(PenGroupConfig penGroup) {
            // Nothing is set for a group with no pen stall or no pens.
            if (penGroup.PenStallID == PenStallIDs.None || penGroup.NumberOfPens == 0) {
                return;
            }

            PenStallType appliedPenStallType = PenStallTypes.Current[penGroup.PenStallID];
            // The stall spacing times DPI times 2 is truncated to int, then integer-divided by
            // ResolutionSelect + 1. For example, spacing 0.5 at 600 DPI gives 600, and
            // ResolutionSelect 1 reduces that to 300.
            var appliedPenSpacing = (int)(appliedPenStallType.PenSpacing * Encoder.Dpi * 2);

            // scale to the sensor's discrete resolution
            appliedPenSpacing /= Sensor.ResolutionSelect + 1;

            var appliedLeadingEdgeDelay = (int)(appliedPenStallType.LeadingEdgeDelay * Encoder.Dpi * 2);
            appliedLeadingEdgeDelay /= Sensor.ResolutionSelect + 1;

            var penNumber = 0;
            List<PenConfig> pens = GetPens(penGroup.FirstPen, penGroup.NumberOfPens);

            // Each pen gets its zero-based position times the spacing plus the leading-edge delay.
            // Spacing 300 with delay 100 gives 100, 400 and 700.
            foreach (PenConfig penConfig in pens) {
                penConfig.AlignmentAdjustment = (int)((penNumber * appliedPenSpacing) + appliedLeadingEdgeDelay);
                penNumber++;
            }

            // For a right-to-left conveyor or a reversed print direction,
            // reverse the pen distance settings of the group.
            if (LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft || pens[0].PrintDirection) {
                // The swap only has an effect on print-controller-derivative hardware, because
                // SwapPenDistancesInPenGroup returns early otherwise.
                SwapPenDistancesInPenGroup(penGroup);
            }

        }

        /// <summary>
        /// The inner break leaves only the pen loop, so scanning carries on and the last group
        /// containing the pen is returned. It returns null when no group contains the pen.
        /// </summary>
        public PenGroupConfig GetPenGroupConfig(PenConfig penConfig) {
            PenGroupConfig penGroup = null;
            foreach (PenGroupConfig groupConfig in m_penGroupConfigs) {
                List<PenConfig> pens = GetPens(groupConfig.FirstPen, groupConfig.NumberOfPens);
                foreach (PenConfig pen in pens) {
                    if (pen == penConfig) {
                        penGroup = groupConfig;
                        break;
                    }
                }

            }
            return penGroup;
        }

        public JetEngineHardwareType GetHardwareType(){
            return m_hardwareType;
        }

        public JetEngineHardwareType ExtractHardwareType(uint currentFirmwareVersion) {
            // The firmware version is mapped to a hardware type. Nothing changes when the result
            // matches the current type.
            JetEngineHardwareType newType = Imager.GetHardwareType(currentFirmwareVersion);
            if (m_hardwareType != newType) {
                // Changing hardware types; change ALL the the settings to the defaults
                m_jetEngineTypeEx = (JetHardware)JetHardware.GetDefault(newType);
                m_hardwareType = newType;
                foreach (PenConfig penConfig in m_penConfigs) {
                    penConfig.Init();
                }
                SetupDefaultPenGroups();
                // Runs after the groups are rebuilt so each reset pen gets its letter and
                // direction again.
                UpdatePenLetters();
            }
            return m_hardwareType;
        }

        /// <summary>
        /// Returns true as soon as any input event is enabled; otherwise it checks the output
        /// events. It returns false when none are enabled.
        /// </summary>
        public bool CanEnableIOControl() {
            bool enable = false;
            foreach (InputEventConfig inputEvent in m_ioEventsConfig.InputEventConfigs.Values) {
                if (inputEvent.Enable) {
                    enable = true;
                    break;
                }

            }
            if (!enable) {
                foreach (OutputEventConfig outputEvent in m_ioEventsConfig.OutputEventConfigs.Values) {
                    if (outputEvent.Enable) {
                        enable = true;
                        break;
                    }
                }
            }
            return enable;
        }

        public void SetupDefaultPenGroups(){
            // Remove the current pen group definitions
            foreach (PenGroupConfig penGroup in PenGroupConfigs) {
                // Old groups are removed from the system device set as well as from this list, so
                // they do not remain as orphan devices.
                SystemConfiguration.Devices.Remove(penGroup.Guid);
            }
            PenGroupConfigs.Clear();

            // Printer types absent from PrinterTypes.Current leave the controller with no pen
            // groups after the clear.
            if (PrinterTypes.Current.Contains((JetHW)JetEngineType)) {
                if (OemSettings.Current.GarvarenSolo) {
                    // Solo HP stall pen group
                    PenGroupConfig penGroup = new PenGroupConfig();
                    penGroup.PenStallID = PenStallIDs.HP_Industrial;
                    penGroup.Name = penGroup.PenStallID.ToString();
                    penGroup.ParentId = Guid;
                    penGroup.Enabled = true;
                    SystemConfiguration.Devices.Add(penGroup);
                    penGroup.BuildDependencies(SystemConfiguration);
                    // Distances are computed from the group's default FirstPen and NumberOfPens,
                    // before the lines below limit it to pen 1.
                    SetDefaultPenDistances(penGroup);
                    // FOR GARVAREN SOLO - ONLY ENABLE THE FIRST PEN!!!!!!!!!
                    PenGroupConfigs[0].NumberOfPens=1;
                    PenGroupConfigs[0].FirstPen = 1;
                    PenConfigs[0].PowerEnable = true;
                    PenConfigs[0].PrintDirection = false;
                } else { // some other printer type.. (not applicable to a Solo)

                    // get the printer type corresponding to the number.
                    PrinterType printer = PrinterTypes.Current[(JetHW)JetEngineType];

                    // spot to start counting up pen #s
                    int penNumber = 1;

                    // now each pen stall in the printer type assembly... set up the stalls and pen groups.
                    foreach (PenStallAssemlby pensa in printer.StallInfo) {
                        PenGroupConfig penGroup = new PenGroupConfig();
                        penGroup.PenStallID = pensa.StallID;
                        penGroup.Name = penGroup.PenStallID.ToString();
                        penGroup.FirstPen = penNumber;
                        penGroup.NumberOfPens = pensa.NumberOfPens;
                        penGroup.ParentId = Guid;
                        SystemConfiguration.Devices.Add(penGroup);
                        penGroup.BuildDependencies(SystemConfiguration);
                        // Distances are set before the pens are powered, and each group uses only
                        // its own pen range.
                        SetDefaultPenDistances(penGroup);
                        // and for all the pens of this group... turn them on
                        foreach (PenConfig pc in GetPens(penGroup.FirstPen, penGroup.NumberOfPens)) {
                            pc.PowerEnable = true;
                        }
                        // jump to the next pen spot for the next pen stall
                        penNumber += penGroup.NumberOfPens;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the group from both this list and the device set, then powers off the pens it
        /// covered. The removed group's FirstPen and NumberOfPens are still read to find those
        /// pens.
        /// </summary>
        public void RemovePenGroup(PenGroupConfig penGroup) {
            PenGroupConfigs.Remove(penGroup);
            SystemConfiguration.Devices.Remove(penGroup.Guid);

            foreach (PenConfig pc in GetPens(penGroup.FirstPen, penGroup.NumberOfPens)) {
                pc.PowerEnable = false;
            }
        }

    }
}
