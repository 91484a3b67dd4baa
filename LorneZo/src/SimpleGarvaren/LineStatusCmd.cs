/*
 * The line status request carries no data of its own: its kind and optional Guid go to BaseCmd,
 * and all four OnWrite/OnRead overrides are empty, so it adds nothing to the binary or XML form.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Brarimex.IO;

namespace LorneZo.SimpleGarvaren
{
	/// <summary>
	/// Asks for the status of every line; answered with LineStatusResponse.
	/// </summary>
	[Serializable]   //for remoting
	public class LineStatusCmd : BaseCmd, ISimpleGarvarenCommand, IBinaryReadWrite, IXmlSerializable, IToDirector
	{
		public LineStatusCmd()
			: base(SimpleGarvarenCommand.LineStatus)
		{
		}

		public LineStatusCmd(Guid guid)
			: base(SimpleGarvarenCommand.LineStatus, guid)
		{
		}

		public override void OnWrite(BrarimexBinaryWriter writer)
		{
		}

		public override void OnRead(BrarimexBinaryReader reader)
		{
		}

		public override void OnWrite(XmlWriter writer)
		{
		}

		public override void OnRead(XmlElement cmdElement)
		{
		}
	}
}
