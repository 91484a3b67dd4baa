using System;
using System.IO;
using System.Collections.Generic;
using Brarimex.Messaging;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;

namespace LorneZo.SimpleGarvaren
{
	public static class LoadRunJobHelper
	{
		/// <summary>
		/// The file being received for each line number.
		/// </summary>
		private static Dictionary<int, SendLoadRunJobCmd> _receivedFiles = new Dictionary<int, SendLoadRunJobCmd>();
		/// <summary>
		/// Line numbers whose job lost a file; the job is not loaded when its last segment comes.
		/// </summary>
		private static List<int> _failedJobs = new List<int>();

		#region Methods

		/// <summary>
		/// Returns null for an empty or missing folder. Every top-level file becomes segment
		/// commands; an empty folder gives an empty list with no JobComplete.
		/// </summary>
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

				// Only the final segment of the last file returned by GetFiles carries
				// JobComplete.
				jobCommands.AddRange(ProcessFile(templateCmd, fileContent, ((index == (allFiles.Length - 1)) ? true : false), maxBufferSize));
			}
			return jobCommands;
		}

		/// <summary>
		/// Room per segment is maxBufferSize minus the encoded size of the same command without
		/// file data. The loop runs at least once, so a zero-byte file still sends one FileComplete
		/// segment. Example: buffer 1000, metadata 300 with static data and 200 without, file 1500
		/// bytes: segments of 700 and 800.
		/// </summary>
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
			while (segmentOffset < data.Length || list.Count == 0)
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
			// With no FileName, ReceiveCommand skips file assembly and only loads the job.
			return new SendLoadRunJobCmd() { LineNumber = lineNumber, JobName = jobName, JobComplete = true, FileComplete = true, StaticData = staticData };
		}

		/// <summary>
		/// Receive side of CreateCommands, for a command whose line number is in range: puts each
		/// file together from its segments and writes it into the job's OnBoard RIP folder; the
		/// job's last segment (or a file-less CreateSimple command) loads the job with its static
		/// data and, if asked, starts it. The Result goes back once the job is complete or a step
		/// fails.
		/// </summary>
		public static void ReceiveCommand(SendLoadRunJobCmd cmd, IGarvarenProxy proxy)
		{
			int errorCode = 0;
			string errorText = cmd.JobName;
			SendLoadRunJobCmd file = null;

			if (!string.IsNullOrEmpty(cmd.FileName))
			{
				errorText = cmd.FileName;
				lock (_receivedFiles)
				{
					// Offset 0 starts a new file and drops any partial file held for this line, so
					// only one file per line can be in flight.
					if (cmd.IsBOF())
					{
						file = cmd.Clone() as SendLoadRunJobCmd;
						_receivedFiles[cmd.LineNumber] = file;
					}
					else if (_receivedFiles.TryGetValue(cmd.LineNumber, out file))
					{
						try
						{
							// Merge throws InvalidOperationException for a segment of another job
							// or file or one lying outside FileFullSize; either counts as a
							// missing segment.
							file.Merge(cmd);
						}
						catch (InvalidOperationException)
						{
							errorCode = ErrorAndWarningCodes.MISSING_JOBSEGMENT_ERROR;
						}
					}
					else
					{
						errorCode = ErrorAndWarningCodes.MISSING_JOBSEGMENT_ERROR;
					}
					// After an error or the file's last segment the entry is gone, so a further
					// non-BOF segment reports a missing segment.
					if (errorCode != 0 || cmd.FileComplete)
					{
						_receivedFiles.Remove(cmd.LineNumber);
					}
				}
			}

			string jobsPath, searchPattern, label;
			JobFileInfo jobInfo = new JobFileInfo(JobFileInfo.JobLocation.TipsInternal, JobFileInfo.JobType.OnBoardRIP);
			jobInfo.GetJobLocationInfo(out jobsPath, out searchPattern, out label);
			jobInfo.JobName = cmd.JobName;
			jobInfo.JobPath = jobsPath + cmd.JobName;

			if (errorCode == 0 && file != null && cmd.FileComplete)
			{
				// Grows the data to FileFullSize, zero-filled, before the CRC is taken.
				file.Expand();
				if (!file.ValidateFileData())
				{
					errorCode = ErrorAndWarningCodes.E_DIR_CMD_CRC_ERROR;
				}
				else
				{
					Directory.CreateDirectory(jobInfo.JobPath);
					File.WriteAllBytes(Path.Combine(jobInfo.JobPath, file.FileName), file.FileData);
				}
			}

			bool jobFailed;
			// jobFailed is read before this command's error is added, so the first failure is
			// still reported; JobComplete clears the mark so the next job on the line starts
			// clean.
			lock (_failedJobs)
			{
				jobFailed = _failedJobs.Contains(cmd.LineNumber);
				if (errorCode != 0 && !jobFailed)
					_failedJobs.Add(cmd.LineNumber);
				if (cmd.JobComplete)
					_failedJobs.Remove(cmd.LineNumber);
			}

			if (errorCode == 0 && !jobFailed && cmd.JobComplete)
			{
				// Only a file's first segment carries the static data; the joined file keeps it.
				string staticText = (file != null) ? file.StaticData : cmd.StaticData;
				Dictionary<string, string> staticData;
				if (!StaticDataHelper.TryParse(staticText, out staticData))
				{
					errorCode = ErrorAndWarningCodes.INVALID_STATICDATA_ERROR;
				}
				else
				{
					jobInfo.RemoteVariables = staticData;
					jobInfo.SetRemoteVariablesXML(staticText);
					// Line numbers are 1-based here.
					if (!TipsController.Current.LineControllers[cmd.LineNumber - 1].LoadJob(jobInfo, true))
					{
						errorCode = ErrorAndWarningCodes.E_LOAD_REMOTE_JOB_ERROR;
					}
					else
					{
						if (cmd.AutoStartPrint)
						{
							EventManager.FireEvent(Guid.Empty, new StartRemoteXMLJobEvent() { LineNumber = cmd.LineNumber, JobName = cmd.JobName });
						}
						proxy.SendMessage(cmd.Source, new ResultCmd(true, ErrorType.Unknown, 0, "SendLoadRunJob"));
					}
				}
			}

			// Only the first failure of a job is reported.
			if (errorCode != 0 && !jobFailed)
			{
				proxy.SendMessage(cmd.Source, new ResultCmd(false, ErrorType.Error, errorCode, " " + errorText));
			}
		}
		#endregion
	}
}
