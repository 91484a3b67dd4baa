namespace LorneZo.DynamicData
{
    public interface IddConfig
    {
        int PortAscii { get; }
        /// <summary>
        /// Keep-alive period in milliseconds.
        /// </summary>
        int KeepAliveTimeout { get; }
    }
}
