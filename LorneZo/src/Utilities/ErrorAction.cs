namespace LorneZo.Utilities
{
    /// <summary>
    /// What last happened to an error record; operations logs store it by name.
    /// </summary>
    public enum ErrorAction
    {
        Unknown = 0,
        New,
        OpCleared,
        SysCleared
    }
}
