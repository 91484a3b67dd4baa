using LorneZo.Utilities;

namespace LorneZo.Hardware
{
    /// <summary>
    /// Whoever asked a line to start a job (e.g. a dynamic data connection) and gets the outcome back.
    /// </summary>
    public interface ISender
    {
        void SendMessageBack(int lineIndex, bool success, ErrorType errorType, int code, string text);
    }
}
