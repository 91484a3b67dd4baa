namespace LorneZo.Hardware
{
    /// <summary>
    /// Carried by PrintModeChangedEvent; no other mode is named anywhere.
    /// </summary>
    public enum PrintMode
    {
        Normal
    }
}
