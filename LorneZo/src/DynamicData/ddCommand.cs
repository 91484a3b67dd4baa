namespace LorneZo.DynamicData
{
    /// <summary>
    /// Message ids of the dynamic data protocol; the name of each value is the command's Name.
    /// </summary>
    public enum ddCommand : byte
    {
        Acknowledge = 32,
        ClearPrintSystem = 33,
        ExecutePurge = 34,
        GetSystemStatus = 35,
        InitializeStaticRecordData = 36,
        DataAcknowledge = 37,
        StartJob = 38,
        StopJob = 39,
        ImagerError = 40,
        ImagerWarning = 41,
        PagePrinted = 42,
        PurgeCycleCompleted = 43,
        SystemReady = 44,
        SystemNotReady = 45,
        KeepAlive = 48,
        PrintDynamicData = 240,
        HostPrintData = 241,
        ImagerPrintData = 242
    }
}
