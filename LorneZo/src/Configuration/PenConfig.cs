using System;
using System.Diagnostics.CodeAnalysis;
using Brarimex.Utilities;

namespace LorneZo.Configuration
{
	/// <summary>
	/// Pen Configuration Device.
	/// </summary>
	public class PenConfig : Device
	{
		#region Class Members
		
		// A-D
		private PenLetter		m_penLetter;
		// UP/DOWN
		private PenDirection	m_penDirection;
		// Normal/Hi Flow/M-Series
        private InkSupplyType m_inkSupplyType;
		// 1.000"
		private double			m_distanceFromSensor;
		// 0
		private int				m_alignmentAdjustment;
		// 0
		private int				m_pixelsToDisable;
		// -1.0"
		private double			m_reverseDistanceFromSensor;
		// -1
		private int				m_reverseAlignmentAdjustment;
		// False
		private bool			m_autoCal;
		// False
		private bool			m_powerEnable;
		// True
		private bool			m_purgeEnable;
		// False
		private bool			m_sparseSpitEnable;
		// False
		private bool			m_warmingPulseEnable;
		// True
		private bool			m_pixelCounterEnable;
		// True
		private bool			m_enableAutomaticPenVoltageReprogramming;
		// 16.0
		private float			m_driveVoltage;
		// 35
		private uint			m_tempA2DThreshold;
		// 1.9us
		private float			m_firePulseLength;
		// 750us
		private uint			m_warmingPulseLength;
		// 12us
		private uint			m_subFireInterval;
		// false = up, true = down
		private bool			m_printDirection;
		// Milliseconds
		private uint			m_powerUpDelay;
		// DriveParameters.axr type - Default, AliAKA or Custom
		private DriveParametersType	m_driveParametersType;
		// ROS only, allows the offset of fixed shift by number of sub pixels (6pl)
		private int				m_shiftSensorOffset;
		// First Image Pixel for UDOT only
		private uint			m_firstImagePixel;
		// First Image Sub Pixel for UDOT only
		private byte			m_firstImageSubPixel;
        // Lock the ink cartridge type id as default id.
        private int             m_lockInkCartridgeTypeId;
		#endregion Class Members

		#region Class Properties

		/// <summary>
		/// Getter and setter for the A-D member.
		/// </summary>
		public PenLetter PenLetter
		{
			get { return m_penLetter; }
			set { m_penLetter = value; }
		}

		/// <summary>Getter and setter for the UP/DOWN member.</summary>
		public PenDirection PenDirection
		{
			get { return m_penDirection; }
			set { m_penDirection = value; }
		}

		/// <summary>Getter and setter for the Supply type member.</summary>
		public InkSupplyType InkSupplyType
		{
			get { return m_inkSupplyType; }
			set { m_inkSupplyType = value; }
		}

		/// <summary>Getter and setter for the distance from sensor member.</summary>
		public double DistanceFromSensor
		{
			get { return m_distanceFromSensor; }
			set { m_distanceFromSensor = value; }
		}

		/// <summary>Getter and setter for the alignment adjustement member.</summary>
		public int AlignmentAdjustment
		{
			get { return m_alignmentAdjustment; }
			set { m_alignmentAdjustment = value; }
		}

		/// <summary>Getter and setter for the reverse distance from sensor.</summary>
		public double ReverseDistanceFromSensor
		{
			get { return m_reverseDistanceFromSensor; }
			set { m_reverseDistanceFromSensor = value; }
		}

		/// <summary>Getter and setter for the reverse alignment adjustment.</summary>
		public int ReverseAlignmentAdjustment
		{
			get { return m_reverseAlignmentAdjustment; }
			set { m_reverseAlignmentAdjustment = value; }
		}

		/// <summary>
		/// Getter and setter for the pixles to disable.
		/// </summary>
		public int PixelsToDisable
		{
			get { return m_pixelsToDisable; }
			set { m_pixelsToDisable = value; }
		}

		/// <summary>Getter and setter for the the auto cal.</summary>
		public bool AutoCal
		{
			get { return m_autoCal; }
			set { m_autoCal = value; }
		}

		/// <summary>Getter and setter for the power enable member.</summary>
		public bool PowerEnable
		{
			get { return m_powerEnable; }
			set { m_powerEnable = value; }
		}

		/// <summary>Getter and setter for the purge Enable member.</summary>
		public bool PurgeEnable
		{
			get { return m_purgeEnable; }
			set { m_purgeEnable = value; }
		}

		/// <summary>
		/// Getter and setter for the spitting member.
		/// </summary>
		public bool SparseSpitEnable
		{
			get { return m_sparseSpitEnable; }
			set { m_sparseSpitEnable = value; }
		}

