namespace V4Communications
{
    /// <summary>
    /// Warning codes from the imaging engine; 0x09 through 0x0E are not defined here, and the
    /// comments give each value in decimal.
    /// </summary>
    public enum ImagerWarnings
    {
        NO_RESPONSE_FROM_PEN_DRIVER = 0x01,
        ILLEGAL_CARTRIDGE_ID = 0x02,
        PEN_OUT_OF_SYNC_CHECK_DISABLED = 0x03,
        PEN_FAILED_TO_POWER_UP = 0x04,
        PEN_EARLY_PAGE_TERMINATION = 0x05,
        INVALID_COMMAND = 0x06,
        DATA_BUFFER_OVERWRITE = 0x07,
        ImagerBufferEmpty = 0x08,
        ILLEGAL_CARTRIDGE = 0x0F,   // 15
        NON_MANAGED_INK_CARTRIDGE = 0x10, // 16
        FAILED_TO_LOAD_MANAGED_INK_PARAMS = 0x11, // 17
        MANAGED_INK_NO_DATABASE = 0x12, // 18
        PEN_STATUS_WARNING = 0x13, // 19
        DRAFT_MODE_SELECTED = 0x14 // 20
    }
}
