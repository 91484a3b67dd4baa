/*
 * Saves remote XML job records to disk, loads them on the listed lines, and can then start them
 * and wait until they report started. ProcessRemoteXmlJobs runs a fixed chain and stops at the
 * first step that returns false, keeping that step's error code. The chain is: save, check every
 * enabled line and printer has a job, check every enabled line is idle, load, copy resolutions
 * into each line's current job, and auto-start. Files go to RemoteXmlJobsPath/Line{n}/JE{m}.xml,
 * and the whole folder is purged before each save. The auto-start wait shares m_lineEvents with
 * OnStartJobCompleted, which sets the event for the line that reports a started job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Brarimex.Messaging;
using Brarimex.Threading;
using Brarimex.Utilities;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;

namespace LorneZo.SimpleGarvaren
{
	public class RemoteXMLJobHelper
	{
		#region Members

		private static string LogName = "RemoteXMLJobHelper";
		/// <summary>
		/// Holds one event per requested line. AutoStartRemoteXmlJobs creates it fresh and
		/// OnStartJobCompleted sets it. There is no lock, so the dictionary is filled before any
		/// start event is fired.
		/// </summary>
		private Dictionary<int, ManualResetEvent> m_lineEvents;
		#endregion

		#region Methods
		public bool ProcessRemoteXmlJobs(List<int> lineNumbers, bool autoStartPrint, int autoStartTimeoutInSeconds, List<XMLJobRecord> xmlJobs, out int errorCode)
		{
			bool ok = false;
			errorCode = 0;
			// Every record is loaded and started under the first record's job name; an empty list
			// leaves "-Unknown-".
			string jobName = "-Unknown-";

			if (xmlJobs.Count > 0) 
			{ 
				jobName = xmlJobs[0].JobName; 
			}

			// Save the xml jobs to the local disk (cf card)
			ok = SaveRemoteXmlJobs(lineNumbers, xmlJobs, out errorCode);
			if (ok)
			{
				// This runs after the save, so a missing-job failure still leaves the new files on
				// disk with the old ones already purged.
				ok = ValidateMissingJobs(lineNumbers, xmlJobs, out errorCode);
			}
			if (ok)
			{
				ok = ValidatePrinterStatus(lineNumbers, xmlJobs, out errorCode);
			}
			// Load the remote xml jobs into the director.
			if (ok) 
			{ 
				ok = LoadRemoteXmlJobs(lineNumbers, jobName, autoStartPrint, out errorCode); 
			}

			if (ok)
			{
				ok = UpdateJobProperties(lineNumbers, xmlJobs, out errorCode);
			}

			if (ok)
			{
				if (autoStartPrint)
				{
					ok = AutoStartRemoteXmlJobs(lineNumbers, jobName, autoStartTimeoutInSeconds, out errorCode);
				}
			}

			return ok;
		}

		/// <summary>
		/// Checks every enabled line in the controller, not only the listed ones. The first line
		/// that is not connected or in an unknown state gives the offline code, any other non-Idle
		/// state gives the busy code, and the scan stops there.
		/// </summary>
		private bool ValidatePrinterStatus(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
		{
			bool ok = true;
			errorCode = 0;
            foreach (LineController line in TipsController.Current.LineControllers)
            {
				if (line.Configuration.Enabled)
				{
					if (line.LineMonitor.CurrentStatus.State == ControllerState.NotConnected ||
						line.LineMonitor.CurrentStatus.State == ControllerState.Unknown)
					{
						errorCode = ErrorAndWarningCodes.E_LOADJOB_LINE_OFFLINE;
						ok = false;
						break;
					}

					if (line.LineMonitor.CurrentStatus.State != ControllerState.Idle)
					{
						errorCode = ErrorAndWarningCodes.E_LOADJOB_LINE_BUSY;
						ok = false;
						break;
					}
				}
			}

			return ok;
		}

		private bool IsLineNumberExists(int lineNumber, List<int> lineNumbers)
		{
				bool found = false;
				foreach (int number in lineNumbers)
				{
					if (lineNumber == number)
					{
						found = true;
						break;
					}
				}
				return found;
		}

		private bool IsJetEngineJobExists(int jetEngineNumber, List<XMLJobRecord> xmlJobs)
		{
			bool found = false;
			foreach (var record in xmlJobs)
			{
				if (jetEngineNumber == record.JetEngineNumber)
				{
					found = true;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Fails when any enabled line's number is absent from lineNumbers, or any enabled printer
		/// on an enabled line has no record with its jet engine number. Disabled lines and printers
		/// are ignored.
		/// </summary>
		private bool ValidateMissingJobs(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
		{
			bool ok = true;
			errorCode = 0;
			bool missingJob = false;

			foreach (LineController line in TipsController.Current.LineControllers)
			{
				if (line.Configuration.Enabled)
				{
					if (!IsLineNumberExists(line.Configuration.LineNumber, lineNumbers))
					{
						missingJob = true;
						break;
					}

					// After the inner break, missingJob stays true, so later lines skip their
					// printer scan and the result is the same.
					if (!missingJob)
					{
						foreach (PrintController printer in line.PrintControllers)
						{
							if (printer.Configuration.Enabled)
							{
								if (!IsJetEngineJobExists(printer.Configuration.Number, xmlJobs))
								{
									missingJob = true;
									break;
								}
							}
						}
					}
				}
			}

			if (missingJob)
			{
				ok = false;
				errorCode = ErrorAndWarningCodes.E_LOADJOB_MISSING;
			}
			return ok;
		}

		private bool SaveRemoteXmlJobs(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
		{
			bool ok = true;
			errorCode = 0;

			// purge the remote xml jobs from the local hard drive.
			PurgeRemoteXmlJobs();

			// Save all of the record files on the local hard drive.
			string xmlDir = TipsController.Current.RemoteXmlJobsPath;

			try
			{

				if (!Directory.Exists(xmlDir))
				{
					Directory.CreateDirectory(xmlDir);
				}

				foreach (int lineNumber in lineNumbers)
				{
					string lineDir = Path.Combine(xmlDir, string.Format("Line{0}", lineNumber));
					if (!Directory.Exists(lineDir))
					{
						Directory.CreateDirectory(lineDir);
					}

					foreach (XMLJobRecord record in xmlJobs)
					{
						string jePath = Path.Combine(lineDir, string.Format("JE{0}.xml", record.JetEngineNumber));
						// Writes in code page 1252 and overwrites any existing file; characters
						// outside that code page are not kept as they are.
						StreamWriter writer = new StreamWriter(jePath, false, Encoding.GetEncoding(1252));
						writer.Write(record.JobRecordText);
						writer.Flush();
						writer.Close();
					}
				}
			}
			catch (OutOfMemoryException oom)
			{
				// Only out-of-memory is turned into an error code here; any other exception, such
				// as an IO failure, leaves this method and ProcessRemoteXmlJobs uncaught.
				ok = false;
				Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. OutOfMemoryException: {0}", oom.Message);
				errorCode = ErrorAndWarningCodes.E_OUT_OF_MEMORY;
			}

			return ok;
		}

		/// <summary>
		/// Deletes the whole remote XML folder tree. A failure is logged and swallowed, so a later
		/// save may write alongside leftover files.
		/// </summary>
		public static void PurgeRemoteXmlJobs()
		{
			string xmlDir = TipsController.Current.RemoteXmlJobsPath;

			try
			{
				if (Directory.Exists(xmlDir))
				{
					Directory.Delete(xmlDir, true);
				}
			}
			catch (Exception ex)
			{
				Logger.AddLog(LogType.Error, LogName, "PurgeRemoteXmlJobs. Exception: {0}", ex.Message);
			}
		}

		public static void SaveRemoteXmlJobsToLogFile()
		{
			Logger.AddLog(LogType.Info, LogName, "Saving RemoteXML Jobs");

			string xmlDir = TipsController.Current.RemoteXmlJobsPath;
			if (Directory.Exists(xmlDir))
			{
				string[] lineDirs = Directory.GetDirectories(xmlDir);
				foreach (string lineDir in lineDirs)
				{
					// The pattern allows at most one character between JE and .XML, so only
					// single-digit jet engine numbers are logged.
					string[] xmlFiles = Directory.GetFiles(lineDir, "JE?.XML");
					foreach (string jeXmlFile in xmlFiles)
					{
						Logger.AddLog(LogType.Debug, LogName, "Saving RemoteXml Job for Line: {0}, JetEngine: {1}", Path.GetFileName(lineDir), Path.GetFileNameWithoutExtension(jeXmlFile)); 
						StreamReader reader = new StreamReader(jeXmlFile);
						string jobXml = reader.ReadToEnd();
						reader.Close();
						Logger.AddLog(LogType.Debug, LogName, "{0}", jobXml);
					}
				}
			}
		}

		/// <summary>
		/// Loads from each listed line's folder. Numbers above the controller count are logged and
		/// skipped, and a non-Idle line is skipped without an error, so a true result does not mean
		/// every line loaded. The first LoadJob failure stops the loop.
		/// </summary>
		private bool LoadRemoteXmlJobs(List<int> lineNumbers, string jobName, bool autoStartPrint, out int errorCode)
		{
			bool ok = true;
			errorCode = 0;

			try
			{
				string path = TipsController.Current.RemoteXmlJobsPath;
				foreach (int lineNumber in lineNumbers)
				{
					if (lineNumber <= TipsController.Current.LineControllers.Count)
					{
						// Line numbers are 1-based. A number of 0 or below indexes before the
						// list, and the resulting exception lands in the general catch as a load
						// error.
						LineController line = TipsController.Current.LineControllers[lineNumber - 1];
						string lineDir = Path.Combine(path, string.Format("Line{0}", lineNumber));

						// We ignore if printer or line is not idle.
						if (line.LineMonitor.CurrentStatus.State != ControllerState.Idle)
						{
							continue;
						}

						JobFileInfo fileInfo = new JobFileInfo(JobFileInfo.JobLocation.CompactFlash, JobFileInfo.JobType.RemoteXML);
						fileInfo.JobName = jobName;
						fileInfo.JobPath = lineDir;
						if (!line.LoadJob(fileInfo, false))
						{
							errorCode = ErrorAndWarningCodes.E_LOAD_REMOTE_JOB_ERROR;
							ok = false;
							break;
						}
					}
					else
					{
						Logger.AddLog(LogType.Warning, LogName, "Line {0} does not exists in the director configuration.", lineNumber);
					}
				}
			}
			catch (OutOfMemoryException oom)
			{
				Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. OutOfMemoryException: {0}", oom.Message);
				errorCode = ErrorAndWarningCodes.E_OUT_OF_MEMORY;
				ok = false;
			}
			catch (Exception ex)
			{
				Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. Exception: {0}", ex.Message);
				errorCode = ErrorAndWarningCodes.E_LOAD_REMOTE_JOB_ERROR;
				ok = false;
			}
			return ok;
		}

		/// <summary>
		/// Subscribes before firing any start event so that no completion is missed. The handles
		/// are then waited on one by one, each with the full timeout, so the total wait can reach
		/// the line count times the timeout. Example: 3 lines with a 10 s timeout can wait up to 30
		/// s.
		/// </summary>
		private bool AutoStartRemoteXmlJobs(List<int> lineNumbers, string jobName, int autoStartTimeoutInSeconds, out int errorCode)
		{
			bool ok = false;
			errorCode = 0;

			EventManager.Subscribe(Guid.Empty, typeof(StartJobCompletedEvent), this, new EventManager.ProcessEventHandler(OnStartJobCompleted));
			// Start all of the jobs on a line
			try
			{
				m_lineEvents = new Dictionary<int, ManualResetEvent>();
				WaitHandle[] handles = new WaitHandle[lineNumbers.Count];
				int index = 0;
				foreach (int lineNumber in lineNumbers)
				{
					ManualResetEvent newEvent = new ManualResetEvent(false);
					// Dictionary.Add throws on a duplicate line number, and the catch below
					// reports that as the time-out error code.
					m_lineEvents.Add(lineNumber, newEvent);
					handles[index++] = newEvent;
				}

				// Send auto start print command for all jobs
				foreach (int lineNumber in lineNumbers)
				{
					EventManager.FireEvent(Guid.Empty, new StartRemoteXMLJobEvent(){ LineNumber = lineNumber, JobName=jobName});
				}

				// Wait for all remote XML jobs to start
				int startTimeout = autoStartTimeoutInSeconds * 1000;
				ok = true;
				foreach (WaitHandle handle in handles)
				{
					// A result below zero from the one-handle wait is treated as a time-out for
					// that line.
					if (ThreadUtil.WaitAny(new WaitHandle[] { handle }, startTimeout, false) < 0)
					{
						errorCode = ErrorAndWarningCodes.E_AUTO_START_JOB_TIMED_OUT;
						ok = false;
						break;
					}
				}

				if (ok)
				{
					Logger.AddLog(LogType.Debug, LogName, "AutoStartPrint completed for Job '{0}'", jobName);
				}

				// Clean up the events.
				foreach (ManualResetEvent mre in m_lineEvents.Values)
				{
					mre.Close();
				}
			}
			catch (Exception ex)
			{
				Logger.AddLog(LogType.Error, LogName, "AutoStartRemoteXmlJobs. Exception: {0}", ex.Message);
				errorCode = ErrorAndWarningCodes.E_AUTO_START_JOB_TIMED_OUT;
				ok = false;
			}
			// Runs after the try on both the success and the failure path, dropping this
			// instance's event subscriptions.
			m_lineEvents.Clear();
			EventManager.UnSubscribeAll(this);
			EventManager.Unregister(this);

			return ok;
		}

		/// <summary>
		/// Sets the event for the line that reports a started job; a line not in m_lineEvents,
		/// including any line after Clear, is ignored.
		/// </summary>
		private void OnStartJobCompleted(object eventData)
		{
			StartJobCompletedEvent args = (StartJobCompletedEvent)eventData;
			Logger.AddLog(LogType.Debug, LogName, "Job started on Line {0}", args.LineNumber);
			ManualResetEvent mre;
			if (m_lineEvents.TryGetValue(args.LineNumber, out mre))
			{
				mre.Set();
			}
		}

		/// <summary>
		/// For each listed line, finds the printer whose number matches each record and copies its
		/// DPI values. Every match writes to the same line.CurrentJob, so with several records the
		/// last matching record's values stay on the job. Records with no matching printer change
		/// nothing.
		/// </summary>
		private bool UpdateJobProperties(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
		{
			bool ok = true;
			errorCode = 0;

			// Set the current job properties for Director Printer Verification
			try
			{
				foreach (int lineNumber in lineNumbers)
				{
					if (lineNumber <= TipsController.Current.LineControllers.Count)
					{
						LineController line = TipsController.Current.LineControllers[lineNumber - 1];

						foreach (XMLJobRecord record in xmlJobs)
						{
							foreach (PrintController printer in line.PrintControllers)
							{
								if (printer.Configuration.Number == record.JetEngineNumber)
								{
									printer.PrintResolution = record.VericalDPI;
									line.CurrentJob.JobProperties.VerticalResolution = record.VericalDPI;
									line.CurrentJob.JobProperties.HorizontalResolution = record.HorizontalDPI;
									break;
								}
							}
						}
					}
					else
					{ 
						Logger.AddLog(LogType.Warning, LogName, "Line {0} does not exists in the director configuration.", lineNumber);
					}
				}
			}
			catch (OutOfMemoryException oom)
			{
				Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. OutOfMemoryException: {0}", oom.Message);
				errorCode = ErrorAndWarningCodes.E_OUT_OF_MEMORY;
				ok = false;
			}
			catch (Exception ex)
			{
				Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. Exception: {0}", ex.Message);
				errorCode = ErrorAndWarningCodes.E_LOAD_REMOTE_JOB_ERROR;
				ok = false;
			}
			return ok;
		}
		#endregion
	}
}