		/// <summary>Getter and setter for the warming pulse enable member.</summary>
		public bool WarmingPulseEnable
		{
			get { return m_warmingPulseEnable; }
			set { m_warmingPulseEnable = value; }
		}

		/// <summary>Getter and setter for the pixel counter enable member.</summary>
		public bool PixelCounterEnable
		{
			get { return m_pixelCounterEnable; }
			set { m_pixelCounterEnable = value; }
		}

		/// <summary>Getter and setter for the enable automatic pen voltage reprogramming member.</summary>
		public bool EnableAutomaticPenVoltageReprogramming
		{
			get { return m_enableAutomaticPenVoltageReprogramming; }
			set { m_enableAutomaticPenVoltageReprogramming = value; }
		}

		/// <summary>Getter and setter for the drive voltage member.</summary>
		public float DriveVoltage
		{
			get { return m_driveVoltage; }
			set { m_driveVoltage = value; }
		}

		/// <summary>Getter and setter for the temp a2d threshold member.</summary>
		public uint TempA2DThreshold
		{
			get { return m_tempA2DThreshold; }
			set { m_tempA2DThreshold = value; }
		}

		/// <summary>Getter and setter for the fire pulse length member.</summary>
		public float FirePulseLength
		{
			get { return m_firePulseLength; }
			set { m_firePulseLength = value; }
		}

		/// <summary>Getter and setter for the warming pulse length member.</summary>
		public uint WarmingPulseLength
		{
			get { return m_warmingPulseLength; }
			set { m_warmingPulseLength = value; }
		}

		/// <summary>Getter and setter for the sub fire interval member.</summary>
		public uint SubFireInterval
		{
			get { return m_subFireInterval; }
			set { m_subFireInterval = value; }
		}

		/// <summary>Getter and setter for the print direction member.</summary>
		public bool PrintDirection
		{
			get { return m_printDirection; }
			set { m_printDirection = value; }
		}

		/// <summary>Getter and setter for the power up delay.</summary>
		public uint PowerUpDelay
		{
			get { return m_powerUpDelay; }
			set { m_powerUpDelay = value; }
		}

		/// <summary>Getter and setter for the power up delay enable flag.</summary>
		public bool PowerUpDelayEnabled
		{
			// Enabled is derived from the delay rather than kept as a separate flag, so a delay of
			// 0 means disabled and any nonzero delay means enabled.
			get { return m_powerUpDelay != 0; }
			// Enabling always stores a fixed 250 ms delay and disabling stores 0, so any other
			// delay set through PowerUpDelay reads back here only as enabled or disabled.
			set { m_powerUpDelay = (value) ? 250u : 0u; }
		}

		/// <summary>
		/// Getter and setter for the DriveParameters.axr type.
		/// </summary>
		public DriveParametersType DriveParametersType
		{
			get { return m_driveParametersType; }
			set { m_driveParametersType = value; }
		}

		/// <summary>Getter and setter for ROS only, allows the offset of fixed shift by number of sub pixels (6pl).</summary>
		public int ShiftSensorOffset
		{
			get { return m_shiftSensorOffset; }
			set { m_shiftSensorOffset = value; }
		}

		/// <summary>First Image Pixel for UDOT only</summary>
		public uint FirstImagePixel
		{
			get { return m_firstImagePixel; }
			set { m_firstImagePixel = value; }
		}

		/// <summary>First Image Sub Pixel for UDOT only</summary>
		public byte FirstImageSubPixel
		{
			get { return m_firstImageSubPixel; }
			set { m_firstImageSubPixel = value; }
		}

		/// <summary>Getter for the pen enum name</summary>
		public string PenLabel
		{
			// The pen letter name is placed into the resource format, so PenLetter.None produces a
			// label built from None.
			get { return string.Format(Properties.Resources.PenLabel, m_penLetter.ToString()); }
		}

        /// <summary>Getter and setter for the locked ink cartridge type id</summary>
        public int LockInkCartridgeTypeId
        {
            get { return m_lockInkCartridgeTypeId; }
            set { m_lockInkCartridgeTypeId = value; }
        }
		#endregion Class Properties

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the PenConfig class.
		/// </summary>
		public PenConfig()
		{
			// The constructor runs Init so a new pen starts from the same defaults that Init
			// restores on demand, including the values taken from OemSettings.Current.
			Init();
		}
		#endregion Constructors

		#region Implementation

