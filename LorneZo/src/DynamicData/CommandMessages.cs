/*
 * Commands sent toward the imager, each a framed ddBaseCmd whose payload sits between the message
 * ID and the ETX. Because each is IToDirector, ComPortClient waits up to ten seconds for an
 * Acknowledge after sending one, and answers each one it receives with an Acknowledge.
 */
using System;
using System.Xml.Serialization;
using Brarimex.IO;
namespace LorneZo.DynamicData
{
	/// 
	/// GUID=0d79ffc8-8226-47f5-a549-ee8c0210cb88
	/// Description=ClearPrint System
	/// Notes=Clean the printhead and prepare it for shutdown.
	/// 
	[Serializable]
	public class ClearPrintSystem : ddBaseCmd, IddCommand, IBinaryReadWrite, IToDirector
	{
		public ClearPrintSystem()
			: base(ddCommand.ClearPrintSystem)
		{
		}
		/// <summary>
		/// No payload, so BuildMessage yields only STX, the ID and ETX.
		/// </summary>
		public override void OnWrite(BrarimexBinaryWriter writer)
		{
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
		}
	}

	/// 
	/// GUID=1461d520-b47d-4036-8fe2-6abc3be15c0a
	/// Description=Initialize a statis/file marker to use when printing
	/// Source=Printer
	/// Destination=Imager
	/// 
	[Serializable]
	public class InitializeStaticRecordData : ddBaseCmd, IddCommand, IBinaryReadWrite, IToDirector
	{
		/// 
		/// GUID=7abdfd7d-29be-4824-abb5-256b07c830f9
		/// Related=true
		/// 
		public byte[] Data { get; set; }

		public InitializeStaticRecordData()
			: base(ddCommand.InitializeStaticRecordData)
		{
			Data = null;
		}

		public override void OnWrite(BrarimexBinaryWriter writer)
		{
			writer.Write(Data, false);
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
			// Stops one byte short to leave the ETX for ddBaseCmd.Read: a frame of STX, ID, 5 data
			// bytes and ETX has 6 bytes remaining here and keeps 5.
			Data = reader.ReadBytes((int)reader.BytesRemaining-1);
		}
		public override string ToString()
		{
			return System.Text.Encoding.Default.GetString(this.Data, 0, Data.Length);
		}
	}

	/// 
	/// GUID=19EA579D-2613-428f-A6A3-BB2E60DB700A
	/// Description=Start job message
	/// Source=Printer
	/// Destination=Imager
	/// 
	[Serializable]
	public class StartJob : ddBaseCmd, IddCommand, IBinaryReadWrite, IToDirector
	{
		/// 
		/// GUID=e482a573-90d0-412f-badb-c6751d1608b2
		/// Related=true
		/// 
		public string JobName { get; set; }

		public StartJob()
			: base(ddCommand.StartJob)
		{
			JobName = String.Empty;
		}

		public override void OnWrite(BrarimexBinaryWriter writer)
		{
			// A null or empty name writes no payload bytes, giving a bare three-byte frame.
			if (!String.IsNullOrEmpty(JobName))
			{
				writer.WriteAscii(JobName);
			}
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
			JobName = String.Empty;
			// More than one byte left means there is text before the ETX; with only the ETX left
			// the name stays empty.
			if (reader.BytesRemaining > 1)
			{
				JobName = reader.ReadAscii((int)reader.BytesRemaining - 1, false);
			}
		}

	}

	/// 
	/// GUID=a3a1e940-767e-415e-9f92-2ba670bf7fcc
	/// Description=Stop job message
	/// Source=Printer
	/// Destination=Imager
	/// 
	[Serializable]
	public class StopJob : ddBaseCmd, IddCommand, IBinaryReadWrite, IToDirector
	{
		public StopJob()
			: base(ddCommand.StopJob)
		{
		}
		public override void OnWrite(BrarimexBinaryWriter writer)
		{
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
		}
	}


}
