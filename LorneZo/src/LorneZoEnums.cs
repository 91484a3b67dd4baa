namespace LorneZo
{
    /// <summary>
    /// Jet hardware models. The values are the PrinterTypes keys (looked up by (int)); the
    /// configuration stores the names.
    /// </summary>
    public enum JetHW
    {
        Unknown = 0,
        AC_Imager = 1000,
        MC_Imager = 1001,
        PrintController = 1002,
        SatelliteController = 1003,
        OEM = 1004,
        HP_LowProfile = 1005,
        HP_Core2 = 1006,
        HP_Core1 = 1007,
    }

    /// <summary>
    /// Hardware family of printer and pen stall types.
    /// </summary>
    public enum HardwareType
    {
        Unknown,
        HP,
    }

    /// <summary>
    /// Vertical print resolution of a line, stored by name.
    /// </summary>
    public enum VerticalResolution
    {
        DPI_150,
        DPI_300_EVEN,
        DPI_300_ODD,
        DPI_600,
    }
}