		/// <summary>
		/// Set all values to default.
		/// </summary>
		public void Init()
		{
			// initialize attributes
			// None
			m_penLetter = PenLetter.None;
			// UP
			m_penDirection = PenDirection.Up;
			// OemSettings default ink supply type
            m_inkSupplyType = Configuration.OemSettings.Current.DefaultInkSupplyType;
			// 1.000"
			m_distanceFromSensor = 1.000;
			// 0
			m_alignmentAdjustment = 0;
			// 0 for the first pen or an unnamed pen, 4 otherwise
			if (base.Name.Equals("Pen 1") || String.IsNullOrEmpty(base.Name))
				m_pixelsToDisable = 0;
			else
				m_pixelsToDisable = 4;
			// -1.000"
			m_reverseDistanceFromSensor = -1.0;
			// -1
			m_reverseAlignmentAdjustment = -1;
			// False
			m_autoCal = false;
			// False
			m_powerEnable = false;
			// True
			m_purgeEnable = true;
			// False
			m_sparseSpitEnable = false;
			// False
			m_warmingPulseEnable = false;
			// True
			m_pixelCounterEnable = true;
			// True
			m_enableAutomaticPenVoltageReprogramming = true;
			// OemSettings default drive voltage
            m_driveVoltage = Configuration.OemSettings.Current.DefaultDriveVoltage;
			// 35
			m_tempA2DThreshold = 35;
			// 1.9us
			m_firePulseLength = 1.9f;
			// 750us
			m_warmingPulseLength = 750;
			// 12us
			m_subFireInterval = 12;
			// False - print direction up direction
			m_printDirection = false;
			// Milliseconds
			m_powerUpDelay = 0;
			// DriveParameters.axr type - Default, AliAKA or Custom
			m_driveParametersType = DriveParametersType.Default;
			// ROS only, allows the offset of fixed shift by number of sub pixels (6pl)
			m_shiftSensorOffset = 0;
			// First pixel to print logic function of the UDOT option
			m_firstImagePixel = 0;
			// First sub pixel to print logic function of the UDOT option
			m_firstImageSubPixel = 0;
            // Lock the type of ink cartridge.
            m_lockInkCartridgeTypeId = 0;
		}

		/// <summary>Loads the object from an XML element</summary>
		/// <param name="serializer">Serializer used for saving, restoring</param>
		public override void Load(Serializer serializer)
		{
			// Base fields are read first so the pen values below are restored on top of the common
			// device state.
			base.Load(serializer);

			// Enum values are read back by type from the names that Save writes with ToString, so
			// renaming an enum member makes older stored values unreadable.
			m_penLetter					= (PenLetter)serializer.Read("penLetter", PenLetter.None, typeof(PenLetter));
			m_penDirection				= (PenDirection)serializer.Read("penDirection", PenDirection.Up, typeof(PenDirection));
			// Default to the OemSettings ink supply type
            m_inkSupplyType = (InkSupplyType)serializer.Read("inkSupplyType", Configuration.OemSettings.Current.DefaultInkSupplyType, typeof(InkSupplyType));
			m_distanceFromSensor		= serializer.Read("distanceFromSensor", 1.000);
			m_alignmentAdjustment		= serializer.Read("alignmentAdjustment", 0);
			// A missing pixelsToDisable always loads as 0, whatever the pen name, unlike Init,
			// which picks 0 or 4 from the name.
			m_pixelsToDisable			= serializer.Read("pixelsToDisable", 0);
			m_reverseDistanceFromSensor	= serializer.Read("reverseDistanceFromSensor", -1.000);
			m_reverseAlignmentAdjustment= serializer.Read("reverseAlignmentAdjustment", -1);
			// Default to False - No Auto Cal
			m_autoCal					= serializer.Read("autoCal", false);
			// Default to True - Power enabled
			m_powerEnable				= serializer.Read("powerEnable", true);
			// Default to True (spit when power is off)
			m_purgeEnable				= serializer.Read("purgeEnable", true);
			// Default to False (no spitting during idle)
			m_sparseSpitEnable			= serializer.Read("sparseSpitEnable", false);
			// Default to False (no Warming Pulses)
			m_warmingPulseEnable		= serializer.Read("warmingPulseEnable", false);
			// Default to True (Counting Pixels)
			m_pixelCounterEnable		= serializer.Read("pixelCounterEnable", true);
			// Default to True (Automatically Voltage Scaling)
			m_enableAutomaticPenVoltageReprogramming = serializer.Read("enableAutomaticPenVoltageReprogramming", true);
			// Default to OemSettings.DefaultDriveVoltage
            m_driveVoltage              = (float)serializer.Read("driveVoltage", Configuration.OemSettings.Current.DefaultDriveVoltage);
			// Default to 35 A2D Counts (the larger the number, the colder the sensor)
			m_tempA2DThreshold			= serializer.Read("tempA2DThreshold", 35u);
			// Default to 1900ns
			m_firePulseLength			= (float)serializer.Read("firePulseLength", 1.9000);
			// Default to 750us
			m_warmingPulseLength		= serializer.Read("warmingPulseLength", 750u);
			// Default to 12us
			m_subFireInterval			= serializer.Read("subFireInterval", 12u);
			// Default to false - print direction from up to down
			m_printDirection			= serializer.Read("printDirection", false);
			// Default to 0 (disabled) - print delay after detecting media
			m_powerUpDelay				= serializer.Read("powerUpDelay", 0u);
			// Default to Unknown - drive vs ALI/AKA
            m_driveParametersType       = (DriveParametersType)serializer.Read("driveParametersType", DriveParametersType.Unknown, typeof(DriveParametersType));
            // Default to zero (no locked ink cartridge)
            m_lockInkCartridgeTypeId    = serializer.Read("lockInkCartridgeTypeId", 0);
		}

