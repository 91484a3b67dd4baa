/*
 * A message sent through IDDProxy, with its id, name, source and byte form.
 */
using Brarimex.IO;

namespace LorneZo.DynamicData
{
    public interface IddCommand : IBinaryReadWrite
    {
        byte MessageID { get; }
        string Name { get; }
        object Source { get; set; }
        byte[] BuildMessage();
        string ToByteString();
    }
}
