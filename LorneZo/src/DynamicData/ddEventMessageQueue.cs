using System;
using System.Xml.Serialization;
using Brarimex.IO;
namespace LorneZo.DynamicData
{
	/// 
	/// GUID=0d79ffc8-8226-47f5-a549-ee8c0210cb88
	/// Description=Warning from imager
	/// Notes=Warning is potentially fixable, fatal errors cause a Shutdown request.
	/// 
	[Serializable]
	public class ImagerWarning : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		/// 
		/// GUID=5a104a2a-5b6f-4223-b930-7670b64071ca
		/// Related=true
		/// 
		public uint WarningCode { get; private set; }

		public ImagerWarning()
			: base(ddCommand.ImagerWarning)
		{
		}

		public ImagerWarning(uint warningCode)
			: base(ddCommand.ImagerWarning)
		{
			WarningCode = warningCode;
		}

		public override void OnWrite(BrarimexBinaryWriter writer)
		{
			// Written as decimal digits, for example code 17 is sent as the two bytes '1' '7'.
			writer.WriteAscii(WarningCode.ToString());
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
			// The code travels as ASCII decimal text; leaving out the trailing ETX byte, the rest
			// must parse as a uint, and anything else throws.
			string warninginfo = reader.ReadAscii((int)reader.BytesRemaining - 1, false);
			// A parse failure is turned into ddIncompleteCommandException by ddBaseCmd.Read.
			WarningCode = uint.Parse(warninginfo);
		}
	}

	/// 
	/// GUID=8b000aff-0fd6-425e-90a7-1fa16fd666c1
	/// Description=Acknowledge of print message
	/// Source=Imager
	/// Destination=Printer
	/// 
	[Serializable]
	public class DataAcknowledge : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		public DataAcknowledge()
			: base(ddCommand.DataAcknowledge)
		{
		}
		/// <summary>
		/// Carries no payload; in ComPortClient this ID releases the writer waiting after print
		/// data.
		/// </summary>
		public override void OnWrite(BrarimexBinaryWriter writer)
		{
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
		}

	}

	/// 
	/// GUID=16ae593e-3eb1-4724-bd01-f16b1e5917ea
	/// Description=Notification of a Imager Error
	/// Notes=The imager has encountered a critable error, print is disabled. Fatal errors trigger a shutdown request.
	/// 
	[Serializable]
	public class ImagerError : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		/// 
		/// GUID=86c6fc5e-351c-4387-b67f-bae2d761d294
		/// Related=true
		/// 
		public uint ErrorCode { get; private set; }

		/// 
		/// GUID=c470242c-24a0-466b-91de-c1359f4f7adb
		/// Related=true
		/// 
		public Exception Exception { get; set; }

		public ImagerError()
			: base(ddCommand.ImagerError)
		{
		}

		public ImagerError(uint errorCode)
			: base(ddCommand.ImagerError)
		{
			ErrorCode = errorCode;
		}

		public ImagerError(uint errorCode, Exception ex)
			: base(ddCommand.ImagerError)
		{
			ErrorCode = errorCode;
			Exception = ex;
		}

		public override void OnWrite(BrarimexBinaryWriter writer)
		{
			// Same ASCII decimal encoding as ImagerWarning, so both sides must agree on text and
			// not binary.
			writer.WriteAscii(ErrorCode.ToString());
		}
		public override void OnRead(BrarimexBinaryReader reader)
		{
			// Everything up to the ETX is taken as the code, so any extra bytes make the parse
			// fail.
			string Errorcode = reader.ReadAscii((int)reader.BytesRemaining - 1, false);
			ErrorCode = uint.Parse(Errorcode);
		}
	}

	/// 
	/// GUID=161204c1-040c-4ec6-88a0-ee9cac8a7b92
	/// Description=Purge cycle notification
	/// Source=Imager
	/// Destination=Printer
	/// 
	[Serializable]
	public class PurgeCycleCompleted : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		public PurgeCycleCompleted()
			: base(ddCommand.PurgeCycleCompleted)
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
	/// GUID=267db4da-e7fc-47ea-9773-98763944200e
	/// Description=Execute purge
	/// Source=Printer
	/// Destination=Imager
	/// 
	[Serializable]
	public class ExecutePurge : ddBaseCmd, IddCommand, IBinaryReadWrite, IToDirector
	{
		public ExecutePurge()
			: base(ddCommand.ExecutePurge)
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
	/// GUID=3c6a8e0b-77fa-4e57-93d6-15dd64ef2816
	/// Description=Imager ready
	/// Notes=Notification from the Imager to the Printer.
	/// Source=Imager
	/// Destination=Printer
	/// 
	[Serializable]
	public class SystemReady : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		/// <summary>
		/// A readiness notification with an empty payload.
		/// </summary>
		public SystemReady()
			: base(ddCommand.SystemReady)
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
	/// GUID=db4e6527-0702-433b-924a-114a9ef40494
	/// Description=Imager not ready
	/// Notes=Notification to Printer imager is not ready
	/// Source=Imager
	/// Destination=Printer
	/// 
	[Serializable]
	public class SystemNotReady : ddBaseCmd, IddCommand, IBinaryReadWrite, IFromDirector
	{
		public SystemNotReady()
			: base(ddCommand.SystemNotReady)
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
	/// GUID=FEDB0125-394F-42a7-A33A-4CA4E55CCDE2
	/// Description=Request the messages warnings, errors and readyState.
	/// Source=Printer
	/// Destination=Imager
	/// 
	[Serializable]
	public class GetSystemStatus : ddBaseCmd, IddCommand, IBinaryReadWrite, IToDirector
	{
		public GetSystemStatus()
			: base(ddCommand.GetSystemStatus)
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
