namespace LorneZo.SimpleGarvaren
{
    public interface ISimpleGarvarenConfig
    {
        int PortAscii { get; }
        int DataPushTimeoutInSeconds { get; }
        /// <summary>
        /// Keep-alive period in milliseconds.
        /// </summary>
        int KeepAliveTimeout { get; }
    }
}
