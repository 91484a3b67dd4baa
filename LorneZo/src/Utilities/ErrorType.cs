namespace LorneZo.Utilities
{
    /// <summary>
    /// Kind of an error record. ResultCmd sends it as an int32 and by name, so the numbers and
    /// names are fixed.
    /// </summary>
    public enum ErrorType
    {
        Unknown = 0,
        Error = 1,
        Warning = 2,
        InkError = 3,
        InkWarning = 4,
        SystemReady = 5
    }
}
