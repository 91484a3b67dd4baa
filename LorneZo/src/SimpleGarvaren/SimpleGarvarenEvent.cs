using System;

namespace LorneZo.SimpleGarvaren
{
    /// <summary>
    /// A SimpleGarvaren command received or sent through a proxy.
    /// </summary>
    public class SimpleGarvarenEvent
    {
        public IGarvarenProxy Proxy { get; private set; }
        public ISimpleGarvarenCommand Message { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public SimpleGarvarenEvent(ISimpleGarvarenCommand cmd, IGarvarenProxy proxy)
        {
            TimeStamp = DateTime.Now;
            Message = cmd;
            Proxy = proxy;
        }
    }
}
