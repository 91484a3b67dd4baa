namespace LorneZo.Hardware
{
    /// <summary>
    /// State of a print controller or of a whole line. Status writes and parses these names, so
    /// they are spelled as persisted.
    /// </summary>
    public enum ControllerState
    {
        Unknown,
        NotAvailable,
        NotConnected,
        Idle,
        Configuring,
        UpdatingFW,
        ReadyToPrint,
        Printing,
        Stopping,
        Error
    }
}
