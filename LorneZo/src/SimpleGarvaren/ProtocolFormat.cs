/*
 * Names the message format; Xml is its only value.
 */
namespace LorneZo.SimpleGarvaren
{
    public enum ProtocolFormat
    {
        Xml
    }
}
