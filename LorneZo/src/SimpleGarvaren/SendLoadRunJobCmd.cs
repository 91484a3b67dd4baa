/*
 * Carries one segment of one file of a job, or a file-less job command, with binary and XML forms
 * of the same fields in the same order. A receiver clones a file's first segment (offset 0) and
 * calls Merge for each later one. Merge grows FileData to FileFullSize through Expand and copies
 * the segment in at its offset. ValidateFileData then compares a fresh CRC of the joined bytes
 * with FileCheckSum.
 */
using System;
using System.Xml;
using Brarimex.IO;

namespace LorneZo.SimpleGarvaren
{
	[Serializable] // SOAP or Remoting
	public class SendLoadRunJobCmd : BaseCmd, ISingleLineCommand, ICloneable
	{
		#region Members
		/// <summary>
		/// Starts as an empty array, not null, so the copy constructor and the XML writer can read
		/// Length on a new command.
		/// </summary>
		private byte[] _fileData = new byte[0];
		private string _staticData = "";
		#endregion

		#region Properties
		/// <summary>
		/// Line number.
		/// </summary>
		public int LineNumber { get; set; }

		/// <summary>
		/// Name of job to load and run.
		/// </summary>
		public string JobName { get; set; }

		/// <summary>
		/// Indicate to start printing immediately.
		/// </summary>
		public bool AutoStartPrint { get; set; }

		/// <summary>
		/// Indicate last file in the job to store in memory. Must be EOF of all files. true:last file.
		/// </summary>
		public bool JobComplete { get; set; }

		/// <summary>
		/// The name of the file in the job.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Indicate if this is the last file's segment or not.
		/// </summary>
		public bool FileComplete { get; set; }

		/// <summary>
		/// The checksum of the whole file.
		/// </summary>
		public UInt32 FileCheckSum { get; set; }

		/// <summary>
		/// The full size of the data field
		/// </summary>
		public Int32 FileFullSize { get; set; }

		/// <summary>
		/// The file segment byte offset relative to the whole file.
		/// </summary>
		public Int32 SegmentOffset { get; set; }

		/// <summary>
		/// File content data
		/// </summary>
		public Byte[] FileData
		{
			get { return _fileData; }
			set { _fileData = value; }
		}

		/// <summary>
		/// Common data to the whole job
		/// </summary>
		public string StaticData
		{
			get { return _staticData; }
			set
			{
				// The check is on string Length, so 8001 characters throws whatever their encoded
				// size; null passes and is stored.
				if (value != null && value.Length > 8000) { throw new ArgumentOutOfRangeException("StaticData string is exceeded the maximum of 8000 bytes."); }
				_staticData = value;
			}
		}

		#endregion

		#region Construction
		public SendLoadRunJobCmd()
			: base(SimpleGarvarenCommand.SendLoadRunJob)
		{
		}

		public SendLoadRunJobCmd(Guid guid)
			: base(SimpleGarvarenCommand.SendLoadRunJob, guid)
		{
		}

		/// <summary>
		/// The copy constructor behind Clone. FileData gets its own array, so merging into a clone
		/// never writes into the source's bytes, and StaticData goes through the setter and its
		/// length check.
		/// </summary>
		private SendLoadRunJobCmd(SendLoadRunJobCmd right)
			: base(right)
		{
			this.LineNumber = right.LineNumber;
			this.JobName = right.JobName;
			this.AutoStartPrint = right.AutoStartPrint;
			this.JobComplete = right.JobComplete;
			this.FileName = right.FileName;
			this.FileComplete = right.FileComplete;
			this.FileCheckSum = right.FileCheckSum;
			this.FileFullSize = right.FileFullSize;
			this.SegmentOffset = right.SegmentOffset;
			this.FileData = new byte[right.FileData.Length];
			Array.Copy(right.FileData, this.FileData, right.FileData.Length);
			this.StaticData = right.StaticData;
		}
		#endregion

		#region Methods
		/// <summary>
		/// The field order must match OnRead(BrarimexBinaryReader) exactly, since the reader takes
		/// the fields back in the same sequence.
		/// </summary>
		public override void OnWrite(BrarimexBinaryWriter writer)
		{
			writer.Write(this.LineNumber);
			writer.WriteAsciiFixedLength(this.JobName, 64, '\0', true);
			writer.Write(this.AutoStartPrint);
			writer.Write(this.JobComplete);
			writer.Write(this.FileName);
			writer.Write(this.FileComplete);
			writer.Write(this.FileCheckSum);
			writer.Write(this.FileFullSize);
			writer.Write(this.SegmentOffset);
			writer.Write(this.FileData, true);
			writer.Write(this.StaticData);
		}

		public override void OnRead(BrarimexBinaryReader reader)
		{
			this.LineNumber = reader.ReadInt32();
			this.JobName = reader.ReadAscii(64, true);
			this.AutoStartPrint = reader.ReadBoolean();
			this.JobComplete = reader.ReadBoolean();
			this.FileName = reader.ReadString();
			this.FileComplete = reader.ReadBoolean();
			this.FileCheckSum = reader.ReadUInt32();
			this.FileFullSize = reader.ReadInt32();
			this.SegmentOffset = reader.ReadInt32();
			this.FileData = reader.ReadBytes();
			this.StaticData = reader.ReadString();
		}

