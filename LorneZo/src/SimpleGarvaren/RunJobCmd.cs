/*
 * A RunJob command that carries one line number and writes it in both wire forms: as a bare Int32
 * in the binary form and as a LineNumber child element in XML. Each read method restores the
 * value. The XML one throws if that element is missing or its text is not a number.
 */
using System;
using System.Xml;
using Brarimex.IO;

namespace LorneZo.SimpleGarvaren
{
	[Serializable] // SOAP or Remoting
	public class RunJobCmd : BaseCmd, ISingleLineCommand
	{
		#region Properties

		/// <summary>
		/// Line number
		/// </summary>
		public int LineNumber { get; set; }

		#endregion

		#region Construction
		public RunJobCmd()
			: base(SimpleGarvarenCommand.RunJob)
		{
		}

		public RunJobCmd(Guid guid)
			: base(SimpleGarvarenCommand.RunJob, guid)
		{
		}
		#endregion

		#region Methods
		public override void OnWrite(BrarimexBinaryWriter writer)
		{
			writer.Write(this.LineNumber);
		}

		public override void OnRead(BrarimexBinaryReader reader)
		{
			this.LineNumber = reader.ReadInt32();
		}
		#endregion

		#region XML Serialization
		public override void OnWrite(XmlWriter writer)
		{
			writer.WriteElementString("LineNumber", this.LineNumber.ToString());
		}

		public override void OnRead(XmlElement cmdElement)
		{
			this.LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerXml);
		}
		#endregion
	}
}
