namespace LorneZo.Configuration
{
    /// <summary>
    /// Pen slot letter. A to D carry their character codes, so 'A' + index gives the letter and
    /// (byte)letter is the pen id sent to the print controller.
    /// </summary>
    public enum PenLetter
    {
        None = 0,
        A = 'A',
        B = 'B',
        C = 'C',
        D = 'D',
    }

    /// <summary>
    /// Pen mounting; the line's default mounting is copied to its pens.
    /// </summary>
    public enum PenDirection
    {
        Up,
        Down,
        SnakedInGroup,
        RowAB_RowCD,
    }

    public enum ConveyorDirection
    {
        LeftToRight,
        RightToLeft,
    }

    public enum InkSupplyType
    {
        Cartridge,
        Bulk,
        DoubleTank,
    }

    public enum DriveParametersType
    {
        Unknown,
        Default,
        Custom,
    }

    public enum PenStallIDs
    {
        Unknown,
        None,
        HP_OEM_Plastic,
        HP_Industrial,
        HP_Low_Profile,
        HP_All_Metal,
        HP_Imager,
        HP_Afterburner,
    }

    /// <summary>
    /// Settings whose change is guarded by a permission level.
    /// </summary>
    public enum PermissionElement
    {
        DateTime,
        PenAlignment,
        LoadJob,
        LoadAllJobs,
        Counter,
    }

    public enum PermissionLevel
    {
        Operator,
        Technician,
    }

    public enum SystemUnit
    {
        Imperial,
        Metric,
    }

    public enum PrintSpeedDisplayUnit
    {
        InchesPerSecond,
        MetersPerMinute,
    }

    /// <summary>
    /// OEM profile of OemSettings.
    /// </summary>
    public enum Oem
    {
        DorriDex,
        HP,
    }

    public enum PulseWarmEnum
    {
        pulseWarmDisable,
        pulseWarmEnable,
    }

    /// <summary>
    /// Ink type ids of the preset inks.
    /// </summary>
    public enum PresetInk
    {
        DefaultManaged = 1,
        DefaultNonManaged = 2,
    }

    /// <summary>
    /// Input debounce time, stored and sent as its number.
    /// </summary>
    public enum InputDebounce
    {
        µs_1_5 = 0,
        µs_16 = 1,
        ms_65 = 2,
    }

    /// <summary>
    /// External I/O module, stored as its number.
    /// </summary>
    public enum ExternalIOModule
    {
        None = 0,
    }

    /// <summary>
    /// Input that reverses the print direction; sent as its number.
    /// </summary>
    public enum BiDirectionalPrintInput
    {
        Input3 = 3,
    }

    public enum BiDirectionalPrintReverseState
    {
        ActiveHigh,
        ActiveLow,
    }

    public enum AlphaCodeType
    {
        Hour,
        Minute,
        Day,
        DayOfYear,
        Date,
        Week,
        Month,
        Year,
    }
}
