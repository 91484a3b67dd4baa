/*
 * Base for framed commands: BuildMessage and Write emit STX, the one-byte message ID, the subclass
 * payload from OnWrite, then ETX, and Read consumes the same layout around OnRead. ComPortClient
 * sends BuildMessage output and its receive loop ends a frame on ETX, so subclasses that read to
 * the end stop one byte short to leave the trailing ETX for Read.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using Brarimex.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Brarimex.Utilities;
namespace LorneZo.DynamicData
{
	/// 
	/// GUID=338c3055-e55a-409c-87a1-5a5a364eb575
	/// Related=true
	/// 
	[Serializable]
	public abstract class ddBaseCmd
	{
		public const byte STX = 0x02;
		public const byte ETX = 0x03;

		#region protected members
		/// 
		/// GUID=c6792adc-bbec-47a1-8dd5-7f27fe50e61b
		/// Description=Message ID (0x00 - 0xFF)
		/// 
		protected readonly ddCommand _msgID;
		#endregion

		#region IddMessage Members

		#region public members
		/// 
		/// GUID=a6a623b4-a899-482d-870c-8a251c28e0fa
		/// Description=Message ID (0x00 - 0xFF)
		/// Category=Preset
		/// 
		[CategoryAttribute("Preset"), DescriptionAttribute("to be defined")]
		public byte MessageID
		{ get { return (byte)_msgID; } }

		/// 
		/// GUID=41286574-fc05-46c0-b811-767c298205b8
		/// Description=Message name (displayed in log viwer)
		/// Category=Preset
		/// 
		[CategoryAttribute("Preset"), DescriptionAttribute("to be defined")]
		public string Name
		{ get { return _msgID.ToString(); } }

		/// 
		/// GUID=30511146-80dd-44ec-a5b4-6bcb336b7222
		/// Description=Client that is sending Message out
		/// Notes=Used to determine if the DataReceived was from a valid DD connection.
		/// 
		[Browsable(false)]
		public object Source { get; set; }

		public abstract void OnWrite(BrarimexBinaryWriter writer);
		public abstract void OnRead(BrarimexBinaryReader reader);
		#endregion

		protected ddBaseCmd(ddCommand msgid)
		{
			// Source starts null; ComPortClient sets it to the port name on commands it receives.
			_msgID = msgid;
			this.Source = null;
		}
		/// <summary>
		/// Copies the ID and the Source of another command.
		/// </summary>
		protected ddBaseCmd(ddBaseCmd right)
		{
			_msgID = right._msgID;
			this.Source = right.Source;
		}

		#endregion

		public byte[] BuildMessage()
		{
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			BrarimexBinaryWriter binaryWriter = new BrarimexBinaryWriter(memoryStream, false);
			binaryWriter.Write(STX);
			binaryWriter.Write(MessageID);
			OnWrite(binaryWriter);
			binaryWriter.Write(ETX);
			// MemoryStream.ToArray still returns its bytes after Close, so closing first loses
			// nothing; a command with no payload gives three bytes: STX, ID, ETX.
			memoryStream.Close();
			binaryWriter.Close();
			return memoryStream.ToArray();
		}

		public string ToByteString()
		{
			StringBuilder sb = new StringBuilder();

			foreach (byte abyte in BuildMessage())
				sb.AppendFormat(" {0:x2}", abyte);

			return sb.ToString();
		}

		public void Write(Brarimex.IO.BrarimexBinaryWriter writer)
		{
			writer.Write(STX);
			writer.Write(MessageID);
			OnWrite(writer);
			writer.Write(ETX);
		}

		public void Read(Brarimex.IO.BrarimexBinaryReader reader)
		{
			reader.ReadByte(); // STX;
			byte msgid = reader.ReadByte();
			// Checks the frame's ID against this type's ID; the ETX read at the end is not
			// checked.
			Trace.Assert(msgid == MessageID);

			try
			{
				OnRead(reader);
			}
			catch (Exception)
			{
				// Any payload failure, such as a code string that uint.Parse rejects, is rethrown
				// as ddIncompleteCommandException carrying the ID, and the original exception is
				// dropped.
				throw new ddIncompleteCommandException(msgid);
			}

			reader.ReadByte(); // ETX;
		}

	}
}