		/// <summary>
		/// Rejects a segment whose line, job name, auto-start flag, file name, checksum or full
		/// size differ, or one that would run past FileFullSize. The sum is taken in long so it
		/// cannot overflow into a pass. Example: with FileFullSize 1000, offset 800 plus 300 bytes
		/// is 1100, which is over 1000, so it throws.
		/// </summary>
		public void Merge(SendLoadRunJobCmd segment)
		{
			if (!IsSameJob(segment) || !IsSameFile(segment)) { throw new InvalidOperationException("Cannot merge objects from different jobs or files"); }
			if (segment.FileData == null || segment.SegmentOffset < 0 ||
				(long)segment.SegmentOffset + segment.FileData.Length > this.FileFullSize)
			{
				throw new InvalidOperationException("Cannot merge a segment that lies outside the file size");
			}
			Expand();
			Array.Copy(segment.FileData, 0, this.FileData, segment.SegmentOffset, segment.FileData.Length);
			// The flags follow the latest merged segment, so FileComplete tells whether that
			// segment was the last one, not whether every byte has arrived.
			this.FileComplete = segment.FileComplete;
			this.SegmentOffset = segment.SegmentOffset;
		}

		/// <summary>
		/// Pads FileData with zeros up to FileFullSize and keeps the existing bytes. Example: 300
		/// bytes held with FileFullSize 1000 gives 1000 bytes, the first 300 kept. It does nothing
		/// when FileFullSize is 0 or less or the array is already long enough.
		/// </summary>
		public void Expand()
		{
			if (this.FileFullSize > 0)
			{
				if (this.FileData == null || this.FileData.Length < this.FileFullSize)
				{
					Array destinationArray = Array.CreateInstance(typeof(byte), this.FileFullSize);
					int sizeToCopy = (this.FileData == null) ? 0 : Math.Min(this.FileData.Length,this.FileFullSize);
					if (sizeToCopy > 0)
					{
						Array.Copy(this.FileData, destinationArray, sizeToCopy);
					}
					this.FileData = (byte[])destinationArray;
				}
			}
		}

		public bool IsSameJob(SendLoadRunJobCmd other)
		{
			if (other == null)
			{
				return false;
			}

			// AutoStartPrint counts as part of the job's identity, so a segment with a different
			// flag will not merge.
			if (this.LineNumber != other.LineNumber ||
				this.JobName != other.JobName ||
				this.AutoStartPrint != other.AutoStartPrint)
			{
				return false;
			}

			return true;
		}

		public bool IsSameFile(SendLoadRunJobCmd other)
		{
			if (other == null)
			{
				return false;
			}

			if (this.FileName != other.FileName ||
				this.FileCheckSum != other.FileCheckSum ||
				this.FileFullSize != other.FileFullSize)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Hashes the whole FileData, so call Expand first if only part has been merged; any zero
		/// padding enters the CRC.
		/// </summary>
		public bool ValidateFileData()
		{
			Crc32 calculator = new Crc32();
			UInt32 computedCheckSum = calculator.ComputeChecksum(this.FileData);
			return (computedCheckSum == this.FileCheckSum);
		}

		/// <summary>
		/// A file that fits in one segment has offset 0 and FileComplete set, so it is both first
		/// and last.
		/// </summary>
		public bool IsBOF()
		{
			return (this.SegmentOffset == 0);
		}

		public object Clone()
		{
			return new SendLoadRunJobCmd(this);
		}
		#endregion

		#region XML Serialization
		/// <summary>
		/// StaticData is written raw, not escaped, so it must already be valid XML content; OnRead
		/// takes it back through InnerXml.
		/// </summary>
		public override void OnWrite(XmlWriter writer)
		{
			writer.WriteElementString("LineNumber", this.LineNumber.ToString());
			writer.WriteElementString("JobName", this.JobName);
			writer.WriteElementString("AutoStartPrint", this.AutoStartPrint.ToString());
			writer.WriteElementString("JobComplete", this.JobComplete.ToString());
			writer.WriteElementString("FileName", this.FileName);
			writer.WriteElementString("FileComplete", this.FileComplete.ToString());
			writer.WriteElementString("FileCheckSum", this.FileCheckSum.ToString());
			writer.WriteElementString("FileFullSize", this.FileFullSize.ToString());
			writer.WriteElementString("SegmentOffset", this.SegmentOffset.ToString());
			writer.WriteStartElement("FileData");
			writer.WriteAttributeString("Length", this.FileData.Length.ToString());
			writer.WriteBase64(this.FileData, 0, this.FileData.Length);
			writer.WriteEndElement();
			writer.WriteStartElement("StaticData");
			writer.WriteRaw(this.StaticData);
			writer.WriteFullEndElement(); // <StaticData/>
		}

		public override void OnRead(XmlElement cmdElement)
		{
			this.LineNumber = Convert.ToInt32(cmdElement["LineNumber"].InnerXml);
			this.JobName = cmdElement["JobName"].InnerText;
			this.AutoStartPrint = Convert.ToBoolean(cmdElement["AutoStartPrint"].InnerXml);
			this.JobComplete = Convert.ToBoolean(cmdElement["JobComplete"].InnerXml);
			this.FileName = cmdElement["FileName"].InnerText;
			this.FileComplete = Convert.ToBoolean(cmdElement["FileComplete"].InnerXml);
			this.FileCheckSum = Convert.ToUInt32(cmdElement["FileCheckSum"].InnerXml);
			this.FileFullSize = Convert.ToInt32(cmdElement["FileFullSize"].InnerXml);
			this.SegmentOffset = Convert.ToInt32(cmdElement["SegmentOffset"].InnerXml);
			this._fileData = Convert.FromBase64String(cmdElement["FileData"].InnerText);
			// JobName and FileName are read with InnerText, so escaped characters come back
			// decoded, while StaticData is read with InnerXml to recover the raw markup written
			// above.
			this.StaticData = cmdElement["StaticData"].InnerXml;
		}
		#endregion
	}
}
