/*
 * A SimpleGarvaren command with its message id, name and source endpoint, readable and writable as
 * XML.
 */
using System.Net;
using System.Xml.Serialization;

namespace LorneZo.SimpleGarvaren
{
    public interface ISimpleGarvarenCommand : IXmlSerializable
    {
        byte MessageID { get; }
        string Name { get; }
        IPEndPoint Source { get; set; }
    }
}
