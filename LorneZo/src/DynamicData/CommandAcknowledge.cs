/*
 * Carries one acknowledged-command byte for the Acknowledge command. OnWrite writes only
 * AckCommand and OnRead reads only that byte back, so a write followed by a read on the same
 * stream restores the value.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Brarimex.IO;
using System.Windows.Forms;
using LorneZo.Utilities;

namespace LorneZo.DynamicData
{
    /// <summary>
    /// Command Acknowledge.
    /// </summary>
    [Serializable()]
    public class CommandAcknowledge : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
    {
        public byte AckCommand
        {
            get;
            private set;
        }

        public CommandAcknowledge()
            : base(ddCommand.Acknowledge)
        {
            // Without an argument AckCommand starts at 0xFF until OnRead replaces it.
            AckCommand = 0XFF;
        }

        public CommandAcknowledge(byte ackCmd)
            : base(ddCommand.Acknowledge)
        {
            AckCommand = ackCmd;
        }

        public override void OnWrite(BrarimexBinaryWriter writer)
        {
            writer.Write(AckCommand);
        }

        public override void OnRead(BrarimexBinaryReader reader)
        {
            AckCommand = reader.ReadByte();
        }
    }

}
