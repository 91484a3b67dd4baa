/*
 * Command codes sized to fit in one byte: 0x00 to 0x04 form a low block, then codes jump to 0x10
 * and run through 0x20, so 0x05 to 0x0F have no member.
 */
namespace V4Communications
{
    public enum CleanCommands
    {
        /// <summary>
        /// None is 0, so it is also the value of a CleanCommands field that was never set.
        /// </summary>
        None = 0x00,
        Print = 0x01,
        Park = 0x02,
        Clean = 0x03,
        RemoveTray = 0x04,
        MaintenanceOffset = 0x10,
        JogUp = 0x11,
        JogDown = 0x12,
        JogIn = 0x13,
        JogOut = 0x14,
        Reset = 0x15,
        HomeVertical = 0x16,
        HomeHorizontal = 0x17,
        Spit = 0x18,
        DownPrint = 0x19,
        DownCap = 0x1A,
        DownSpit = 0x1B,
        DownWickWipe = 0x1C,
        OutRemTray = 0x1D,
        OutWickWipe = 0x1E,
        PrintHeight = 0x1F,
        CalibrateVertical = 0x20
    }
}
