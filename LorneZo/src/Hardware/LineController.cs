/*
 * Coordinates one production line's print controllers: it builds them from the line configuration,
 * wires event-manager subscriptions, and drives job load, start, pause, resume, stop and the
 * bookkeeping after printing. Create fills the controller lists and Startup then subscribes and
 * starts only the controllers Create built, while Shutdown undoes both. A start goes through
 * StartJob, which marks the line Configuring, aborts any running job, sends the alpha-code table,
 * checks pen IDs, hands each controller its part of the job, then sends user variables and any
 * embedded database; EnablePrinting later releases the controllers. When printing stops,
 * OnPrintingStopped updates counters, retrieves or clears the embedded database and resets every
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenleZo.UI.CE;
using Brarimex.IO;
using Brarimex.Messaging;
using Brarimex.Utilities;
using LorneZo.Configuration;
using LorneZo.DynamicData;
using LorneZo.Jobs;
using LorneZo.LineScriptFiles;
using LorneZo.Properties;
using LorneZo.Utilities;
using Garvaren.Variables;
using Variable = Garvaren.Variables.Variable;

namespace LorneZo.Hardware
{
	/// <summary>
	/// Owns one line's print controllers, its monitor, its current job and its recent-jobs list.
	/// Start, stop, pause, resume, abort and clear operations take a lock on this instance;
	/// Shutdown, pen purging and the stop notification loop also lock the controller list.
	/// </summary>
	public class LineController
	{
		private LineConfig m_configuration;

		/// <summary>
		/// Controllers in the order their configs appear in the line configuration; used where
		/// order does not matter, and in reverse by ResumeCurrentJob.
		/// </summary>
		private List<PrintController> m_printControllers;

		/// <summary>
		/// Same controllers sorted by PrintControllerSorter into descending controller number, e.g.
		/// numbers 1, 2, 3 become 3, 2, 1, so controller 1 is handled last when job data, alpha
		/// codes, variables and databases are sent.
		/// </summary>
		private List<PrintController> m_sortedPCList;

		private LineMonitor m_lineMonitor;

		private LineJob m_currentJob;

		/// <summary>
		/// Most recently loaded jobs, newest first, capped at four entries by LoadJob.
		/// </summary>
		private List<JobFileInfo> m_recentJobs;

		private LineScript m_lineScript;

		public LineConfig Configuration => m_configuration;

		public List<PrintController> PrintControllers => m_printControllers;

		public LineMonitor LineMonitor => m_lineMonitor;

		public LineJob CurrentJob => m_currentJob;

		public List<JobFileInfo> RecentJobsList => m_recentJobs;

		public bool AutoLoadJobOnStartup { get; set; }

		public LineScript LineScript => m_lineScript;

		public LineController(Device configuration)
		{
			// The cast through object throws InvalidCastException if the device passed in is not
			// actually a LineConfig.
			m_configuration = (LineConfig)(object)configuration;
			m_printControllers = new List<PrintController>();
			m_sortedPCList = new List<PrintController>();
			m_lineMonitor = new LineMonitor(this);
			m_currentJob = new LineJob(this);
			m_recentJobs = new List<JobFileInfo>();
			m_lineScript = new LineScript();
			AutoLoadJobOnStartup = false;
		}

		internal void Create()
		{
			// Shutdown runs first so the event subscriptions and the controllers from any earlier
			// Create are shut down before the list is rebuilt.
			Shutdown();
			m_printControllers.Clear();
			foreach (PrintControllerConfig printControllerConfig in m_configuration.PrintControllerConfigs)
			{
				PrintController printController = new PrintController(printControllerConfig);
				m_printControllers.Add(printController);
			}
			m_sortedPCList.Clear();
			m_sortedPCList.AddRange(m_printControllers);
			// With zero or one controller the copy is already in order, so sorting is skipped.
			if (m_sortedPCList.Count <= 1)
			{
				return;
			}
			m_sortedPCList.Sort(new PrintControllerSorter());
		}

		internal void Startup()
		{
			// The line registers under its configuration Guid; most subscriptions below use that
			// Guid as the source, so they hear only events fired for this line.
			EventManager.Register(this, m_configuration.Guid);
			EventManager.Subscribe(m_configuration.Guid, typeof(PurgePensEvent), m_configuration.Guid, OnPurgePens);
			EventManager.Subscribe(m_configuration.Guid, typeof(PrintingStoppedEvent), m_configuration.Guid, OnPrintingStopped);
			// Subscriptions with Guid.Empty as the source are line-wide broadcasts; their handlers
			// check or ignore the line themselves.
			EventManager.Subscribe(Guid.Empty, typeof(LineConfigChangedEvent), m_configuration.Guid, OnLineConfigurationChangedEvent);
			EventManager.Subscribe(Guid.Empty, typeof(DirConfigChangedEvent), m_configuration.Guid, OnDirConfigChanged);
			// Start/stop requests from I/O, dynamic data, auto-load and remote XML jobs.
			EventManager.Subscribe(m_configuration.Guid, typeof(IO_StartJobEvent), m_configuration.Guid, OnIOStartJob);
			EventManager.Subscribe(m_configuration.Guid, typeof(IO_StopJobEvent), m_configuration.Guid, e => StopCurrentJob());
			EventManager.Subscribe(m_configuration.Guid, typeof(AutoLoad_StopJobEvent), m_configuration.Guid, e => StopCurrentJob());
			EventManager.Subscribe(m_configuration.Guid, typeof(IO_ClearSystemErrorsAndWarningsEvent), m_configuration.Guid, e => ErrorManager.Current.ClearSystemErrorsAndWarnings(m_configuration.Guid));
			EventManager.Subscribe(m_configuration.Guid, typeof(AutoLoadJobEvent), m_configuration.Guid, OnAutoLoadJob);
			// Remote XML start requests are broadcast to every line, so each line compares the
			// event's line number with its own and starts quietly only on a match.
			EventManager.Subscribe(Guid.Empty, typeof(StartRemoteXMLJobEvent), m_configuration.Guid, e => { if (((StartRemoteXMLJobEvent)e).LineNumber == m_configuration.LineNumber) StartJob(new StartJobParams { QuietMode = true }); });
			// Order here: the monitor starts before the controllers, and each controller gets its
			// firmware-upgrade subscription before its own Startup runs.
			m_lineMonitor.Startup();
			foreach (PrintController printController in m_printControllers)
			{
				EventManager.Subscribe(printController.Configuration.Guid, typeof(PrintController.FirmwareUpgradeEvent), m_configuration.Guid, e => ((PrintController.FirmwareUpgradeEvent)e).PrintController.UpdateFirmwareIfRequired());
				printController.Startup();
			}
			// Fired once all controllers are started, carrying this line's number.
			EventManager.FireEvent(Guid.Empty, new ComPortConfigurationChangedEvent(Configuration.LineNumber));
		}

		internal void Shutdown()
		{
			// Subscriptions are dropped and the line unregistered before the controllers and the
			// monitor are shut down.
			EventManager.UnSubscribeAll(this);
			EventManager.Unregister(m_configuration.Guid);
			lock (m_printControllers)
			{
				foreach (PrintController printController in m_printControllers)
				{
					printController.Shutdown();
				}
			}
			m_lineMonitor.Shutdown();
		}

		public void UnloadJob()
		{
			// The unloaded event carries whatever JobFileInfo the job object holds after
			// unloading.
			m_currentJob.UnloadCurrnetJob();
			EventManager.FireEvent(Configuration.Guid, new JobUnloadedEvent(Configuration.Guid, m_currentJob.JobFileInfo));
		}

		/// <summary>
		/// Loads a job through the current-job object and on success logs it, updates the recent
		/// list, shows job notes and fires status and loaded events. AutoLoadJobOnStartup is
		/// cleared whatever the outcome.
		/// </summary>
		public bool LoadJob(JobFileInfo jobFileInfo, bool saveMRUList)
		{
			if (m_currentJob.LoadJob(jobFileInfo))
			{
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Job Loaded: {0}", m_currentJob.JobName);
				if (m_currentJob.JobData is List<OnBoardRIPJob>)
				{
					List<OnBoardRIPJob> list = (List<OnBoardRIPJob>)m_currentJob.JobData;
					// Logs the schema of the first per-controller job, or -1 when the list is
					// empty.
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Job Properties: Schema ({0})", (list.Count > 0) ? list[0].JobSchema : (-1));
				}
				if (saveMRUList)
				{
					// The new job goes to the front; an entry already in the list is not removed,
					// so the same job can appear more than once. A fifth entry pushes the oldest
					// one out.
					m_recentJobs.Insert(0, jobFileInfo);
					if (m_recentJobs.Count > 4)
					{
						m_recentJobs.RemoveAt(m_recentJobs.Count - 1);
					}
				}
				// Notes stored in the job properties are shown in a modal box, so loading waits
				// for the user to dismiss it.
				if (m_currentJob.JobProperties.JobNotes.Length > 0)
				{
					CustomMessageBox.Show(m_currentJob.JobProperties.JobNotes, Resources.JobNotes);
				}
				EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
				EventManager.FireEvent(Configuration.Guid, new JobLoadedEvent(Configuration.Guid, jobFileInfo));
				AutoLoadJobOnStartup = false;
				return true;
			}
			AutoLoadJobOnStartup = false;
			return false;
		}

		private void OnIOStartJob(object eventData)
		{
			IO_StartJobEvent startEvent = (IO_StartJobEvent)eventData;
			bool jobFound = true;
			// A job name is only looked up when one is given and differs from the loaded job; an
			// empty name or the same name starts the already loaded job.
			if (!string.IsNullOrEmpty(startEvent.JobName) && startEvent.JobName != m_currentJob.JobName)
			{
				JobFileInfo jobFileInfo = JobFileInfo.GetAllJobs().Find(job => job.JobName == startEvent.JobName);
				// If no job of that name exists or loading fails, jobFound is false and the
				// short-circuit below skips StartJob entirely.
				jobFound = jobFileInfo != null && LoadJob(jobFileInfo, true);
			}
			// A sender means a dynamic-data request, which skips sending user variables at start;
			// quiet mode is the inverse of PromptUserVariables. A failure is only reported back
			// when a sender exists, using this line's index in the top-level controller list.
			if ((!jobFound || !StartJob(new StartJobParams { Sender = startEvent.Sender, DynamicDataMode = startEvent.Sender != null, QuietMode = !startEvent.PromptUserVariables })) && startEvent.Sender != null)
			{
				startEvent.Sender.SendMessageBack(TipsController.Current.LineControllers.IndexOf(this), false, Utilities.ErrorType.Warning, ErrorAndWarningCodes.UNABLE_RUN_JOB, "");
			}
			startEvent.Handled = true;
		}

		private void OnAutoLoadJob(object eventData)
		{
			AutoLoadJobEvent autoLoadEvent = (AutoLoadJobEvent)eventData;
			// Printing starts only when a job file is given, it loads, and the event asks for auto
			// start.
			if (autoLoadEvent.JobFileInfo != null && LoadJob(autoLoadEvent.JobFileInfo, true) && autoLoadEvent.AutoStartPrint)
			{
				StartJob(new StartJobParams());
			}
			autoLoadEvent.Handled = true;
		}

		/// <summary>
		/// Appends a backslash if needed and shows jobnotes.txt from that folder; a missing file
		/// shows nothing and any read error is swallowed.
		/// </summary>
		private void DisplayJobNotes(string jobFolder)
		{
			if (!jobFolder.EndsWith("\\"))
			{
				jobFolder += "\\";
			}
			string jobNotesPath = jobFolder + "jobnotes.txt";
			if (!File.Exists(jobNotesPath))
			{
				return;
			}
			try
			{
				StreamReader streamReader = File.OpenText(jobNotesPath);
				CustomMessageBox.Show(streamReader.ReadToEnd(), Resources.JobNotes);
				streamReader.Close();
			}
			catch (Exception)
			{
			}
		}

		public bool StartJob(StartJobParams options)
		{
			// Forces a full garbage collection before every start, then runs the start sequence.
			GC.Collect();
			return StartJobVersion2(options);
		}

		/// <summary>
		/// Sends the job's alpha-code table, read whole from
		/// "&lt;JobPath&gt;\&lt;JobName&gt;.dtc.bin", to every controller in descending number
		/// order. No loaded job or no file means nothing is sent; read errors are logged, not
		/// thrown.
		/// </summary>
		private void SendAlphaCodesTable()
		{
			if (!m_currentJob.JobLoaded)
			{
				return;
			}
			string alphaCodesFilePath = $"{m_currentJob.JobFileInfo.JobPath}\\{m_currentJob.JobFileInfo.JobName}.dtc.bin";
			if (!File.Exists(alphaCodesFilePath))
			{
				return;
			}
			Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Sending Alphacodes");
			FileStream fileStream = null;
			BinaryReader binaryReader = null;
			try
			{
				fileStream = new FileStream(alphaCodesFilePath, FileMode.Open, FileAccess.Read);
				if (fileStream != null)
				{
					binaryReader = new BinaryReader(fileStream);
					byte[] alphaCodeTable = binaryReader.ReadBytes((int)fileStream.Length);
					foreach (PrintController sortedPC in m_sortedPCList)
					{
						sortedPC.SendAlphaCodesTable(alphaCodeTable);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.AddLog(LogType.Error, m_configuration.ShortName, "Alphacodes.bin load Exception: {0}", ex.Message);
			}
			finally
			{
				binaryReader?.Close();
			}
		}

		/// <summary>
		/// Asks every controller to stop and sets the line state to Stopping; the final bookkeeping
		/// happens later in OnPrintingStopped when the stop event arrives.
		/// </summary>
		public void StopCurrentJob()
		{
			Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Stop Print");
			lock (this)
			{
				foreach (PrintController printController in m_printControllers)
				{
					printController.StopCurrentJob(StopMethod.StopLegacy);
				}
				LineMonitor.CurrentStatus.State = ControllerState.Stopping;
				EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
			}
		}

		/// <summary>
		/// Pauses every controller in configuration order and, where a stack light is enabled, sets
		/// light 1 to state 1; ResumeCurrentJob sets the same light back to state 0.
		/// </summary>
		public void PauseCurrentJob()
		{
			Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Pause Print");
			lock (this)
			{
				foreach (PrintController printController in m_printControllers)
				{
					printController.PauseCurrentJob();
					if (printController.Configuration.EnableStackLight)
					{
						byte light = 1;
						byte state = 1;
						printController.SetStackLight(light, state);
					}
				}
				EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
			}
		}

		public void ResumeCurrentJob()
		{
			Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Resume Print");
			lock (this)
			{
				// Resume walks the controllers from last to first, the reverse of the pause order.
				for (int i = m_printControllers.Count - 1; i >= 0; i--)
				{
					PrintController printController = m_printControllers[i];
					printController.ResumeCurrentJob();
					if (printController.Configuration.EnableStackLight)
					{
						byte light = 1;
						byte state = 0;
						printController.SetStackLight(light, state);
					}
				}
				EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
			}
		}

		/// <summary>
		/// Only the first controller in configuration order is asked, since the loop breaks after
		/// one pass; with no controllers nothing is sent.
		/// </summary>
		public void SendListPrintJobs()
		{
			foreach (PrintController printController in m_printControllers)
			{
				printController.SendListPrintJobs();
				break;
			}
		}

		/// <summary>
		/// The line can be disabled in every state except Configuring, ReadyToPrint, Printing and
		/// Stopping.
		/// </summary>
		public bool CanDisableLine()
		{
			bool result = true;

			switch (m_lineMonitor.CurrentStatus.State)
			{
			case ControllerState.Configuring:
			case ControllerState.ReadyToPrint:
			case ControllerState.Printing:
			case ControllerState.Stopping:
				result = false;
				break;
			}

			return result;
		}

		private void OnPurgePens(object eventData)
		{
			PurgePensEvent purgePensEvent = (PurgePensEvent)eventData;
			// Purges pens only when the event names this line.
			if (!(purgePensEvent.LineId != this.m_configuration.Guid))
			{
				lock (this.m_printControllers)
				{
					foreach (PrintController printController in this.m_printControllers)
					{
						printController.PurgePens();
					}
				}
			}
		}

		/// <summary>
		/// Builds one record of user variable values and sends it to each controller in descending
		/// number order, optionally clearing each controller first. Each value is followed by CR LF
		/// (13, 10) and the record ends with a form feed (12); for values "AB" and "7" the bytes
		/// are 41 42 0D 0A 37 0D 0A 0C, eight in all. No editable variables means nothing is sent.
		/// </summary>
		public void SendUserVariableValues(bool clearBuffersFirst)
		{
			if (m_currentJob.EditableJobVariables.Count <= 0)
			{
				return;
			}
			Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Sending user variables");
			List<byte> recordBytes = new List<byte>();
			string s;
			foreach (Garvaren.Variables.Variable value in m_currentJob.EditableJobVariables.Values)
			{
				s = value.ValueOnJobStart.ToString();
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Name = {0}, variableValue = {1}", value.Name, s);
				// Bitmap values are converted to print-image bytes and added raw; s is emptied so
				// no text is added for them, but the CR LF still follows.
				if (value.Type == Garvaren.Interface.Enums.VariableType.Bitmap)
				{
					s = "";
					byte[] imageBytes = BitmapBytesToPrintImage(value.ValueOnJobStart as byte[]);
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Type Bitmap, length = {0}", imageBytes.Length);
					recordBytes.AddRange(imageBytes);
				}
				else if (value.Type == Garvaren.Interface.Enums.VariableType.JobVariable)
				{
					string defaultValue = (string)value.DefaultValue;
					string valueOnJobStart = (string)value.ValueOnJobStart;
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, "defaultValue = {0}, valueOnJobStart = {1}", defaultValue, valueOnJobStart);
				}
				else if (value.Type == Garvaren.Interface.Enums.VariableType.InlineSubStringJobRuntime)
				{
					// Inline substring values are computed by running the formula held in the
					// default value against the source variable.
					s = new SubStringFunc(value.DefaultValue.ToString()).Run((value as SubStringVariable).SrcVariable);
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Inline SubString: formula = {0}, substring = {1}", value.DefaultValue, s);
				}
				if (s.Length > 0)
				{
					// With a positive code page the text is encoded through it; otherwise each
					// character is cast to a byte, keeping only its low 8 bits, so 'é' (U+00E9)
					// becomes 0xE9.
					if (m_currentJob.JobProperties.PrintingCodePage > 0)
					{
						byte[] bytes = Encoding.GetEncoding((int)m_currentJob.JobProperties.PrintingCodePage).GetBytes(s);
						recordBytes.AddRange(bytes);
					}
					else
					{
						for (int i = 0; i < s.Length; i++)
						{
							recordBytes.Add((byte)s[i]);
						}
					}
				}
				recordBytes.Add(13);
				recordBytes.Add(10);
			}
			recordBytes.Add(12);
			Logger.AddLog(LogType.Debug, m_configuration.ShortName, "recordBytes = {0}", recordBytes.Count);
			Logger.AddLogBytes(LogType.Debug, m_configuration.ShortName, recordBytes.ToArray());
			foreach (PrintController sortedPC in m_sortedPCList)
			{
				if (clearBuffersFirst)
				{
					sortedPC.SendClearPrintingSystem();
				}
				sortedPC.SendUserVariableValues(recordBytes.ToArray());
			}
		}

		/// <summary>
		/// Returns false when a lock file already exists, after telling the user the previous job
		/// ended improperly. Otherwise, if asked, creates the lock file holding the database name;
		/// a failure to create it also returns false.
		/// </summary>
		private bool HandleLockFile(bool createLock)
		{
			bool result = true;
			if (File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
			{
				CustomMessageBox.Show(Resources.JobTerminatedImproperly, Resources.JobStartErrorTitle);
				result = false;
			}
			else if (createLock)
			{
				StreamWriter streamWriter = null;
				try
				{
					streamWriter = new StreamWriter(File.Create(m_currentJob.JobFileInfo.JobLockFilePath));
					streamWriter.WriteLine(m_currentJob.JobProperties.DatabaseName);
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, $"Lock file created at {m_currentJob.JobFileInfo.JobLockFilePath}");
				}
				catch (Exception ex)
				{
					CustomMessageBox.Show(string.Format(Resources.LockFileException, ex.Message));
					result = false;
				}
				finally
				{
					streamWriter?.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Removes the lock file if a job is known and the file exists; a delete error is shown to
		/// the user and not rethrown.
		/// </summary>
		private void DeleteLockFile()
		{
			if (m_currentJob.JobFileInfo != null && File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
			{
				try
				{
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, $"Deleting lock file at {m_currentJob.JobFileInfo.JobLockFilePath}");
					File.Delete(m_currentJob.JobFileInfo.JobLockFilePath);
				}
				catch (Exception ex)
				{
					CustomMessageBox.Show(string.Format(Resources.LockFileException, ex.Message));
				}
			}
		}

		/// <summary>
		/// The database file is the job folder joined with the configured database name minus its
		/// extension, e.g. "orders.csv" gives "&lt;JobPath&gt;\orders". Returns false if no job is
		/// loaded or that file is absent, which fails the start in StartJobVersion2.
		/// </summary>
		private bool SendEmbeddedDatabase()
		{
			bool result = false;
			if (m_currentJob.JobLoaded)
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(m_currentJob.JobProperties.DatabaseName);
				string databasePath = Path.Combine(m_currentJob.JobFileInfo.JobPath, fileNameWithoutExtension);
				if (File.Exists(databasePath))
				{
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Sending embedded database");
					foreach (PrintController sortedPC in m_sortedPCList)
					{
						sortedPC.SendLoadEmbeddedDatabase(databasePath);
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Only controller number 1 is asked for the database. If the lock file is gone, or no
		/// controller has number 1, nothing is retrieved and true is returned; a successful
		/// retrieval also deletes the lock file.
		/// </summary>
		private bool RetrieveEmbeddedDatabase()
		{
			bool result = true;
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(m_currentJob.JobProperties.DatabaseName);
			string databasePath = Path.Combine(m_currentJob.JobFileInfo.JobPath, fileNameWithoutExtension);
			foreach (PrintController printController in m_printControllers)
			{
				if (printController.Configuration.Number == 1)
				{
					if (!File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
					{
						break;
					}
					Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Retrieving embedded database");
					bool retrieved = false;
					// One first try is made, followed by up to three retries with the timeout
					// doubled each time: 10 s, then 20, 40 and 80 s. Only the last retry passes
					// throwException true.
					int retriesLeft = 3;
					int timeout = 10000;
					retrieved = printController.RetrieveEmbeddedDatabase(databasePath, timeout, throwException: false);
					while (!retrieved && retriesLeft-- > 0)
					{
						Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Retrieving embedded database timed out - retrying.");
						timeout *= 2;
						retrieved = printController.RetrieveEmbeddedDatabase(databasePath, timeout, retriesLeft <= 0);
					}
					if (retrieved)
					{
						DeleteLockFile();
						break;
					}
					result = false;
					break;
				}
			}
			return result;
		}

		private void ClearEmbeddedDatabase()
		{
			lock (this)
			{
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Clear embedded database.");
				foreach (PrintController printController in m_printControllers)
				{
					printController.ClearEmbeddedDatabase();
				}
			}
		}

		/// <summary>
		/// Runs when a line reports printing has stopped. Under the instance lock it records the
		/// stop time, adds the printed count to the job and line counters, handles the embedded
		/// database, adds a production record and resets each controller and the monitor.
		/// </summary>
		private void OnPrintingStopped(object eventData)
		{
			PrintingStoppedEvent printingStoppedEvent = (PrintingStoppedEvent)eventData;
			Logger.AddLog(LogType.ExtensiveInfo, m_configuration.ShortName, "OnPrintingStopped. Line Id= {0}", printingStoppedEvent.LineId.ToString());
			lock (this)
			{
				// Events for other lines return here, after the first log entry but before any
				// state is touched.
				if (printingStoppedEvent.LineId != m_configuration.Guid)
				{
					return;
				}
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "OnPrintingStopped");
				m_currentJob.StopTime = DateTime.Now;
				bool databaseRetrieved = true;
				uint printedCount = 0u;
				// With an embedded database the printed count comes from the first controller in
				// configuration order, and only while the lock file exists; a zero count leaves
				// the job counters and saved properties alone.
				if (m_currentJob.JobProperties.UseEmbeddedDatabase)
				{
					if (File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
					{
						if (m_printControllers.Count > 0)
						{
							printedCount = m_printControllers[0].RetrieveRecordCount();
						}
						if (printedCount > 0)
						{
							m_currentJob.JobProperties.LastRecrodPrinted = printedCount;
							m_currentJob.JobProperties.JobCounter += printedCount;
							m_currentJob.SaveJobProperties();
						}
						databaseRetrieved = RetrieveEmbeddedDatabase();
					}
					// The controllers' database is cleared only when retrieval succeeded or was
					// not needed, so a failed retrieval leaves the data in place.
					if (databaseRetrieved)
					{
						ClearEmbeddedDatabase();
					}
				}
				else
				{
					// Without an embedded database the monitor's page count is the printed count
					// and is always added and saved.
					printedCount = LineMonitor.CurrentStatus.PagesPrinted;
					m_currentJob.JobProperties.JobCounter += printedCount;
					m_currentJob.SaveJobProperties();
				}
				List<Garvaren.Interface.IVariable> variables = new List<Garvaren.Interface.IVariable>(m_currentJob.EditableJobVariables.Values);
				// The line counter is advanced only when some editable variable's name contains
				// "@LineCounter".
				if (variables.Exists((Garvaren.Interface.IVariable variable) => variable.Name.IndexOf("@LineCounter") != -1))
				{
					LineMonitor.LineCounter.Value += printedCount;
					LineMonitor.SaveLineCounter();
				}
				m_lineMonitor.AddProductionRecord(printedCount);
				// The green stack light is switched off before each controller and the monitor are
				// told printing stopped.
				m_currentJob.UnloadJobIfUnknown();
				EventManager.FireEvent(m_configuration.Guid, new StackLightControlEvent(m_configuration.Guid, StackLightOutput.GREEN, StackLightState.OFF));
				lock (m_printControllers)
				{
					foreach (PrintController printController in m_printControllers)
					{
						printController.PrintingStopped();
					}
				}
				m_lineMonitor.PrintingStopped();
			}
		}

		/// <summary>
		/// Fails with a message when no job is loaded, or when an embedded-database job has printed
		/// all exported records, e.g. 500 printed of 500 exported. StartJobVersion2 calls the job
		/// object's own check, not this one.
		/// </summary>
		public bool CanRunJob()
		{
			bool result = true;
			if (m_currentJob.JobLoaded)
			{
				if (m_currentJob.JobProperties.UseEmbeddedDatabase && m_currentJob.JobProperties.LastRecrodPrinted >= m_currentJob.JobProperties.RecordsExported)
				{
					CustomMessageBox.Show(Resources.AllRecordPrinted);
					result = false;
				}
			}
			else
			{
				CustomMessageBox.Show(Resources.NoJobLoaded);
				result = false;
			}
			return result;
		}

		private bool StartJobVersion2(StartJobParams options)
		{
			bool result = true;
			try
			{
				// The assignment keeps result false when the job cannot run, so the lock block is
				// skipped and the line returns to Idle below.
				if (result = m_currentJob.CanRunJob())
				{
					lock (this)
					{
						Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Start Print: {0}", m_currentJob.JobName);
						LineMonitor.CurrentStatus.State = ControllerState.Configuring;
						EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
						// AbortJob waits two seconds and clears the embedded database; taking the
						// instance lock again here works because C# locks are reentrant on the
						// same thread.
						AbortJob();
						SendAlphaCodesTable();
						List<string> pens = new List<string>();
						// Pen IDs are checked only when the system is set to stop on misread; a
						// failed check sets result false and skips handing out the job.
						if (TipsController.Current.Configuration.StopOnPenIdMisread && !(result = VerifyValidPenIds(ref pens)))
						{
							CustomMessageBox.Show(Resources.CartridgeIDMisread, "Error");
						}
						if (result)
						{
							// Jobs stored in the print engine's flash are started by path on every
							// controller.
							if (m_currentJob.JobFileInfo.Location == JobFileInfo.JobLocation.JetEngineFlash)
							{
								foreach (PrintController sortedPC in m_sortedPCList)
								{
									sortedPC.StartJob(m_currentJob.JobFileInfo.JobPath);
								}
								result = true;
							}
							else
							{
								switch (m_currentJob.JobFileInfo.Type)
								{
								case JobFileInfo.JobType.OnBoardRIP:
								case JobFileInfo.JobType.Remote:
								case JobFileInfo.JobType.Producer:
								{
									List<OnBoardRIPJob> onBoardRIPJobs = (List<OnBoardRIPJob>)m_currentJob.JobData;
									// The job must hold exactly one part per controller. Each
									// controller takes part Number - 1, so numbers must run 1 to
									// N: with three controllers, controller 3 gets index 2.
									if (onBoardRIPJobs.Count != m_sortedPCList.Count)
									{
										CustomMessageBox.Show(Resources.JobDefinitionMistmatchError, Resources.WarningUnableToRunJob);
										result = false;
										break;
									}
									foreach (PrintController sortedPC2 in m_sortedPCList)
									{
										sortedPC2.PrintResolution = m_currentJob.JobProperties.VerticalResolution;
										sortedPC2.StartJob(onBoardRIPJobs[sortedPC2.Configuration.Number - 1]);
									}
									result = true;
									break;
								}
								case JobFileInfo.JobType.RemoteXML:
								{
									List<RemoteXmlJob> list = (List<RemoteXmlJob>)m_currentJob.JobData;
									if (list.Count != m_sortedPCList.Count)
									{
										CustomMessageBox.Show(Resources.JobDefinitionMistmatchError, Resources.WarningUnableToRunJob);
										result = false;
									}
									else
									{
										foreach (PrintController sortedPC3 in m_sortedPCList)
										{
											sortedPC3.PrintResolution = m_currentJob.JobProperties.VerticalResolution;
											sortedPC3.StartJob(list[sortedPC3.Configuration.Number - 1]);
										}
										result = true;
									}
									break;
								}
								}
							}
						}
						// Job types not covered by the switch leave result true and carry on to
						// this step with no job sent.
						if (result)
						{
							LineMonitor.StartJob();
							// Dynamic-data starts skip sending user variable values here.
							if (!options.DynamicDataMode)
							{
								SendUserVariableValues(clearBuffersFirst: false);
							}
							if (m_currentJob.JobProperties.UseEmbeddedDatabase)
							{
								// A missing embedded database file turns result false, which
								// resets the line to Idle below.
								result = SendEmbeddedDatabase();
							}
							m_configuration.LastJobPrinting = m_currentJob.JobFileInfo;
							// The line's system configuration is saved as Line<number>.xml under
							// the configurations path, recording this job as the last one printed.
							string fileName = $"{TipsController.Current.ConfigurationsPath}Line{m_configuration.LineNumber}.xml";
							m_configuration.SystemConfiguration.Save(fileName);
						}
					}
				}
			}
			catch (ConfigurationException ex)
			{
				CustomMessageBox.Show(ex.Message, Resources.JobStartErrorTitle);
				result = false;
			}
			if (!result)
			{
				LineMonitor.CurrentStatus.State = ControllerState.Idle;
				EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
			}
			else
			{
				m_currentJob.StartTime = DateTime.Now;
				m_currentJob.StopReason = "";
			}
			return result;
		}

		/// <summary>
		/// Sends enable-printing to every controller except number 1, waits 500 ms, then enables
		/// controller 1 last and checks or creates the lock file. Without a controller numbered 1,
		/// no lock check is made and true is returned. A false result stops the job.
		/// </summary>
		internal bool EnablePrinting()
		{
			bool result = true;
			lock (this)
			{
				Thread.Sleep(500);
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Sending Enable Printing");
				PrintController printController = null;
				foreach (PrintController sortedPC in m_sortedPCList)
				{
					if (sortedPC.Configuration.Number == 1)
					{
						printController = sortedPC;
					}
					else
					{
						sortedPC.SendEnablePrinting();
					}
				}
				if (printController != null)
				{
					Thread.Sleep(500);
					printController.SendEnablePrinting();
					bool createLock = m_currentJob.JobProperties.UseEmbeddedDatabase;
					result = HandleLockFile(createLock);
				}
			}
			if (!result)
			{
				StopCurrentJob();
			}
			else
			{
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Start Job Done");
			}
			return result;
		}

		/// <summary>
		/// Aborts every controller, then waits two seconds before clearing the embedded database.
		/// </summary>
		public void AbortJob()
		{
			lock (this)
			{
				Logger.AddLog(LogType.Debug, m_configuration.ShortName, "Abort Job");
				foreach (PrintController printController in m_printControllers)
				{
					printController.AbortJob();
				}
				Thread.Sleep(2000);
				ClearEmbeddedDatabase();
			}
		}

		/// <summary>
		/// Resets every pen on every controller to default drive parameters.
		/// </summary>
		public void UpdatePenDriveParameters()
		{
			foreach (PrintController printController in m_printControllers)
			{
				foreach (PenConfig penConfig in printController.Configuration.PenConfigs)
				{
					penConfig.DriveParametersType = DriveParametersType.Default;
				}
			}
		}

		/// <summary>
		/// Reads pen IDs from each controller, stopping at the first failure, then fails if a
		/// stall/ink-empty error is reported. The three lists are cleared and filled with per-pen
		/// problems, but those entries do not change the returned value, so callers must inspect
		/// them.
		/// </summary>
		public bool VerifyPenIds(ref List<string> nonJetFuelCartridges, ref List<string> cartridgesMismatch, ref List<string> lockCartridgesMismatch)
		{
			nonJetFuelCartridges.Clear();
			cartridgesMismatch.Clear();
			lockCartridgesMismatch.Clear();
			bool result = true;
			foreach (PrintController sortedPC in m_sortedPCList)
			{
				// Pen ID retrieval waits 30 s when command logging is on and 10 s otherwise.
				int timeout = sortedPC.Configuration.EnableCommandLogging ? 30000 : 10000;
				if (!sortedPC.RetrievePenIds(timeout))
				{
					CustomMessageBox.Show(Resources.PenIdsRetrieveError, "ERROR!");
					result = false;
					break;
				}
			}
			if (result && ErrorManager.Current.IsErrorReported(this.Configuration.Guid, ErrorAndWarningCodes.PEN_STALL_INK_EMPTY_ERROR, 0u))
			{
				CustomMessageBox.Show(Resources.CannotStartJob);
				result = false;
			}
			if (result)
			{
				foreach (PrintController sortedPC2 in m_sortedPCList)
				{
					foreach (PenConfig penConfig in sortedPC2.Configuration.PenConfigs)
					{
						// Pens that are not powered are skipped.
						if (!penConfig.PowerEnable)
						{
							continue;
						}
						int cartridgeTypeId = sortedPC2.Configuration.PenIds.GetCartridgeTypeId(penConfig.PenLetter);
						// A non-zero locked cartridge type that differs from the installed one is
						// recorded first; that pen then skips the other checks.
						if (penConfig.LockInkCartridgeTypeId != 0 && penConfig.LockInkCartridgeTypeId != cartridgeTypeId)
						{
							string configuredCartridge;
							InkType inkType = InkTypes.Current.GetInkType(penConfig.LockInkCartridgeTypeId);
							// When the locked type is unknown to the ink table, the raw type id is
							// shown instead of a description.
							configuredCartridge = ((inkType == null) ? $"CartridgeTypeId={penConfig.LockInkCartridgeTypeId}" : inkType.Description);
							string installedCartridge = "";
							installedCartridge = sortedPC2.Configuration.PenIds.GetCartridgeName(penConfig.PenLetter);
							lockCartridgesMismatch.Add($"{OemSettings.Current.GetJetEngineShortName(sortedPC2.Configuration.Number)}.{penConfig.PenLabel}, Configured: {configuredCartridge}, Installed: {installedCartridge}");
						}
						else if (!sortedPC2.IsPenStallEmpty(penConfig))
						{
							if (!sortedPC2.Configuration.PenIds.IsIncjetCartridge(penConfig.PenLetter))
							{
								nonJetFuelCartridges.Add($"{OemSettings.Current.GetJetEngineShortName(sortedPC2.Configuration.Number)}.{penConfig.PenLabel}");
								continue;
							}
							bool bulkInstalled = sortedPC2.Configuration.PenIds.IsBulkInkCartridge(penConfig.PenLetter);
							bool bulkConfigured = penConfig.InkSupplyType == InkSupplyType.Bulk;
							// Records a pen whose installed bulk-or-cartridge kind differs from
							// its configured ink supply type.
							if (bulkInstalled != bulkConfigured)
							{
								cartridgesMismatch.Add(string.Format("{0}.{1}, Configured: {2}, Installed: {3}", OemSettings.Current.GetJetEngineShortName(sortedPC2.Configuration.Number), penConfig.PenLabel, penConfig.InkSupplyType.ToString(), bulkInstalled ? InkSupplyType.Bulk.ToString() : InkSupplyType.Cartridge.ToString()));
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// True if at least one controller's configuration allows IO control.
		/// </summary>
		public bool CanEnableIOControl()
		{
			bool result = false;
			foreach (PrintController sortedPC in m_sortedPCList)
			{
				if (sortedPC.Configuration.CanEnableIOControl())
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Loads Line&lt;number&gt;.Script.xml from the given folder. A fresh script replaces the
		/// old one before loading, so on failure the line keeps an empty script, not the previous
		/// one.
		/// </summary>
		public bool LoadLineScript(string scriptsFolder)
		{
			bool result = false;
			string fileName = $"Line{m_configuration.LineNumber}.Script.xml";
			string path = Path.Combine(scriptsFolder, fileName);
			m_lineScript = new LineScript();
			if (m_lineScript.Load(path))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Turns bitmap file bytes into a serialized print-image message, returning an empty array
		/// on bad input or any exception.
		/// </summary>
		private byte[] BitmapBytesToPrintImage(byte[] rawBytes)
		{
			if (rawBytes == null || rawBytes.Length < 18)
			{
				Logger.AddLog(LogType.Error, m_configuration.ShortName, "Received invalid bitmap object");
				return new byte[0];
			}

            try
            {
				// Header fields are read at their standard bitmap offsets: pixel data offset at
				// 10, width at 18, height at 22, and the info header size at 14.
				int dataOffset = BitConverter.ToInt32(rawBytes, 10);
				int width = BitConverter.ToInt32(rawBytes, 18);
				int height = Math.Abs(BitConverter.ToInt32(rawBytes, 22));

				// Source rows are padded to a multiple of 4 bytes, output rows are not. A width of
				// 100 pixels needs 13 bytes per row, padded to 16 in the source.
				int scanlineBitmap = (((int)Math.Ceiling(width / 8.0) + 3) & ~3);
				int byteWidth = (int)Math.Ceiling(width / 8.0);

				byte[] invertedBytes = new byte[byteWidth * height];

				// Invert the image data
				for (int y = 0; y < height; ++y)
					Array.Copy(rawBytes, dataOffset + ((height - 1 - y) * scanlineBitmap), invertedBytes, y * byteWidth, byteWidth);

				int headerLength = BitConverter.ToInt32(rawBytes, 14);
				// The first color table entry follows the info header; if its low 24 bits are all
				// ones (white), the image is flagged with inverted pixels.
				int firstColor = BitConverter.ToInt32(rawBytes, 14 + headerLength);
				BitConverter.ToInt32(rawBytes, 14 + headerLength + Marshal.SizeOf(firstColor));

				V4Communications.V4Messages.PrintImage printImage = new V4Communications.V4Messages.PrintImage();

				printImage.uiBitsWidth = (uint)width;
				printImage.uiBytesWidth = (uint)byteWidth;
				printImage.uiBitsHeight = (uint)height;
				printImage.invertedPixels = ((firstColor & 0xffffff) == 0xffffff ? (byte)1 : (byte)0);
				printImage.rotateImage = 0;
				printImage.flipVerticalAxis = 0;
				printImage.uiDataLength = (uint)invertedBytes.Length;
				printImage.ucImageData = invertedBytes;

				MemoryStream memStream = new MemoryStream();
				BrarimexBinaryWriter writer = new BrarimexBinaryWriter(memStream, true);
				printImage.Write(writer);

				// ToArray still returns the written bytes after the stream is closed.
				memStream.Close();
				writer.Close();

				return memStream.ToArray();
			
            }
			catch(Exception ex)
            {
				Logger.AddLog(LogType.Error, m_configuration.ShortName, "Failed to process a bitmap: " + ex.Message);
				return new byte[0];
			}

		}

		/// <summary>
		/// For each controller whose bulk-empty alarm is off, or when line-wide monitoring of ink
		/// on bulk empty is off, its bulk empty volumes are reset and the related error is cleared.
		/// </summary>
		private void OnLineConfigurationChangedEvent(object eventData)
		{
			_ = (LineConfigChangedEvent)eventData;
			foreach (PrintController printController in PrintControllers)
			{
				PrintControllerConfig configuration = printController.Configuration;
				if (!configuration.EnableBulkInkEmptyAlarm || !m_configuration.GlobalPenConfig.InkTracking.MonitorInkOnBulkEmpty)
				{
					printController.PrintMonitor.ResetBulkEmptyVolumes();
					// clear all bulk empty errors from error manager
					EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, Utilities.ErrorType.InkError, configuration.ShortNameWithLine, m_configuration.Guid, true));
					// clear the low volume warning on config change, as a way to clear low volume warning if apply compensation setting is changed.
					// this isn't the ideal fix, but we'd rather have a possibly fixable issue than have false warnings.
					if (!configuration.EnableBulkInkEmptyAlarm)
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, Utilities.ErrorType.InkWarning, configuration.ShortNameWithLine, m_configuration.Guid, true));
				}
			}
		}

		/// <summary>
		/// Every controller is checked even after a failure, so the pens list gathers results from
		/// all of them.
		/// </summary>
		public bool VerifyValidPenIds(ref List<string> pens)
		{
			bool result = true;
			foreach (PrintController printController in m_printControllers)
			{
				if (!printController.VerifyValidPenIds(ref pens))
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Acts only when the vertical resolution really changed: stores it and asks each
		/// controller to regenerate its stitching table.
		/// </summary>
		private void OnDirConfigChanged(object eventData)
		{
			DirConfigChangedEvent dirConfigChangedEvent = (DirConfigChangedEvent)eventData;
			if (dirConfigChangedEvent.VericalResolution != m_configuration.VerticalResolution)
			{
				Logger.AddLog(LogType.Debug, m_configuration.Name, "OnDirConfigChanged. VerticalResolution = {0}", dirConfigChangedEvent.VericalResolution.ToString());
				m_configuration.VerticalResolution = dirConfigChangedEvent.VericalResolution;
				foreach (PrintController printController in m_printControllers)
				{
					printController.SendGenerateStitchingTable();
				}
			}
		}

		/// <summary>
		/// Orders controllers by descending number: a lower number compares as greater, equal
		/// numbers as 0.
		/// </summary>
		internal class PrintControllerSorter : IComparer<PrintController>
		{
			public int Compare(PrintController pc1, PrintController pc2)
			{
				int result = 0;
				if (pc1.Configuration.Number < pc2.Configuration.Number)
				{
					result = 1;
				}
				else if (pc1.Configuration.Number > pc2.Configuration.Number)
				{
					result = -1;
				}
				return result;
			}
		}
	}
}
