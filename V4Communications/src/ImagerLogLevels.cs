/*
 * Bit flags that choose which kinds of imager operation are logged. They combine with OR: for
 * example, Command | PenOperations gives 0x0011.
 */
using System;

namespace V4Communications
{
    [Flags]
    public enum ImagerLogLevels
    {
        None                            = 0x0000,
        Command                         = 0x0001,
        RegisterOperation               = 0x0002,
        LowLevelRegisterOperations      = 0x0004,
        PrintOperations                 = 0x0008,
        PenOperations                   = 0x0010,
        FlashOperations                 = 0x0020,
        CleaningStationOperations       = 0x0040,
        Miscellaneous                   = 0x0080,
        /// <summary>
        /// ErrorMessages takes the top bit, 0x8000, which leaves bits 0x0100 to 0x4000 unassigned.
        /// </summary>
        ErrorMessages                   = 0x8000,
        /// <summary>
        /// All sets all 16 bits, including the unassigned ones, so it is not the OR of the named
        /// flags, which is 0x80FF.
        /// </summary>
        All                             = 0xFFFF
    }
}