		/// <summary>Saves the object to an XML element</summary>
		/// <param name="serializer">Serializer used for saving, restoring</param>
		public override void Save(Serializer serializer)
		{
			// Base fields are written first, matching the order Load reads them in.
			base.Save(serializer);

			// Enums are saved by name rather than by number, which keeps stored values valid if
			// the members are reordered.
			serializer.Write("penLetter", m_penLetter.ToString());
			serializer.Write("penDirection",m_penDirection.ToString());
			serializer.Write("inkSupplyType", m_inkSupplyType.ToString());
			serializer.Write("distanceFromSensor", m_distanceFromSensor);
			serializer.Write("alignmentAdjustment", m_alignmentAdjustment);
			serializer.Write("pixelsToDisable", m_pixelsToDisable);
			serializer.Write("reverseDistanceFromSensor", m_reverseDistanceFromSensor);
			serializer.Write("reverseAlignmentAdjustment", m_reverseAlignmentAdjustment);
			serializer.Write("autoCal", m_autoCal);
			serializer.Write("powerEnable", m_powerEnable);
			serializer.Write("purgeEnable", m_purgeEnable);
			serializer.Write("sparseSpitEnable", m_sparseSpitEnable);
			serializer.Write("warmingPulseEnable", m_warmingPulseEnable);
			serializer.Write("pixelCounterEnable", m_pixelCounterEnable);
			serializer.Write("enableAutomaticPenVoltageReprogramming", m_enableAutomaticPenVoltageReprogramming);
			// Float and unsigned values are all widened to double for writing, and Load narrows or
			// reads them back into their own types.
			serializer.Write("driveVoltage", (double)m_driveVoltage);
			// An unsigned value written as a double must still be whole when read back as uint,
			// for example 35 is stored as 35.0.
			serializer.Write("tempA2DThreshold", (double)m_tempA2DThreshold);
			serializer.Write("firePulseLength", (double)m_firePulseLength);
			serializer.Write("warmingPulseLength", (double)m_warmingPulseLength);
			serializer.Write("subFireInterval", (double)m_subFireInterval);
			serializer.Write("printDirection", m_printDirection);
			serializer.Write("powerUpDelay", (double)m_powerUpDelay);
			serializer.Write("driveParametersType", m_driveParametersType.ToString());
			serializer.Write("lockInkCartridgeTypeId", m_lockInkCartridgeTypeId);
		}

		/// <summary>Establish inter element links after all elements are loaded</summary>
		/// <param name="systemConfiguration">Configuration with all elements</param>
		public override void BuildDependencies(SystemConfiguration systemConfiguration)
		{
			// Base links are built first, and the parent is looked up only afterwards, once every
			// device in the configuration has been loaded.
			base.BuildDependencies(systemConfiguration);
			// Find the parent device
			Device d = systemConfiguration.Devices.Find(ParentId);
			// If we found our device and it's the parent PC
			if (d != null && d is PrintControllerConfig)
				// Add our pen to the pen configuration collection
				((PrintControllerConfig)(d)).PenConfigs.Add(this);
		}

		/// <summary>
		/// Gets the pen stall id.
		/// </summary>
		/// <returns></returns>
		internal byte GetPenStallId()
		{
			// 0xFF marks a pen letter with no stall, such as None, so callers can tell an
			// unassigned pen from stall 0.
			byte retval = 0xFF;	// invalid pen stall
			
			// Letters map to stall ids in order, A to 0 through D to 3; an added letter falls to
			// the default and yields 0xFF until it gets its own case.
			switch(m_penLetter) 
			{
				case PenLetter.A:
					retval = 0;	// Pen A
					break;
				case PenLetter.B:
					retval = 1;	// Pen B
					break;
				case PenLetter.C:
					retval = 2; // Pen C
					break;
				case PenLetter.D:
					retval = 3;	// Pen D
					break;
				default:
					break;
			}
			// The result is always 0 to 3 for letters A to D, or 0xFF for every other letter.
			return retval;
		}
		#endregion Implementation
	}
}
