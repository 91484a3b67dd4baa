namespace LorneZo.Hardware
{
    /// <summary>
    /// Stack light outputs of a print controller; the value is the output number sent to the
    /// imager. NONE is never sent.
    /// </summary>
    public enum StackLightOutput
    {
        NONE = -1,
        GREEN = 0,
        YELLOW = 1,
        RED = 2,
        ALARM = 3
    }

    /// <summary>
    /// Sent as a byte, with the values of ImagerStatus.OutputState.
    /// </summary>
    public enum StackLightState
    {
        OFF = 0,
        SOLID = 1,
        ON = 1,
        FLASH = 2
    }
}
