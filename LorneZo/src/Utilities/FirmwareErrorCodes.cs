namespace LorneZo.Utilities
{
    /// <summary>
    /// Imager firmware error codes that LineMonitor acts on (the board's own numbers).
    /// </summary>
    public enum FirmwareErrorCodes : uint
    {
        PSSODataUnderRun = 0x01,
        PenBufferOutOfSync = 0x05,
        PrintheadBufferOutOfSync = 0x08,
        JamError = 0x0E,
        AbortFromPC = 0x0F
    }
}
