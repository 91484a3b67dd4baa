/*
 * Sends a SimpleGarvaren command to the given IP endpoint.
 */
using System.Net;

namespace LorneZo.SimpleGarvaren
{
    public interface IGarvarenProxy
    {
        void SendMessage(IPEndPoint endPoint, ISimpleGarvarenCommand msg);
    }
}
