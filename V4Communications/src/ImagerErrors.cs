/*
 * Error codes for the imager. 0x08 and 0x0E through 0x13 have no member, so a raw code cast from
 * those gaps matches no name, and ToString prints it as a bare number.
 */
namespace V4Communications
{
    public enum ImagerErrors
    {
        PEN_UNDERRUN = 0x01,
        ILLEGAL_COMMAND = 0x02,
        EXTERNAL_IO_DEVICE_FAILURE = 0x03,
        PEN_BUFFER_WRITE_ERROR = 0x04,
        PEN_BUFFER_OUT_OF_SYNC = 0x05,
        RASTER_BUFFER_LOAD_ERROR = 0x06,
        PEN_POWER_FAULT_ERROR = 0x07,
        COMMAND_EXECUTION_ERROR = 0x09,
        COMMUNICATIONS_BUFFER_OVERFLOW = 0x0A,   // 10
        SYSTEM_OVERLOAD = 0x0B,     // 11
        PRINT_CYCLE_START_FAILURE = 0x0C, // 12
        DOUBLE_TOF = 0x0D, // 13
        /// <summary>
        /// Codes resume here at 0x15 (21) after DOUBLE_TOF at 0x0D (13).
        /// </summary>
        PARTIAL_PEN_UNDERRUN = 0x15,   // 21
        PEN_SYNC_TEST_FAILURE = 0x16,   // 22
        /// <summary>
        /// The member name is spelled as shown, and any code that refers to it must use that exact
        /// spelling.
        /// </summary>
        OUT_OF_BUFFERS_EROR = 0x17,   // 23
        DEBUG_DATA = 0x18,
        DATABASE_LOAD_ERROR = 0x19,
        COMMUNICATION_ERROR = 0x1A,
        OBR_RENDERING_ERROR = 0x1B,
        XML_TRANSLATION_ERROR = 0x1C,
        PEN_STATUS_ERROR = 0x1D // 29
    }
}
