/*
 * Defines PagePrinted, an empty framed notification, and PrintDynamicData, which implements
 * IddCommand itself and carries raw bytes with no STX, ID or ETX around them. ComPortClient
 * handles PrintDynamicData apart from other commands: after sending it, it waits for a
 * DataAcknowledge instead of an Acknowledge, and on receiving one it answers with a
 * DataAcknowledge.
 */
using System;
using System.Text;
using Brarimex.IO;

namespace LorneZo.DynamicData
{
	/// 
	/// GUID=3be94ac8-07b9-450e-8455-9d56278269e3
	/// Description=Page was printed
	/// Notes=Notification from the Printer to the Imager
	/// Source=Printer
	/// Destination=Imager
	/// 
	[Serializable]
	public class PagePrinted : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		public PagePrinted()
			: base(ddCommand.PagePrinted)
		{
		}
		public override void OnWrite(BrarimexBinaryWriter writer)
		{
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
		}

	}

	/// 
	/// GUID=0d6aa160-5510-4849-a074-1dde2ee3be94
	/// Description=Print Data
	/// Notes=Raw print data, written without STX/ETX framing
	/// Destination=Imager
	/// 
	[Serializable]
	public class PrintDynamicData : IddCommand, IBinaryReadWrite, IToDirector
	{
		/// 
		/// GUID=88b8750d-53f3-4506-bc0c-217d32cf63d1
		/// Related=true
		/// 
		public byte[] Data { get; set; }

		public PrintDynamicData()
		{
			Data = null;
		}

		public PrintDynamicData(byte[] data)
		{
			Data = data;
		}

		#region IBinaryReadWrite Members
		public void Write(BrarimexBinaryWriter writer)
		{
			OnWrite(writer);
		}
		public void Read(BrarimexBinaryReader reader)
		{
			OnRead(reader);
		}
		#endregion

		#region ddCommand Members
		public void OnWrite(BrarimexBinaryWriter writer)
		{
			writer.Write(Data, false);
		}
		public void OnRead(BrarimexBinaryReader reader)
		{
			// With no ETX to leave behind, every remaining byte is payload.
			Data = reader.ReadBytes((int)reader.BytesRemaining);
		}

		public byte[] BuildMessage()
		{
			System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
			BrarimexBinaryWriter binaryWriter = new BrarimexBinaryWriter(memoryStream, false);
			// Only the payload is written, so the bytes put on the port are exactly Data.
			OnWrite(binaryWriter);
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
		public override string ToString()
		{
			return System.Text.Encoding.Default.GetString(this.Data, 0, Data.Length);
		}
		#endregion

		#region IddCommand Members
        [System.ComponentModel.Browsable(false)]
		public object Source { get; set; }
		public byte MessageID
		{
			// The ID is fixed and never written to the port; ComPortClient compares MessageID
			// against it to choose the DataAcknowledge handshake.
			get { return (byte)ddCommand.PrintDynamicData; }
		}
		public string Name
		{
			get { return ((ddCommand)MessageID).ToString(); }
		}
		#endregion
	}

}
