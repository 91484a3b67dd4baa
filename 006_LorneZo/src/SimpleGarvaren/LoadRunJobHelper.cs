using System;
using System.IO;
using System.Collections.Generic;

namespace LorneZo.SimpleGarvaren
{
	public static class LoadRunJobHelper
	{
		#region Methods

		public static List<SendLoadRunJobCmd> CreateCommands(int lineNumber, bool autoStartPrint, string jobPath, string staticData, int maxBufferSize)
		{
			List<SendLoadRunJobCmd> jobCommands = new List<SendLoadRunJobCmd>();
			// Validate input params.
			if (string.IsNullOrEmpty(jobPath) || !Directory.Exists(jobPath))
			{
				return null;
			}

			// Process each file in the job.
			Crc32 crcCalc = new Crc32();
			string[] allFiles = Directory.GetFiles(jobPath);
			for (int index = 0; index < allFiles.Length; index++)
			{
				// Prepare a template commands to clone other messages from.
				SendLoadRunJobCmd templateCmd = new SendLoadRunJobCmd();
				templateCmd.LineNumber = lineNumber;
				templateCmd.JobName = Path.GetFileName(jobPath);
				templateCmd.JobComplete = false;
				templateCmd.AutoStartPrint = autoStartPrint;
				templateCmd.StaticData = staticData;

				byte[] fileContent = File.ReadAllBytes(allFiles[index]);
				templateCmd.FileName = Path.GetFileName(allFiles[index]);
				templateCmd.FileCheckSum = crcCalc.ComputeChecksum(fileContent);

				jobCommands.AddRange(ProcessFile(templateCmd, fileContent, ((index == (allFiles.Length - 1)) ? true : false), maxBufferSize));
			}
			return jobCommands;
		}

		private static List<SendLoadRunJobCmd> ProcessFile(SendLoadRunJobCmd template, byte[] data, bool lastFile, int maxBufferSize)
		{
			// Prepare a list to hold all objects.
			var list = new List<SendLoadRunJobCmd>();
			// Prepare a buffer of maximum possible size.
			byte[] buffer = new byte[maxBufferSize];

			// Calculate the available room in the buffer.
			template.FileData = new byte[0]; // As if it's BOF.
			int metaDataSize = template.BuildMessage().Length;
			int slotSize = buffer.Length - metaDataSize;

			int segmentOffset = 0;
			while (segmentOffset < data.Length)
			{
				SendLoadRunJobCmd newCmd = template.Clone() as SendLoadRunJobCmd;
				newCmd.Guid = Guid.NewGuid();
				newCmd.FileFullSize = data.Length;

				// Segment offset is all of the file content sent already.
				int segmentSize = Math.Min(data.Length - segmentOffset, slotSize);
				newCmd.FileData = new byte[segmentSize];
				newCmd.SegmentOffset = segmentOffset;
				Array.Copy(data, segmentOffset, newCmd.FileData, 0, segmentSize);
				segmentOffset += segmentSize;
				if (segmentOffset == data.Length)
				{
					newCmd.FileComplete = true;
					newCmd.JobComplete = lastFile;
				}
				else
				{
					newCmd.FileComplete = false;
				}

				list.Add(newCmd);

				// Subsequent objects should not have any static data as it's already transmitted.
				template.StaticData = "";
				metaDataSize = template.BuildMessage().Length;
				slotSize = buffer.Length - metaDataSize;
			}
			return list;
		}

		public static SendLoadRunJobCmd CreateSimple(int lineNumber, string jobName, string staticData)
		{
			return new SendLoadRunJobCmd() { LineNumber = lineNumber, JobName = jobName, JobComplete = true, FileComplete = true, StaticData = staticData };
		}
		#endregion
	}
}
