namespace LorneZo.DynamicData
{
    /// <summary>
    /// A host connection of one line (socket or serial port).
    /// </summary>
    public interface IDDProxy
    {
        int LineIndex { get; }
        void SendMessage(IddCommand msg);
    }
}
