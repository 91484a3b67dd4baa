/*
 * Lets a type load from an XmlElement and write through an XmlWriter.
 */
using System.Xml;

namespace Brarimex.IO
{
	public interface IXmlReadWrite
	{
		void ReadXml(XmlElement reader);
		void WriteXml(XmlWriter writer);
	}
}
