/*
 * Serial settings for one line, stored through the Brarimex serializer under fixed keys;
 * ComPortManager hands them to each ComPortClient it builds, and an empty PortName makes it build
 * none.
 */
using System;
using System.IO.Ports;
using Brarimex.Utilities;
namespace LorneZo.DynamicData
{
    [Serializable]
    public class ComPortConfig : ISerializer 
    {
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }

        public void Save(Serializer serializer)
        {
            serializer.Write("PortName", PortName);
            serializer.Write("BaudRate", BaudRate);
            // Parity and StopBits are written as enum names; Load reads them back by their enum
            // type.
            serializer.Write("Parity", Parity.ToString());
            serializer.Write("DataBits", DataBits);
            serializer.Write("StopBits", StopBits.ToString());
        }

        public void Load(Serializer serializer)
        {
            PortName = serializer.Read("PortName", string.Empty);
            // Defaults used when a key is absent: 128000 baud, no parity, 8 data bits and one stop
            // bit.
            BaudRate = serializer.Read("BaudRate", 128000);
            Parity = (Parity)serializer.Read("Parity", Parity.None, typeof(Parity));
            DataBits = serializer.Read("DataBits", 8);
            StopBits = (StopBits)serializer.Read("StopBits", StopBits.One, typeof(StopBits));
        }
    }
}
