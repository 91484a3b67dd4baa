namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// Message ids of the SimpleGarvaren protocol; the name of each value is the XML element name
    /// of the command.
    /// </summary>
    public enum SimpleGarvarenCommand : byte
    {
        LineStatus = 16,
        LineStatusResponse = 17,
        Result = 18,
        RunJob = 19,
        SendLoadRunJob = 20,
        LoadRunJob = 21,
        Ack = 22,
        StopJob = 23,
        KeepAlive = 24,
        DirConfig = 25,
        LoadRunXMLJob = 32
    }
}
