/*
 * Manages one imager (print engine) connection and its side of the printing workflow. Startup
 * subscribes handlers to imager and system events through EventManager and starts a background
 * connect thread. Shutdown undoes this. Incoming imager status is translated into a
 * ControllerState plus error and warning events. Before each job, the pen, stitching, encoder,
 * sensor, IO and ink-database configuration is built from PrintControllerConfig and sent in
 * sequence. Synchronous queries (pen IDs, record count, embedded database) share one
 * ManualResetEvent and one result slot, which their reply handlers fill, so only one such request
 * may be pending at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IPHostEntry = System.Net.IPHostEntry;
using System.Net.NetworkInformation;
using IPAddress = System.Net.IPAddress;
using Dns = System.Net.Dns;

using Brarimex.IO;
using Brarimex.Messaging;
using Brarimex.Threading;
using Brarimex.Utilities;
using FenleZo.UI.CE;
using V4Communications;
using static V4Communications.V4Messages;
using ImagerStatus = V4Communications.ImagerStatus;
using EncoderConfig = LorneZo.Configuration.EncoderConfig;
using SensorConfig = LorneZo.Configuration.SensorConfig;
using InputEventConfig = LorneZo.Configuration.InputEventConfig;
using OutputEventConfig = LorneZo.Configuration.OutputEventConfig;

using LorneZo;
using LorneZo.Configuration;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;

namespace LorneZo.Hardware
{
	/// <summary>
	/// An object of this class facilitates and hides the Director communication.
	/// Each printner on the TIPS system must have an associated PrintController.
	/// </summary>
	public class PrintController
	{
		#region Construction

		/// <summary>
		/// PrintController constructor.
		/// </summary>
		/// <param name="configuration">Printer configuration.</param>
		public PrintController(Device configuration)
		{
			// The cast throws InvalidCastException unless the device is a PrintControllerConfig.
			// The events, connect thread and firmware loader stay null until Startup creates them,
			// so WaitForResult and the Retrieve methods must not run before Startup or after
			// Shutdown. The print resolution starts at 300, the base that
			// GetDefaultFirstImagePixels and SetFirstImagePixelAndSubPixelForPens divide by.
			m_configuration = (PrintControllerConfig)configuration;

			m_printMonitor = new PrintMonitor(this);

			m_imager = new Imager(m_configuration.ShortNameWithLine, m_configuration.Number);
			// The imager's keep-alive period follows the configured status polling period.
			// RetrieveEmbeddedDatabase turns keep-alive messages off while it waits.
			m_imager.KeepAlivePeriod = m_configuration.StatusPollingPeriod;

			m_currentStatus = new Status();

			// A new ImagerStatus starts in the Unknown state. This lets the first OnImagerStatus
			// call copy the incoming report into it, so the first comparison raises no
			// transition-only events.
			m_previousImagerStatus = new ImagerStatus();

			m_powerUpMsg = new PowerUpMsg();

			m_connectEvent = null;
			m_killThreadEvent = null;
			m_imagerEvent = null;
			m_connectThread = null;

			m_firmwareLoader = null;

			m_readyToPrint = false;
			m_databaseLoadAckReceived = false;

			m_printResolution = 300;

			// While this is true, the next IO states reply is stored as the baseline input values
			// instead of being published as a change. InitializeImagerOnConnection sets it again
			// on every new connection.
			m_firstIoStates = true;
			m_inputValues = new bool[NUM_IMAGER_INPUTS];
		}

		#endregion Construction

		#region External Interface

		public string ImagerName
		{
			get
			{
				return m_imager.Name;
			}
		}

		/// <summary>
		/// Gets the printer configuration.
		/// </summary>
		public PrintControllerConfig Configuration
		{
			get
			{
				return m_configuration;
			}
		}

		/// <summary>
		/// Gets the print monitor for this printer.
		/// </summary>
		public PrintMonitor PrintMonitor
		{
			get
			{
				return m_printMonitor;
			}
		}

		/// <summary>
		/// Gets the current status.
		/// </summary>
		public Status CurrentStatus
		{
			get
			{
				return m_currentStatus;
			}
			set
			{
				m_currentStatus = value;
			}
		}

		/// <summary>
		/// Gets the imager status.
		/// </summary>
		public ImagerStatus ImagerStatus
		{
			get
			{
				return m_imager.Status;
			}
		}

		public uint FirmwareVersion
		{
			get
			{
				return m_powerUpMsg.FirmwareRevision;
			}
		}

		public string ProtocolRevision
		{
			get
			{
				return m_powerUpMsg.ProtocolRevision;
			}
		}

		public string InternalInkDB
		{
			get
			{
				return m_powerUpMsg.InternalInkDB;
			}
		}

		public string ExternalInkDB
		{
			get
			{
				return m_powerUpMsg.ExternalInkDB;
			}
		}

		public byte BoardType
		{
			get
			{
				return m_powerUpMsg.BoardType;
			}
		}

		public byte BoardVersion
		{
			get
			{
				return m_powerUpMsg.BoardVersion;
			}
		}

		/// <summary>
		/// True only while the imager is online and a ready-to-print reply has arrived since the
		/// flag was last cleared. OnImagerReadyToPrint sets the flag. InitializeToStartJob,
		/// StopCurrentJob, AbortJob, OnImagerDisconnected and SendEnablePrinting clear it.
		/// </summary>
		public bool ReadyToPrint
		{
			get
			{
				return ((m_imager.Online) && m_readyToPrint);
			}
		}

		/// <summary>
		/// The flag is set only when the load-ink-database request is acknowledged with a zero
		/// response code. SendEnablePrinting and SendLoadEmbeddedDatabase clear it.
		/// </summary>
		public bool DatabaseLoadAckReceived
		{
			get
			{
				return ((m_imager.Online) && m_databaseLoadAckReceived);
			}
		}
		
		/// <summary>
		/// Write-only. The value is read by the stitching-table and first-image-pixel calculations
		/// as a multiple of 300, so 600 doubles every pixel offset. PrintingStopped resets it to
		/// 300.
		/// </summary>
		public int PrintResolution
		{
			set
			{
				m_printResolution = value;
			}
		}

		public bool OutputChannelIsDisabledByPausingJob
        {
			get
			{
				return m_outputChannelIsDisabledByPausingJob;
			}

			set
			{
				m_outputChannelIsDisabledByPausingJob = value;
			}
		}

		public bool IsOnline()
		{
			bool ret = false;

			// Also returns false when no imager object exists, not just when the imager reports
			// offline.
			if ((m_imager != null) && (m_imager.Online))
			{
				ret = true;
			}

			return ret;
		}

		#endregion External Interface

		#region Internal Methods

		/// <summary>
		/// Called by the TIPSController when it is told to start up the print system.
		/// </summary>
		internal void Startup()
		{
			// Register for TIPS messages.
			EventManager.Register(this, this.Configuration.Guid);

			// Subscribe to Imager messages.
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerStatusEvent),				this.Configuration.Guid, OnImagerStatus);
			// Most handlers are keyed by the imager's Id, broadcast requests by Guid.Empty, and
			// line-wide events by the line's Guid. Every subscription comes before the connect
			// thread starts, so the first status and power-up reports after connecting already
			// have a handler.
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerPrintJobsListEvent),		this.Configuration.Guid, OnImagerPrintJobsList);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.DisconnectedEvent),				this.Configuration.Guid, OnImagerDisconnected);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.PowerUpEvent),					this.Configuration.Guid, OnImagerPowerUp);
			EventManager.Subscribe(System.Guid.Empty, typeof(SendHardwareConfigurationEvent),   this.Configuration.Guid, OnSendHardwareConfiguration);
			EventManager.Subscribe(System.Guid.Empty, typeof(SendLoggingInformationEvent),		this.Configuration.Guid, OnSendLoggingInformationEvent);
			EventManager.Subscribe(System.Guid.Empty, typeof(SystemTimeChangedEvent),			this.Configuration.Guid, OnSystemTimeChanged);
			EventManager.Subscribe(this.Configuration.LineConfig.Guid, typeof(AdjustPenOffsetEvent),	this.Configuration.Guid, OnAdjustPenOffset);
			EventManager.Subscribe(this.Configuration.LineConfig.Guid, typeof(ErrorClearedEvent), this, OnErrorCleared);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerPenIdsEvent),				this.Configuration.Guid, OnImagerPenIds);
			EventManager.Subscribe(this.Configuration.LineConfig.Guid, typeof(StackLightControlEvent), this.Configuration.Guid, OnStackLightControl);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerLogEvent),					this.Configuration.Guid, OnImagerLog);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerErrorEvent),				this.Configuration.Guid, OnImagerError);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerWarningEvent),				this.Configuration.Guid, OnImagerWarning);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ReadyToPrintEvent),				this.Configuration.Guid, OnImagerReadyToPrint);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ReadyToPrintEvent),				this.Configuration.Guid, this.OnStackLightControl);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerEmbeddedDatabaseFileEvent), this.Configuration.Guid, OnImagerEmbeddedDatabaseFileEvent);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerRecordCountEvent),			this.Configuration.Guid, OnImagerRecordCountEvent);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ReceivedAckEvent),				this.Configuration.Guid, OnImagerReceivedAck);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.IoStatesEvent),					this.Configuration.Guid, OnImagerIOSates);
			EventManager.Subscribe(m_imager.Id, typeof(Imager.ImagerInputChangedEvent),			this.Configuration.Guid, OnImagerInputChanged);
			EventManager.Subscribe(m_imager.Id, typeof(V4Communications.V4Messages.ImagePreviewData), this, OnImagePreview);
			EventManager.Subscribe(m_imager.Id, typeof(V4Communications.V4Messages.PurgeDone), this, OnPurgeDone);
			
			EventManager.Subscribe(m_configuration.Guid, typeof(IOConfigurationChangedEvent),		this.Configuration.Guid, OnIOConfigurationChanged);
			EventManager.Subscribe(this.Configuration.Guid, typeof(LorneZo.Configuration.GetPenIds),	this.Configuration.Guid, OnGetPenIds);
			
			// NotConnected is the state OnImagerStatus treats as "not yet connected". It makes the
			// first status report after a connection run InitializeImagerOnConnection and fire
			// ConnectedEvent.
			m_printMonitor.Startup();

			m_currentStatus.State = ControllerState.NotConnected;
			m_readyToPrint = false;
			m_databaseLoadAckReceived = false;

			EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());

			// One manual-reset event serves RetrievePenIds, RetrieveRecordCount and
			// RetrieveEmbeddedDatabase. Each resets it before sending, and the matching reply
			// handler sets it.
			m_imagerEvent = new ManualResetEvent(false);
			m_imagerEventData = null;

			// The connect event is auto-reset, so each Set wakes the connect thread for one pass.
			// The kill event is manual-reset, so once set it stays signalled until the thread sees
			// it.
			m_connectEvent = new AutoResetEvent(false);
			m_killThreadEvent = new ManualResetEvent(false);
			m_connectThread = new Thread(ConnectThread);
			m_connectThread.Name = "ConnectThread_" + m_imager.Name;
			m_connectThread.IsBackground = true;
			m_connectThread.Start();
			// Signalled right after the thread starts, so the first connection attempt happens
			// without waiting for a disconnect.
			m_connectEvent.Set();

			m_running = true;
		}

		/// <summary>
		/// Called by the TIPSController when it is told to shut down the print system.
		/// </summary>
		internal void Shutdown()
		{
			// Takes the same instance lock as the ready-to-print, enable-printing, ack and
			// raster-buffer paths, so those cannot run halfway through teardown. Unsubscribing
			// comes first so no handler touches the handles after they are closed below.
			lock (this)
			{
				// Unsubscribe from all events.
				EventManager.UnSubscribeAll(this);

				// Unregister for TIPS messages.
				EventManager.Unregister(this.Configuration.Guid);

				m_printMonitor.Shutdown();

				if (m_killThreadEvent != null)
				{
					// The connect thread sees the kill event on its next wait and exits. If it has
					// not finished within 2000 ms it is aborted; the thread itself catches
					// ThreadAbortException.
					m_killThreadEvent.Set();
					if (!m_connectThread.Join(2000))
					{
						try
						{
							m_connectThread.Abort();
						}
						catch (ThreadAbortException)
						{
						}
					}
					m_connectThread = null;
					m_killThreadEvent.Close();
					m_killThreadEvent = null;
				}

				if (m_connectEvent != null)
				{
					m_connectEvent.Close();
					m_connectEvent = null;
				}

				if (m_imagerEvent != null)
				{
					m_imagerEvent.Close();
					m_imagerEvent = null;
				}

				m_imagerEventData = null;

				// Disconnecting only after the connect thread is gone prevents it from
				// reconnecting behind this call.
				m_imager.Disconnect();
				m_running = false;
			}
		}

		/// <summary>
		/// Start a job.
		/// </summary>
		/// <param name="filename">The name of the file.</param>
		internal void StartJob(string filename)
		{
			// All three StartJob overloads run the same preparation first. They differ only in the
			// start command: a stored file name, on-board RIP job data, or remote XML job data.
			InitializeToStartJob();
			m_imager.SendStartPrintWithFilename(filename);
		}

		/// <summary>
		/// Start an On Board RIP job.
		/// </summary>
		/// <param name="job"></param>
		internal void StartJob(OnBoardRIPJob job)
		{
			InitializeToStartJob();
			m_imager.SendStartPrintWithJobData(job.JobData);
		}

		/// <summary>
		/// Start a Remote XML job.
		/// </summary>
		/// <param name="job"></param>
		internal void StartJob(RemoteXmlJob job)
		{
			InitializeToStartJob();
			m_imager.SendLoadXmlJob(job.JobData);
		}


		/// <summary>
		/// Clears readiness, enters Configuring, and subscribes to raster-buffer events for this
		/// job; PrintingStopped removes that subscription. It then resends the full hardware and
		/// bidirectional configuration, so each job starts with the current settings before the
		/// start command goes out.
		/// </summary>
		private void InitializeToStartJob()
		{
			m_readyToPrint = false;
			m_currentStatus.State = ControllerState.Configuring;

			m_printMonitor.InitializeToStartJob();

			EventManager.Subscribe(m_imager.Id, typeof(Imager.RasterBufferReadyForDataEvent), this.Configuration.Guid, OnImagerRasterBufferReadyForData);

			SendHardwareConfiguration(true);
			SendBiDirectionalConfiguration();
		}

		/// <summary>
		/// Cause the current operation to be stopped.
		/// </summary>
		/// <param name="stopMethod">The method to use in stopping the job.</param>
		internal void StopCurrentJob(StopMethod stopMethod)
		{
			// The StopMethod value is sent as its raw byte. Readiness is cleared only after the
			// command has been handed to the imager.
			m_currentStatus.State = ControllerState.Stopping;

			m_imager.SendStopPrinting((byte)stopMethod);

			m_readyToPrint = false;
		}

		/// <summary>
		/// Cause the current operation to be paused.
		/// </summary>
		internal void PauseCurrentJob()
		{
			m_imager.SendPausePrinting();
		}

		/// <summary>
		/// Resume a paused operation.
		/// </summary>
		internal void ResumeCurrentJob()
		{
			m_imager.SendResumePrinting();
		}

		/// <summary>
		/// Set the stacklight value.
		/// </summary>
		/// <param name="outputSelect"></param>
		/// <param name="requestedState"></param>
		internal void SetStackLight(byte outputSelect, byte requestedState)
		{
			m_imager.SendStackLightControl(outputSelect, requestedState);
		}

		/// <summary>
		/// Abort a job.
		/// </summary>
		internal void AbortJob()
		{
			m_imager.SendStopPrinting(2);
			m_readyToPrint = false;
		}

		/// <summary>
		/// Runs for every status report. It raises error and warning events against the previous
		/// report, then maps the imager state onto a fresh Status and replaces m_currentStatus only
		/// when something differs. Finally it stores this report as the previous one for the next
		/// call.
		/// </summary>
		private void OnImagerStatus(Object eventData)
		{
			Imager.ImagerStatusEvent currEvent = (Imager.ImagerStatusEvent)eventData;

			if (m_previousImagerStatus.State == ImagerState.Unknown)
			{
				m_previousImagerStatus.CopyStatus(currEvent.Status);
			}

			CheckforErrorsAndWarnings(currEvent.Status);

			Status newStatus = new Status();

			// Imager states not listed here leave newStatus.State at whatever a new Status holds.
			switch (currEvent.Status.State)
			{
				case ImagerState.Idle:
					newStatus.State = ControllerState.Idle;
					break;

				case ImagerState.ReadyToPrint:
					newStatus.State = ControllerState.ReadyToPrint;
					break;

				case ImagerState.Printing:
					newStatus.State = ControllerState.Printing;
					break;

				case ImagerState.Error:
					newStatus.State = ControllerState.Error;
					break;
			}

			newStatus.EncoderRate = currEvent.Status.EncoderRate;

			newStatus.PagesPrinted = currEvent.Status.PagesPrinted;

			// Encoder rate and page count are part of the comparison. A report that changes only
			// the page count still replaces m_currentStatus.
			if (m_currentStatus.Equals(newStatus) == false)
			{
				bool connected = false;
				// A change seen while the controller was NotConnected is treated as the first
				// report of a new connection.
				if (m_currentStatus.State == ControllerState.NotConnected)
				{
					connected = true;
				}

				// The mismatch counter is not reported by the imager, so it is carried over from
				// the old status instead of being reset.
				newStatus.EncoderMismatchCounter = m_currentStatus.EncoderMismatchCounter;
				
				m_currentStatus = newStatus;

				if (connected)
				{
					InitializeImagerOnConnection(newStatus.State);

					EventManager.FireEvent(this.Configuration.Guid, new ConnectedEvent(this.Configuration.Guid));
				}
			}
			// Fired on every report, changed or not, so listeners always refresh.
			EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());

			m_previousImagerStatus.CopyStatus(currEvent.Status);
		}

		/// <summary>
		/// Imagers whose protocol major revision is at least the value shown get the configured
		/// port settings. Older ones get a default PortConfiguration_0.
		/// </summary>
		private void SendCommunicationsConfiguration()
		{
			if (m_powerUpMsg.ProtocolRevMajor >= 0xDF)
			{
				m_imager.SendCommunicationsConfiguration(m_configuration.CommunicationConfig.PortConfiguration);
			}
			else
			{
				PortConfiguration_0 portConfig0 = new PortConfiguration_0();
				m_imager.SendCommunicationsConfiguration(portConfig0);
			}
		}

		/// <summary>
		/// Requests IO states with the first-reply flag set, so the reply becomes the input
		/// baseline. Only an Idle imager receives communications config, the real-time clock and a
		/// pen-ID request. It also gets a SendHardwareConfigurationEvent addressed to this
		/// controller, which OnSendHardwareConfiguration picks up to send logging and hardware
		/// configuration.
		/// </summary>
		private void InitializeImagerOnConnection(ControllerState state)
		{
			m_firstIoStates = true;
			SendIoStatesRequest();

			switch (state)
			{
				case ControllerState.Idle:
					SendCommunicationsConfiguration();
					SubsribeToInputChangeEvents();
					SetJetEngineTime();

					// Issue a get pen ids request to the imager.
					SendGetPenIds();
					EventManager.FireEvent(Guid.Empty, new SendHardwareConfigurationEvent(this.Configuration.Guid));
					break;
			}
		}

		/// <summary>
		/// Compares the new report with m_previousImagerStatus, which OnImagerStatus updates only
		/// after this returns. It fires ErrorEvents for firmware codes, bulk ink, pen tests, pen
		/// drivers, ink levels and cartridge misreads. Conditions that persist are re-raised on
		/// every report, and a transition back to good is raised with autoClear true so the error
		/// manager can clear it.
		/// </summary>
		private void CheckforErrorsAndWarnings(ImagerStatus newImagerStatus)
		{
			ImagerStatus oldImagerStatus = m_previousImagerStatus;

			// A nonzero code fires on every report. A change to zero fires once with autoClear
			// set. For example, previous 5 then new 0 gives one event with code 0 and autoClear
			// true; a later 0 then 0 gives none. Code 24 is never reported, here or in
			// OnImagerError.
			if ((newImagerStatus.ErrorCode > 0) || (newImagerStatus.ErrorCode != oldImagerStatus.ErrorCode))
			{
				if (newImagerStatus.ErrorCode != 24)
				{
					bool autoClear = (newImagerStatus.ErrorCode == 0) ? true : false;
					EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, newImagerStatus.ErrorCode, ErrorType.Error, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, autoClear));
				}
			}
			if ((newImagerStatus.WarningCode > 0) || (newImagerStatus.WarningCode != oldImagerStatus.WarningCode))
			{
				bool autoClear = (newImagerStatus.WarningCode == 0) ? true : false;
				EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_WARNING_CODE, newImagerStatus.WarningCode, ErrorType.Warning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, autoClear));
			}

			//Bulk Empty Error
			if (m_configuration.EnableBulkInkEmptyAlarm)
			{
				bool oldBulkEmpty = oldImagerStatus.IsBulkInkEmpty();
				bool newBulkEmpty = newImagerStatus.IsBulkInkEmpty();
				// Null means "no decision". Enable true raises the bulk warning. Disable true
				// raises the bulk error. Both false clear the warning and the error.
				bool? enableBulkInkError = null;
				bool? disableBulkInkError = null;

				// Becoming empty resets the tracked volumes and, if a powered bulk pen exists,
				// requests the warning. Becoming not empty resets the volumes and clears both
				// alarms. Staying empty only re-requests the warning.
				if (newBulkEmpty || oldBulkEmpty != newBulkEmpty)
				{
					if (newBulkEmpty && BulkPenExists())
					{
						enableBulkInkError = true;
					}

					if (newBulkEmpty && oldBulkEmpty != newBulkEmpty)
					{
						m_printMonitor.ResetBulkEmptyVolumes();
					}
					else if (newBulkEmpty == false && oldBulkEmpty != newBulkEmpty)
					{
						m_printMonitor.ResetBulkEmptyVolumes();
						enableBulkInkError = false;
						disableBulkInkError = false;
					}
				}
				
				// While bulk is empty, the pixels each pen printed since the previous report are
				// converted to volume and accumulated in the print monitor. Pens with no ID
				// contribute 0.0 so list positions stay aligned with pen indexes.
				if (m_configuration.GlobalPenConfig.InkTracking.MonitorInkOnBulkEmpty && newBulkEmpty)
				{
					double pixelSize = ((double)m_configuration.GlobalPenConfig.InkTracking.PixelSize) / 1e12; //mililiters
					List<double> bulkInkUsed = new List<double>();
					for (int bulkPenIndex = 0; bulkPenIndex < newImagerStatus.PenStatusList.Count; bulkPenIndex++)
					{
						if (this.Configuration.PenIds.IsEmpty(this.Configuration.PenConfigs[bulkPenIndex].PenLetter))
						{
							bulkInkUsed.Add(0.0);
							continue;
						}
						// Absolute difference of the two counters. This avoids an unsigned wrap if
						// the count drops, for example after a reset: old 1000 and new 400 gives
						// 600, not a huge number.
						ulong pixelsUsed = (newImagerStatus.PenStatusList[bulkPenIndex].PixelsPrinted > oldImagerStatus.PenStatusList[bulkPenIndex].PixelsPrinted) ? newImagerStatus.PenStatusList[bulkPenIndex].PixelsPrinted - oldImagerStatus.PenStatusList[bulkPenIndex].PixelsPrinted : oldImagerStatus.PenStatusList[bulkPenIndex].PixelsPrinted - newImagerStatus.PenStatusList[bulkPenIndex].PixelsPrinted;
						bulkInkUsed.Add(pixelSize * pixelsUsed * 1000.0);
					}
					if (bulkInkUsed != null)
					{
						m_printMonitor.AddInkUsed(bulkInkUsed);
						// Once any pen's accumulated usage passes 20.0, the warning request is
						// dropped. The hard error is requested instead if a powered bulk pen
						// exists.
						if (m_printMonitor.MostInkUsed() > 20.0)
						{
                            enableBulkInkError = false;
                            if (BulkPenExists())
                            {
                                disableBulkInkError = true;
                            }
						}
					}
				}

				// Disable true logs and raises the non-auto-clearing bulk error, and clears the
				// warning. Disable false with enable false clears both. With no disable decision,
				// only enable true raises the warning. Enable false without a disable decision,
				// for example over the limit with no bulk pen, fires nothing.
				if (disableBulkInkError != null)
				{
					if (disableBulkInkError == true)
					{
						Logger.AddLog(LogType.Error, this.Configuration.LineConfig.ShortName, String.Format("Bulk Ink Empty Error. One of the pens used {0} ml of ink", m_printMonitor.MostInkUsed()));
                        EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
                    }
                    else if(enableBulkInkError != null && enableBulkInkError==false)
                    {
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
                    }
				}
                else if (enableBulkInkError != null && enableBulkInkError==true)
                {
					Logger.AddLog(LogType.Warning, this.Configuration.LineConfig.ShortName, "Bulk Ink Empty Warning.");
                    EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
                }
            }

			// Check the pens for low ink/test failure/driver not responding errors.
			for (int i = 0; (i < oldImagerStatus.PenStatusList.Count) && (i < newImagerStatus.PenStatusList.Count); i++)
			{
				// Status index maps to pen letter by offset from 'A': index 0 is pen A, index 2 is
				// pen C. Pens without a config or with power disabled raise no pen events.
				PenLetter penLetter = (PenLetter)('A' + i);
				PenConfig penConfig = m_configuration.GetPenConfig(penLetter);

				if (penConfig == null)
				{
					continue;
				}

				if (!penConfig.PowerEnable)
				{
					continue;
				}

				ImagerStatus.PenStatus oldPenStatus = oldImagerStatus.PenStatusList[i];
				ImagerStatus.PenStatus newPenStatus = newImagerStatus.PenStatusList[i];
				InkTracking inkTracking = m_configuration.LineConfig.GlobalPenConfig.InkTracking;

				// Outside printing, with a passing pen test and tracking on, pixel counts are
				// checked against the configured thresholds for the pen's supply type. At most one
				// flag is set per report, because the low check is an else-branch of the empty
				// check.
				if ((newImagerStatus.State != ImagerState.Printing) && (newPenStatus.TestStatusOK) && (inkTracking.Enable))
				{
					ulong warningLimit = inkTracking.GetWarningThresholdInPixels(penConfig.InkSupplyType);
					ulong errorLimit = inkTracking.GetErrorThresholdInPixels(penConfig.InkSupplyType);
					if ((!newPenStatus.InkLevelEmpty) && (newPenStatus.PixelsPrinted >= errorLimit))
					{
						newPenStatus.InkLevelEmpty = true;
					}
					else if ((!newPenStatus.InkLevelLow) && (newPenStatus.PixelsPrinted >= warningLimit))
					{
						newPenStatus.InkLevelLow = true;
					}
				}

				String errorSource = String.Format("{0}.Pen{1}", m_configuration.ShortNameWithLine, penLetter.ToString());

				// Runs when the test result changed or is failing. A change in good nozzles, or
				// zero good nozzles, drives the pen-test error, which auto-clears when any nozzle
				// is good. The error is raised only if pen-test errors are not disabled, but a
				// clearing event is always sent. Otherwise the warning is raised unless warnings
				// are disabled, and cleared when the test passes.
				if ((oldPenStatus.TestStatusOK != newPenStatus.TestStatusOK) || (!newPenStatus.TestStatusOK))
				{
					if ((oldPenStatus.GoodNozzles != newPenStatus.GoodNozzles) || (newPenStatus.GoodNozzles == 0))
					{
						bool autoClear = (newPenStatus.GoodNozzles > 0) ? true : false;
						if(!TipsController.Current.Configuration.DisablePenTestErrors | autoClear )
							EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PEN_TEST_ERROR, ErrorType.Error, errorSource, m_configuration.LineConfig.Guid, autoClear));
                        if(newPenStatus.TestStatusOK)
                            EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PEN_TEST_WARNING, ErrorType.Warning, errorSource, m_configuration.LineConfig.Guid, true));
					}
                    else if(!TipsController.Current.Configuration.DisablePenTestWarnings || newPenStatus.TestStatusOK)
                        EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PEN_TEST_WARNING, ErrorType.Warning, errorSource, m_configuration.LineConfig.Guid, newPenStatus.TestStatusOK));
				}

				// Re-raised on every report while the driver is not responding; cleared once on
				// recovery.
				if ((oldPenStatus.DriverNotResponding != newPenStatus.DriverNotResponding) || (newPenStatus.DriverNotResponding == true))
				{
					EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PEN_DRIVER_ERROR, ErrorType.Error, errorSource, m_configuration.LineConfig.Guid, !(newPenStatus.DriverNotResponding)));
				}

				if (inkTracking.Enable)
				{
					if ((oldPenStatus.InkLevelLow != newPenStatus.InkLevelLow) || (newPenStatus.InkLevelLow == true))
					{
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PEN_STALL_INK_LOW_WARNING, ErrorType.InkWarning, errorSource, m_configuration.LineConfig.Guid, !(newPenStatus.InkLevelLow)));
					}

					if ((oldPenStatus.InkLevelEmpty != newPenStatus.InkLevelEmpty) || (newPenStatus.InkLevelEmpty == true))
					{
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PEN_STALL_INK_EMPTY_ERROR, ErrorType.InkError, errorSource, m_configuration.LineConfig.Guid, !(newPenStatus.InkLevelEmpty)));
					}
				}

				if (TipsController.Current.Configuration.StopOnPenIdMisread)
				{
					// An empty stall never clears the misread error. Otherwise a changed nozzle
					// count, or fewer than 286 good nozzles (the same 300 − 14 cutoff used by
					// VerifyValidPenIds), clears only at exactly 300. For example, an unchanged
					// 290 leaves autoClear true, a changed 290 makes it false, and 280 makes it
					// false. The event is sent for every checked pen on every report.
					bool autoClear = true;
					if (IsPenStallEmpty(penConfig))
					{
						autoClear = false;
					}
					else
					{
						// A stall that is not empty clears the error only when all 300 nozzles report good.
						if (oldPenStatus.GoodNozzles != newPenStatus.GoodNozzles || newPenStatus.GoodNozzles < 286)
						{
							autoClear = (newPenStatus.GoodNozzles == 300);
						}
					}
					
					EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.CARTRIDGE_ID_MISREAD, ErrorType.Error, errorSource, m_configuration.LineConfig.Guid, autoClear));
				}
			}
		}

		/// <summary>
		/// The reply arrives as ImagerPrintJobsListEvent and is republished by
		/// OnImagerPrintJobsList.
		/// </summary>
		public void SendListPrintJobs()
		{
			m_imager.SendListPrintJobs();
		}

		public void SendGetPenIds()
		{
			// Pen IDs are requested only when the controller is Idle; in any other state the call
			// does nothing.
			if (m_currentStatus.State == ControllerState.Idle)
			{
				Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, "Sending GET_PEN_IDS");

				m_imager.SendGetPenIds();
			}
		}

		/// <summary>
		/// Copies each entry's file name, size and job name into a PrintJobsListEvent on this
		/// controller's Guid. An empty list still fires the event.
		/// </summary>
		private void OnImagerPrintJobsList(Object eventData)
		{
			Imager.ImagerPrintJobsListEvent currEvent = (Imager.ImagerPrintJobsListEvent)eventData;

			List<PrintJobsListEvent.PrintJobInfo> printJobsInfo = new List<PrintJobsListEvent.PrintJobInfo>();

			foreach (V4Messages.PrintJobsList.PrintJobId currPrintJob in currEvent.PrintJobs)
			{
				printJobsInfo.Add(new PrintJobsListEvent.PrintJobInfo(currPrintJob.fileName, currPrintJob.fileSize, currPrintJob.printJobName));
			}

			EventManager.FireEvent(this.Configuration.Guid, new PrintJobsListEvent(printJobsInfo));
		}

		/// <summary>
		/// Clears readiness and drops the imager link. Outside a firmware update it also marks the
		/// controller NotConnected, raises the disconnect warning and wakes the connect thread to
		/// start retrying. During an update, OnFirmwareUpdateDone or UpdateFirmwareIfRequired does
		/// the reconnect instead.
		/// </summary>
		private void OnImagerDisconnected(Object eventData)
		{
			Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, "Disconnected");

			m_readyToPrint = false;

			m_imager.Disconnect();
			if (m_currentStatus.State != ControllerState.UpdatingFW)
			{
				m_currentStatus.State = ControllerState.NotConnected;
				EventManager.FireEvent(m_configuration.Guid, new UpdateStatusEvent());

				EventManager.FireEvent(m_configuration.Guid, new ErrorEvent(ErrorAndWarningCodes.JET_ENGINE_DISCONNECT, ErrorType.Warning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));

				m_connectEvent.Set();
			}
		}

		/// <summary>
		/// Sends one pen configuration per configured pen, then the stitching table, then the
		/// imager configuration (encoder, sensor, IO, events and system type), then the ink
		/// database, then the image-preview setting. The stitching step also updates each pen's
		/// first image pixel as a side effect.
		/// </summary>
		private void SendHardwareConfiguration(bool sendSaveConfigData)
		{
			EncoderConfig encoder = m_configuration.Encoder;
			SensorConfig sensor = m_configuration.Sensor;
			GlobalPenConfig globalPenConfig = m_configuration.LineConfig.GlobalPenConfig;

			int penCount = 0;
			foreach (PenConfig pen in m_configuration.PenConfigs)
			{
				bool isIncjet = m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter);
				SetPenConfiguration penConfigMsg = new SetPenConfiguration();

				penConfigMsg.penId = (byte)pen.PenLetter;

				ulong warnThreshInPixels = globalPenConfig.InkTracking.GetWarningThresholdInPixels(pen.InkSupplyType);
				// The 64-bit pixel threshold travels as two 32-bit halves: 0x100000005 becomes H =
				// 1 and L = 5. The error threshold below is split the same way.
				penConfigMsg.warningThreshold_H = (uint)(warnThreshInPixels >> 32);
				penConfigMsg.warningThreshold_L = (uint)warnThreshInPixels;

				ulong emptyThreshInPixels = globalPenConfig.InkTracking.GetErrorThresholdInPixels(pen.InkSupplyType);
				penConfigMsg.errorThreshold_H = (uint)(emptyThreshInPixels >> 32);
				penConfigMsg.errorThreshold_L = (uint)emptyThreshInPixels;

				penConfigMsg.autoReset = globalPenConfig.InkTracking.AutoReset;
				penConfigMsg.autoCal = pen.AutoCal;
				penConfigMsg.powerEnable = pen.PowerEnable;
				penConfigMsg.purgeEnable = pen.PurgeEnable;
				penConfigMsg.sparseSpitEnable = pen.SparseSpitEnable;
				penConfigMsg.pixelCountEnable = pen.PixelCounterEnable;
				
				if (isIncjet)
				{
					penConfigMsg.trackInk = globalPenConfig.InkTracking.Enable;
					penConfigMsg.warmingPulseEnable = pen.WarmingPulseEnable;
				}
				else
				{
					penConfigMsg.trackInk = false;
					penConfigMsg.warmingPulseEnable = false;
				}

				InkType inkType = PenToInkType(pen);

				// Rounds to the nearest step above the 5.0 base. A drive voltage of 10.6 gives 5.6
				// / 0.2 = 28, plus 0.5 truncated, so 28.
				penConfigMsg.regulatorTrim = (uint)(((inkType.DriveVoltage - 5.0) / 0.2f) + 0.5); // 0.2V steps

				// A warming temperature of 35 becomes 175.
				penConfigMsg.temperatureA2DThreshold = 5u * inkType.WarmingTemperature; // 5C = 0.01V

				// Converts the fire pulse length, multiplied by 1e-6, into 46.875e-9 ticks,
				// truncated, then minus one. A length of 1.9 gives 40.53, so 40, so 39.
				penConfigMsg.firePulseLength = (uint)((double)inkType.FirePulseLength * System.Math.Pow(10, -6) / (46.875 * System.Math.Pow(10, -9))) - 1u;

				// A warming pulse length of 750 gives 750 / 46.875 = 16, minus one, so 15.
				penConfigMsg.warmingPulseLength = (uint)(inkType.WarmingPulseLength / 46.875) - 1u;

				// This assignment is the value that reaches the message. It replaces the setting
				// chosen in the cartridge branch above with the ink type's pulse-warming setting.
				penConfigMsg.warmingPulseEnable = (inkType.EnablePulseWarming == PulseWarmEnum.pulseWarmEnable);

				// A firePulseLength of 39 gives 10. Values of 29 or less give 0, so the unsigned
				// subtraction cannot go below zero.
				penConfigMsg.subFireInterval = (uint)((penConfigMsg.firePulseLength > 29) ? (penConfigMsg.firePulseLength - 29) : 0);
				
				penConfigMsg.encoderSubTick = 0;
				
				// Distance times encoder DPI times 2, plus 0.5, divided by (ResolutionSelect + 1),
				// truncated, then the alignment adjustment is added. For example, distance 1.0,
				// DPI 300 and ResolutionSelect 1 give 600.5 / 2 = 300.25, so 300 plus the
				// adjustment.
				penConfigMsg.sensorTriggerOffset = (uint)(((pen.DistanceFromSensor * (double)encoder.Dpi * 2.0) + 0.5) / (sensor.ResolutionSelect + 1)) + (uint)pen.AlignmentAdjustment;
				if (penConfigMsg.sensorTriggerOffset == 0)
				{
					penConfigMsg.sensorTriggerOffset = 1;    // Must be at least one
				}
                penConfigMsg.printMode = 0;

				// The pen's own direction applies only for right-to-left conveyors; otherwise it
				// is inverted. SendGenerateStitchingTable applies the same rule.
				if (m_configuration.LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft)
				{
					penConfigMsg.printDirection = pen.PrintDirection;
				}
				else
				{
					penConfigMsg.printDirection = !pen.PrintDirection;
				}

				penConfigMsg.columnOffset = (pen.PenLetter == PenLetter.A) ? (uint)4 : (uint)0;

				penConfigMsg.powerUpDelay = (uint)((globalPenConfig.PowerUpDelay) ? 5 : 0); // seconds

				penConfigMsg.penVoltageReprogram = pen.EnableAutomaticPenVoltageReprogramming ? (byte)1 : (byte)0;

				m_imager.SendPenConfiguration(penConfigMsg);
				penCount++;
			}

			// Must come after the pen loop above and before the imager configuration below. It
			// recomputes every pen's FirstImagePixel and FirstImageSubPixel before building the
			// table.
			SendGenerateStitchingTable();

			ImagerConfigurationTips tipsConfigMsg = new ImagerConfigurationTips();
			BuildEncoderConfig(ref tipsConfigMsg, encoder);
			BuildSensorConfig(ref tipsConfigMsg, sensor);
			BuildIOConfig(ref tipsConfigMsg);
			tipsConfigMsg.earlyPageTermination = sensor.TrackPageSize;
			tipsConfigMsg.autoCenterEnable = sensor.AutoCenter;
			tipsConfigMsg.synchClockToHost = false;

			// Several engine types share system type 1. MC and AC imagers get 2 and 3, and any
			// other value gets 0.
			switch ((JetHW)m_configuration.JetEngineType)
			{
				case JetHW.PrintController:
				case JetHW.SatelliteController:
				case JetHW.OEM:
				case JetHW.HP_LowProfile:
				case JetHW.HP_Core2:
				case JetHW.HP_Core1:
					tipsConfigMsg.systemType = (byte)1;
					break;

				case JetHW.MC_Imager:
					tipsConfigMsg.systemType = (byte)2;
					break;

				case JetHW.AC_Imager:
					tipsConfigMsg.systemType = (byte)3;
					break;

				default:
					tipsConfigMsg.systemType = (byte)0;
					break;
			}
			BuildEventConfig(ref tipsConfigMsg, m_configuration.IOEventsConfig);
			m_imager.SendImagerConfigurationTips(tipsConfigMsg);

			StringVersion dbRev;
			StringVersion.TryParse(InkTypes.Current.Revision, out dbRev);
			Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, String.Format("Attempting to Upload Ink Database {0} to {1}", dbRev, m_configuration.IPAddress));
			// When the first pen uses custom drive parameters, a generated default ink table is
			// sent instead of the stored ink-type contents. That pen's drive values were already
			// sent with its pen configuration.
			if (m_configuration.PenConfigs.Count > 0 && m_configuration.PenConfigs[0].DriveParametersType == DriveParametersType.Custom)
			{
				m_imager.SendLoadInkDatabase(InkTypes.Current.GenerateDefaultInkTypes4());
			}
			else
			{
				m_imager.SendLoadInkDatabase(InkTypes.Current.ReadContents());
			}

			m_imager.SendImagePreview(TipsController.Current.Configuration.EnableImagePreview);
		}

		/// <summary>
		/// Fills the message's input and output event slots from the configured IO events. Configs
		/// whose index has no slot in the message are skipped. Input slot 2's first low-to-high
		/// action is preset to ShutDownSystem. A configured input 2 overwrites that preset: an
		/// enabled one writes its own leading-edge list from slot 0, and a disabled one resets
		/// every slot to NoAction.
		/// </summary>
		private void BuildEventConfig(ref ImagerConfigurationTips imagerConfigTips, IOEventsConfig iOEventsConfig)
		{
			//Set shutdown on voltage out of range
			imagerConfigTips.inputEvtCfgs[2].low_high_action[0] = (byte)InputEventConfig.InputAction.ShutDownSystem;

			// Input Action Configuration
			foreach (InputEventConfig inputEventConfig in iOEventsConfig.InputEventConfigs.Values)
			{
				if (inputEventConfig.InputIndex >= imagerConfigTips.inputEvtCfgs.Count) 
					continue; //don't send updates for any inputs not available on the BSR 

				// With the OEM solo setting, configured input 3 is not sent. Configured input 4 is
				// written into slot 3 instead.
				if (OemSettings.Current.GarvarenSolo && inputEventConfig.InputIndex == 3) 
					continue; //main engine on solo; don't send updates to input #3, but do send updates to sensor input which is 4 on console #1.

				int listIndex = (OemSettings.Current.GarvarenSolo && inputEventConfig.InputIndex == 4) ? 3 : inputEventConfig.InputIndex; //use sensor input

				// Enabled inputs write only as many slots as there are configured actions,
				// starting at 0. Disabled inputs set every leading and trailing slot to NoAction.
				if (inputEventConfig.Enable)
				{
					int inputActionIndex = 0;
					foreach (InputEventConfig.InputAction action in inputEventConfig.LeadingEdgeActions)
					{
						imagerConfigTips.inputEvtCfgs[listIndex].low_high_action[inputActionIndex] = (byte)action;
						inputActionIndex++;
					}

					inputActionIndex = 0;
					foreach (InputEventConfig.InputAction action in inputEventConfig.TrailingEdgeActions)
					{
						imagerConfigTips.inputEvtCfgs[listIndex].high_low_action[inputActionIndex] = (byte)action;
						inputActionIndex++;
					}
				}
				else
				{
					for (int i = 0; i < imagerConfigTips.inputEvtCfgs[listIndex].low_high_action.Length; i++)
					{
						imagerConfigTips.inputEvtCfgs[listIndex].low_high_action[i] = (byte)InputEventConfig.InputAction.NoAction;
					}

					for (int i = 0; i < imagerConfigTips.inputEvtCfgs[listIndex].high_low_action.Length; i++)
					{
						imagerConfigTips.inputEvtCfgs[listIndex].high_low_action[i] = (byte)InputEventConfig.InputAction.NoAction;
					}
				}
			}

			// Output Configuration
			foreach (OutputEventConfig outputEventConfig in iOEventsConfig.OutputEventConfigs.Values)
			{
				if (outputEventConfig.OutputIndex >= imagerConfigTips.outputEvtCfgs.Count) 
					continue; //don't send updates for any outputs not available on the BSR 

				// A disabled output is sent as NoAction. An enabled one sends its action and, when
				// pulsed, also fills the pulse slot with the same index using the delay and pulse
				// durations and multipliers computed by CalculatePulseOutputParameters.
				if (outputEventConfig.Enable)
				{
					imagerConfigTips.outputEvtCfgs[outputEventConfig.OutputIndex].output_event = (byte)outputEventConfig.Action;

					if (outputEventConfig.Pulse)
					{
						imagerConfigTips.outputEvtCfgs[outputEventConfig.OutputIndex].pulse = 1;

						uint delayDurationInMicroSeconds;
						byte  delayDurationMultiplier;
						uint pulseDurationInMicroSeconds;
						byte pulseDurationMultiplier;
						outputEventConfig.CalculatePulseOutputParameters(out delayDurationInMicroSeconds, out delayDurationMultiplier,
															out pulseDurationInMicroSeconds, out pulseDurationMultiplier);

						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].ucOutputAssign    = (byte)outputEventConfig.OutputIndex;
						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].ucDelayMode       = (byte)outputEventConfig.DelayUnit;
						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].ucDelayMultiplier = delayDurationMultiplier;
						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].uliDelayDuration  = delayDurationInMicroSeconds;
						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].ucPulseMode       = (byte)outputEventConfig.PulseUnit;
						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].ucPulseMultiplier = pulseDurationMultiplier;
						imagerConfigTips.outputPulseCfgs[outputEventConfig.OutputIndex].uliPulseDuration  = pulseDurationInMicroSeconds;
					}
					else
					{
						imagerConfigTips.outputEvtCfgs[outputEventConfig.OutputIndex].pulse = 0;
					}
				}
				else
				{
					imagerConfigTips.outputEvtCfgs[outputEventConfig.OutputIndex].output_event = (byte)OutputEventConfig.OutputAction.NoAction;
				}
			}
		}

		/// <summary>
		/// Reads debounce entries 0 through 5 in order, so InputsDebounceSelect must hold at least
		/// six values. The relay flags read here are the ones OnStackLightControl updates for
		/// outputs 1 and 2.
		/// </summary>
		private void BuildIOConfig(ref ImagerConfigurationTips imagerConfigTips)
		{
			int inputDebounceIndex = 0;
			imagerConfigTips.ioConfig.input_0_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputDebounceIndex++];
			imagerConfigTips.ioConfig.input_1_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputDebounceIndex++];
			imagerConfigTips.ioConfig.input_2_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputDebounceIndex++];
			imagerConfigTips.ioConfig.input_3_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputDebounceIndex++];
			imagerConfigTips.ioConfig.input_4_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputDebounceIndex++];
			imagerConfigTips.ioConfig.input_5_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputDebounceIndex++];

			imagerConfigTips.ioConfig.output_1_RelayEnable = m_configuration.IOConfig.Output1RelayEnable;
			imagerConfigTips.ioConfig.output_2_RelayEnable = m_configuration.IOConfig.Output2RelayEnable;
			imagerConfigTips.ioConfig.sparseSpitIncrement = (byte)m_configuration.LineConfig.GlobalPenConfig.SparseSpitIncrement;
			imagerConfigTips.ioConfig.lockout = 0;
			imagerConfigTips.ioConfig.hardwareDebugBits = 0;
			imagerConfigTips.ioConfig.externalIO = (byte)m_configuration.IOConfig.ExternalIO;
		}

		/// <summary>
		/// Controllers numbered above 1 without independent encoder and sensor, and sensors
		/// configured for daisy chain, take the sensor from the data link. In that case the invert
		/// and edge options are forced off. Otherwise the configured input, polarity and edge are
		/// used.
		/// </summary>
		private void BuildSensorConfig(ref ImagerConfigurationTips imagerConfigTips, SensorConfig sensor)
		{
			imagerConfigTips.sensorConfig.resolutionSelect = (byte)sensor.ResolutionSelect;

			// If this is an GARVAREN or if this job AC/MC is using an ethernet encoder,
			// put the sensor on the data link.
			if ((TipsController.Current.Configuration.IndependentEncoderAndSensor == false && m_configuration.Number > 1) ||
				(sensor.InputSelect == SensorConfig.SensorInput.DaisyChain))
			{
				imagerConfigTips.sensorConfig.inputInvert = false;
				imagerConfigTips.sensorConfig.leadingEdgeSelect = false;
				imagerConfigTips.sensorConfig.sensorInputSelect = (byte)SensorConfig.SensorInput.DaisyChain;
			}
			else
			{
				imagerConfigTips.sensorConfig.inputInvert = sensor.DarkON;
				imagerConfigTips.sensorConfig.leadingEdgeSelect = sensor.TriggerOnTrailingEdge;
				imagerConfigTips.sensorConfig.sensorInputSelect = (byte)sensor.InputSelect;
			}

			imagerConfigTips.sensorConfig.sensorFreeRunLoopCount = sensor.FreeRunLoopCount;
		}

		/// <summary>
		/// The resample fields start at 0, so only the resampling and sensor-to-sensor cases change
		/// them. Daisy-chained encoders, chosen by the same rule as the sensor, are always sent as
		/// one channel on the data-link input.
		/// </summary>
		private void BuildEncoderConfig(ref ImagerConfigurationTips imagerConfigTips, EncoderConfig encoder)
		{
			imagerConfigTips.encoderConfig.encoderDPI = (ushort)encoder.Dpi;
			imagerConfigTips.encoderConfig.encoder_B_InputSelect = (byte)encoder.BInputSelect;
			imagerConfigTips.encoderConfig.encoderFreeRunDivider = encoder.FreeRunDivider;
			imagerConfigTips.encoderResampleModeSelect = (byte)0;
			imagerConfigTips.encoderResampleMode = (byte)0;
			
			// If this is not an GARVAREN line or if it's a job AC/MC, put the encoder on the data link
			if (((TipsController.Current.Configuration.IndependentEncoderAndSensor == false) && (m_configuration.Number > 1)) ||
				(encoder.ModeSelect == EncoderConfig.Mode.DaisyChain))
			{
				imagerConfigTips.encoderConfig.encoder_A_InputSelect = (byte)EncoderConfig.EncoderInput.DaisyChain;
				imagerConfigTips.encoderConfig.modeSelect = (byte)EncoderConfig.Mode.OneChannel;
			}
			else
			{
				imagerConfigTips.encoderConfig.encoder_A_InputSelect = (byte)encoder.AInputSelect;
				imagerConfigTips.encoderConfig.modeSelect = (byte)encoder.ModeSelect;
				switch (encoder.ModeSelect)
				{
					case EncoderConfig.Mode.OneChannel:
						if (encoder.EnableResample)
						{
							// Resampling a single encoder seems to double the time to position results.
							imagerConfigTips.encoderResampleModeSelect = 1;
							imagerConfigTips.encoderResampleMode = 0;
							// The divider becomes the resample/encoder DPI ratio times 8192.
							// ResampleDpi 600 over Dpi 300 gives 16384.
							imagerConfigTips.encoderConfig.encoderFreeRunDivider = (uint)(((double)encoder.ResampleDpi / (double)encoder.Dpi) * 8192.0);
						}
						break;

					case EncoderConfig.Mode.TwoChannel:
						// When the inputs are reversed, A and B are swapped in the message after
						// both were first set from the config.
						if (encoder.EnableIputsReversed)
						{
							imagerConfigTips.encoderConfig.encoder_A_InputSelect = (byte)encoder.BInputSelect;
							imagerConfigTips.encoderConfig.encoder_B_InputSelect = (byte)encoder.AInputSelect;
						}
						if (encoder.EnableResample)
						{
							// Resampling a single encoder seems to double the time to position results.
							imagerConfigTips.encoderResampleModeSelect = 1;
							imagerConfigTips.encoderResampleMode = 0;
							imagerConfigTips.encoderConfig.encoderFreeRunDivider = (uint)(((double)encoder.ResampleDpi / (double)encoder.Dpi) * 8192.0);
						}
						break;

					case EncoderConfig.Mode.SensorSensor:
						imagerConfigTips.encoderConfig.modeSelect = (byte)EncoderConfig.Mode.TwoChannel;
						imagerConfigTips.encoderConfig.encoder_B_InputSelect = (byte)EncoderConfig.EncoderInput.Sensor2;
						// Sensor-to-sensor mode is sent as two-channel with B on the second
						// sensor. The divider is 2097152 / DPI / sensor distance: DPI 300 and
						// distance 2 give 6990.5 / 2 = 3495.25, so 3495.
						imagerConfigTips.encoderConfig.encoderFreeRunDivider = (uint)(2097152.0 / encoder.Dpi / encoder.DistanceBetweenSensors);
						imagerConfigTips.encoderResampleModeSelect = 1;
						imagerConfigTips.encoderResampleMode = (byte)1;
						break;

					case EncoderConfig.Mode.AutoEncoder:
						// Auto-encoder mode is sent to the imager as one-channel.
						imagerConfigTips.encoderConfig.modeSelect = (byte)EncoderConfig.Mode.OneChannel;
						break;
				}
			}
		}

		/// <summary>
		/// Stores the power-up message that backs the firmware, protocol, database and board
		/// getters. If automatic updates are on and an image for this hardware type differs in
		/// version, it fires FirmwareUpgradeEvent with both versions for a listener to act on.
		/// Otherwise it refreshes the stack light through OnUpdateFirmwareNotRequired.
		/// </summary>
		private void OnImagerPowerUp(Object eventData)
		{
			Imager.PowerUpEvent powerUpEvent = (Imager.PowerUpEvent)eventData;

			m_powerUpMsg = powerUpEvent.PowerUpMsg;

			Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, String.Format("PowerUp, Firmware Version: {0}", FirmwareVersion));

			JetEngineHardwareType hardwareType = this.Configuration.ExtractHardwareType(FirmwareVersion);
			bool updateFW = false;
			FirmwareImage fwImage = null;

			if (TipsController.Current.Configuration.AutomaticFirmwareUpdate)
			{
				fwImage = TipsController.Current.GetFirmwareImage(hardwareType);
				if ((fwImage != null) && (this.FirmwareVersion != fwImage.Version))
				{
					updateFW = true;
				}
			}

			if (updateFW && fwImage != null)
			{
				EventManager.FireEvent(this.Configuration.Guid, new FirmwareUpgradeEvent() { PrintController = this, PrinterFirmwareVersion = this.FirmwareVersion, DirectorFirmwareVersion = fwImage.Version });
			}
			else
			{
				OnUpdateFirmwareNotRequired();
			}
		}
		private void UpdateInkDatabase(PowerUpMsg powerUpMsg)
		{
			int updateMask = 1;
			StringVersion dbRev;
			StringVersion.TryParse(InkTypes.Current.Revision, out dbRev);

			// Send the Factory or User set Ink Types to the printer
			if (updateMask != 0)
			{
				// Sends the stored ink-type contents under the same instance lock as the other
				// command paths.
				lock (this)
				{
					Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, String.Format("Attempting to Upload Ink Database {0} to {1}", dbRev, m_configuration.IPAddress));
					m_imager.SendLoadInkDatabase(InkTypes.Current.ReadContents());

				}
			}
		}

		/// <summary>
		/// Starts an update only when a power-up message has reported a nonzero version, an image
		/// exists for the hardware type, the versions differ, and no update is already running. It
		/// drops the connection first, then hands the image to a firmware loader addressed by the
		/// imager's IP address.
		/// </summary>
		public void UpdateFirmwareIfRequired()
		{
			if (TipsController.Current.Configuration.AutomaticFirmwareUpdate)
			{
				JetEngineHardwareType hwType = m_configuration.GetHardwareType();
				FirmwareImage fwImage = TipsController.Current.GetFirmwareImage(hwType);
				if ((this.FirmwareVersion > 0) && (fwImage != null) && (this.FirmwareVersion != fwImage.Version) && (m_currentStatus.State != ControllerState.UpdatingFW))
				{
					uint oldFWVersion = FirmwareVersion;
					byte boardType = this.BoardType;
					byte boardVersion = this.BoardVersion;

					// Killing connection
					m_imager.Disconnect();
					// A fresh PowerUpMsg makes the version and board getters report its defaults
					// until the next power-up. This is why the old version and board values are
					// saved just above, before they are lost.
					m_powerUpMsg = new PowerUpMsg();

					//Updating Interface
					m_currentStatus.State = ControllerState.UpdatingFW;
					// UpdatingFW makes OnImagerDisconnected skip its reconnect, and makes the
					// connect thread skip the logging request, until OnFirmwareUpdateDone resets
					// the state.
					EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());

					if (!fwImage.ImageReady)
						fwImage.LoadImageData();

					if (fwImage.ImageData != null)
					{
						Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, String.Format("Attempting to Update Firmware {0} to {1}. Hardware Type {2}. MACAddress {3}", fwImage.Version, m_configuration.IPAddress, hwType.ToString(), m_configuration.MACAddress.ToString()));

						// Call firmware loader
						m_firmwareLoader = new V4FirmwareLoader(fwImage, oldFWVersion, boardType, boardVersion);
						EventManager.Subscribe(m_firmwareLoader.Id, typeof(V4FirmwareLoader.FirmwareUpdateDoneEvent), this.Configuration.Guid, OnFirmwareUpdateDone);
						m_firmwareLoader.BeginFirmwareUpdate(m_configuration.IPAddress);

					}
					else
					{
						// Without image data no update happens. The state goes back to
						// NotConnected and the connect thread is woken to reconnect.
						m_currentStatus.State = ControllerState.NotConnected;
						EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());
						m_connectEvent.Set();
					}
				}
				else if (m_currentStatus.State != ControllerState.UpdatingFW && m_firmwareLoader != null)
				{
					// A loader left over from a finished update is unsubscribed and disposed once
					// no update is running and none is needed.
					EventManager.UnSubscribe(m_firmwareLoader.Id, typeof(V4FirmwareLoader.FirmwareUpdateDoneEvent), this.Configuration.Guid);
					m_firmwareLoader.Dispose();
					m_firmwareLoader = null;
				}
			}
		}

		private void OnFirmwareUpdateDone(Object eventData)
		{
			V4FirmwareLoader.FirmwareUpdateDoneEvent fwdEvent = (V4FirmwareLoader.FirmwareUpdateDoneEvent)eventData;
			if (fwdEvent.ErrorOccurred)
			{
				Logger.AddLog(LogType.Error, m_configuration.ShortNameWithLine, LorneZo.Properties.Resources.FirmwareUpdateErrorMessage, fwdEvent.ErrorMessage);
			}
			else
			{
				Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, String.Format("Successfully updated firmware to {0}", m_configuration.IPAddress));
			}

			// Give the device time to finish resetting before reconnecting.
			Thread.Sleep(15000);

			// Success or failure both lead here: NotConnected plus a connect request, so the
			// normal reconnect path picks up the new power-up message.
			m_currentStatus.State = ControllerState.NotConnected;
			EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());
			m_connectEvent.Set();
		}

		// Waiting for connection request
		private void ConnectThread()
		{
            m_connectThreadRunning = true;
			// Index 0 of the handle array is the kill event and index 1 the connect request. Once
			// a request arrives, reconnect stays true and later waits time out after 10 seconds,
			// so a failed connect is retried every 10 seconds. Any other index, such as a timeout,
			// leaves the flags as they were.
			WaitHandle[] handles = new WaitHandle[2];
			bool terminateThread = false;
			bool reconnect = false;

			handles[0] = m_killThreadEvent;
			handles[1] = m_connectEvent;

            try
            {
                while (!terminateThread)
                {
                    int index;
                    if (reconnect)
                    {
                        index = ThreadUtil.WaitAny(handles, 10000, false);
                    }
                    else
                    {
                        index = ThreadUtil.WaitAny(handles);
                    }

                    if (index == 0)
                    {
                        terminateThread = true;
                    }
                    else if (index == 1)
                    {
                        reconnect = true;
                    }

                    if ((!terminateThread) && (reconnect) && (m_configuration.IPAddress.ToString() != "0.0.0.0"))
                    {
                        if (m_imager.Connect(m_configuration.IPAddress, m_configuration.UseEmulator))
                        {
                            Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, "Connected");
                            reconnect = false;

                            if (m_currentStatus.State != ControllerState.UpdatingFW && m_configuration.EnableCommandLogging)
                            {
                                // Enable logging to the console and flash memory.
                                m_imager.SendLoggingRequest(ImagerLogLevels.All, ImagerLogLevels.None);
                            }

                            // A successful connect raises the disconnect warning with autoClear
                            // true, which clears the warning OnImagerDisconnected raised.
                            EventManager.FireEvent(m_configuration.Guid, new ErrorEvent(ErrorAndWarningCodes.JET_ENGINE_DISCONNECT, ErrorType.Warning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
                        }
                        else
                        {
                            m_currentStatus.State = ControllerState.NotConnected;
                            EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());
                        }
                    }
                }

            }
            catch (ThreadAbortException)
            {
                // Just kill the thread
            }
            finally
            {
                m_connectThreadRunning = false;
            }
		}

		/// <summary>
		/// The request is broadcast on Guid.Empty, so the handler acts only when the event names
		/// this controller or its line. It sets command logging to full or errors-only, then
		/// resends the hardware configuration.
		/// </summary>
		private void OnSendHardwareConfiguration(Object eventData)
		{
			SendHardwareConfigurationEvent currEvent = (SendHardwareConfigurationEvent)eventData;

			if ((currEvent.Id == m_configuration.Guid) || (currEvent.Id == m_configuration.LineConfig.Guid))
			{
				if (m_configuration.EnableCommandLogging)
				{
					// Enable logging to the console and flash memory.
					m_imager.SendLoggingRequest(ImagerLogLevels.All, ImagerLogLevels.None);
				}
				else
				{
					// Disable logging
					m_imager.SendLoggingRequest(ImagerLogLevels.ErrorMessages, ImagerLogLevels.None);
				}

				SendHardwareConfiguration(false);
			}
		}

		private void OnSystemTimeChanged(Object eventData)
		{
			SystemTimeChangedEvent currEvent = (SystemTimeChangedEvent)eventData;

			SetJetEngineTime();
		}

		private void SetJetEngineTime()
		{
			// The V4 engine expects seconds starting at midnight Jan 1st, 1970 (Epoch Time).
			DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// DateTime subtraction ignores Kind, so local DateTime.Now against the UTC epoch gives
			// seconds since 1970 in local wall-clock time. The seconds are truncated to uint.
			TimeSpan difference = DateTime.Now - epochTime;

			m_imager.SendSetRtc((uint)difference.TotalSeconds);
		}

		internal void PurgePens()
		{
			m_imager.SendTestPurge();
		}

		/// <summary>
		/// Each nonzero shift is sent once and then zeroed, so a repeated event does not shift the
		/// pen again. SendShiftPenOffsets does the same for callers that don't go through the
		/// event.
		/// </summary>
		private void OnAdjustPenOffset(Object eventData)
		{
			AdjustPenOffsetEvent currEvent = (AdjustPenOffsetEvent)eventData;

			if (currEvent.Id == m_configuration.Guid)
			{
				foreach (PenConfig penConfig in m_configuration.PenConfigs)
				{
					if (penConfig.ShiftSensorOffset != 0)
					{
						m_imager.SendShiftPenOffset(penConfig.GetPenStallId(), penConfig.ShiftSensorOffset);
						penConfig.ShiftSensorOffset = 0;
					}
				}
			}
		}

		/// <summary>
		/// Ignores other lines. If stack lights are enabled, the request is forwarded to the
		/// imager; alarm requests are gated by the alarm-on-errors and alarm-on-warnings settings,
		/// chosen by error type. Non-alarm requests are also mirrored onto enabled output channels
		/// by their configured action.
		/// </summary>
		private void OnStackLightControl(Object eventData)
		{
			StackLightControlEvent currEvent = (StackLightControlEvent)eventData;

			if (currEvent.LineId != m_configuration.LineConfig.Guid)
			{
				return;
			}

			if (m_configuration.EnableStackLight)
			{
				bool updateImager = true;
				if (currEvent.OutputSelect == StackLightOutput.ALARM)
				{
				    switch (currEvent.ErrorType)
				    {
				        case ErrorType.Error:
				        case ErrorType.InkError:
				            updateImager = m_configuration.EnableStackLightAlarmOnErrors;
				            break;
				        case ErrorType.Warning:
				        case ErrorType.InkWarning:
				            updateImager = m_configuration.EnableStackLightAlarmOnWarnings;
				            break;
				    }
				}

				if (updateImager)
				{
					m_imager.SendStackLightControl((byte)currEvent.OutputSelect, (byte)currEvent.RequestedState);
				}
			}

			if (currEvent.OutputSelect == StackLightOutput.ALARM)
			{
				return;
			}

			foreach (OutputEventConfig outputEventConfig in m_configuration.IOEventsConfig.OutputEventConfigs.Values)
			{
				if (outputEventConfig.Enable)
				{
					// A SystemReady request for output 0 drives every enabled output on, whatever
					// its configured action.
					if (currEvent.ErrorType == ErrorType.SystemReady && (int)currEvent.OutputSelect == 0) //everything ready.. enable green light
					{
						SetOutputValue(outputEventConfig.OutputNumber, true);
					}
					else
					{
						// Solid and flash both count as on.
						bool requestedStateEnabled = (currEvent.RequestedState == StackLightState.SOLID || currEvent.RequestedState == StackLightState.FLASH);

						if (currEvent.OutputSelect == StackLightOutput.RED)
						{
							if ((outputEventConfig.Action == OutputEventConfig.OutputAction.Error && currEvent.ErrorType == ErrorType.Error) || (outputEventConfig.Action == OutputEventConfig.OutputAction.InkError && currEvent.ErrorType == ErrorType.InkError))
							{
								SetOutputValue(outputEventConfig.OutputNumber, requestedStateEnabled);

								// Outputs 1 and 2 also record the new state in the IO config, so
								// the next hardware configuration built by BuildIOConfig sends the
								// same relay state.
								if (outputEventConfig.OutputNumber == 1)
								{
									m_configuration.IOConfig.Output1RelayEnable = requestedStateEnabled;
								}
								else if (outputEventConfig.OutputNumber == 2)
								{
									m_configuration.IOConfig.Output2RelayEnable = requestedStateEnabled;
								}
							}
						}
						else if (currEvent.OutputSelect == StackLightOutput.YELLOW)
						{
							if ((outputEventConfig.Action == OutputEventConfig.OutputAction.WarningFromImager && currEvent.ErrorType == ErrorType.Warning) || (outputEventConfig.Action == OutputEventConfig.OutputAction.InkWarning && currEvent.ErrorType == ErrorType.InkWarning))
							{
								SetOutputValue(outputEventConfig.OutputNumber, requestedStateEnabled);

								if (outputEventConfig.OutputNumber == 1)
								{
									m_configuration.IOConfig.Output1RelayEnable = requestedStateEnabled;
								}
								else if (outputEventConfig.OutputNumber == 2)
								{
									m_configuration.IOConfig.Output2RelayEnable = requestedStateEnabled;
								}
							}
						}
					}
				}
			}
		}

		private void OnErrorCleared(Object eventData)
		{
			ErrorClearedEvent currEvent = (ErrorClearedEvent)eventData;

			// Any cleared error whose source begins with this controller's name triggers a new
			// pen-ID request. This covers per-pen sources, which use the name plus ".Pen" and the
			// letter.
			if (currEvent.ErrorRecord.Source.StartsWith(this.m_configuration.ShortNameWithLine))
			{
				SendGetPenIds();
			}
		}

		/// <summary>
		/// Rebuilds the pen-ID table from the reply and clears stale errors. When no powered bulk
		/// pen is present, it resets bulk tracking and clears both bulk alarms. It then publishes a
		/// status update and a GetPenIdsResult with false, and releases any RetrievePenIds wait.
		/// </summary>
		private void OnImagerPenIds(System.Object eventData)
		{
			Imager.ImagerPenIdsEvent penIdsEvent = (Imager.ImagerPenIdsEvent)eventData;

			ErrorManager.Current.RemoveClearedErrors(m_configuration.ShortNameWithLine);

			m_configuration.PenIds.Clear();
			PenLetter penLetter = PenLetter.A;

			foreach (V4Communications.V4Messages.PenIdsResponse.PenCartridgeId penInfo in penIdsEvent.PenIds)
			{
				// IDs are assigned in reply order: the first entry is pen A, then B, and so on.
				m_configuration.PenIds.Add(penLetter++, penInfo.penId);
			}

			if (!BulkPenExists())
			{
				this.PrintMonitor.ResetBulkEmptyVolumes();
				EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning, this.Configuration.ShortNameWithLine, this.Configuration.LineConfig.Guid, true));
				EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError, this.Configuration.ShortNameWithLine, this.Configuration.LineConfig.Guid, true));
			}

			// Get the local information in synch with the pen Ids.
			EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());

			// Notify anybody who cares.
			EventManager.FireEvent(this.Configuration.Guid, new LorneZo.Configuration.GetPenIdsResult(this.Configuration.Guid, false));

			// The shared event is set without storing m_imagerEventData. RetrievePenIds checks
			// only that the wait succeeded.
			if (m_imagerEvent != null)
			{
				m_imagerEvent.Set();
			}
		}

		/// <summary>
		/// Builds a letter-to-pixel map for the pens in configured order, scaled by the print
		/// resolution over 300. Dictionary.Add throws if the pen order repeats a letter.
		/// </summary>
		private Dictionary<PenLetter, uint> GetDefaultFirstImagePixels()
		{
			PenLetter[] penOrder = m_configuration.GetPenOrder();
			Dictionary<PenLetter, uint> firstImagePixels = new Dictionary<PenLetter, uint>();
			double resolutionMultiplier = (double)m_printResolution / 300.0;
			int[] kFirstImagePixels = LorneZo.Constants.FirstImagePixels(GetHardwareType());
			if (m_configuration.JetEngineType.IsPrintControllerDerivative())
			{
				int[] firstPixels = LorneZo.Constants.FirstImagePixels(GetHardwareType());
				// The reversed table is then assigned by position in pen order rather than by
				// letter.
				Array.Reverse(firstPixels); //{ A:1, B:2, C:3, D:0 }
				int penIndex = 0;
				foreach (PenLetter penLetter in penOrder)
				{
					firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * firstPixels[penIndex++]));
				}
			}
			else
			{
				foreach (PenLetter penLetter in penOrder)
				{
					switch (penLetter)
					{
						case PenLetter.A:
							firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * kFirstImagePixels[0]));
							break;

						case PenLetter.B:
							// For row-AB/row-CD mounting, B takes table entry 3 and C takes entry
							// 1. Other mountings swap them. A and D always use entries 0 and 2.
							if (m_configuration.LineConfig.DefaultPenMounting == PenDirection.RowAB_RowCD)
							{
								firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * kFirstImagePixels[3]));
							}
							else
							{
								firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * kFirstImagePixels[1]));
							}
							break;

						case PenLetter.C:
							if (m_configuration.LineConfig.DefaultPenMounting == PenDirection.RowAB_RowCD)
							{
								firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * kFirstImagePixels[1]));
							}
							else
							{
								firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * kFirstImagePixels[3]));
							}
							break;

						case PenLetter.D:
							firstImagePixels.Add(penLetter, (uint)(resolutionMultiplier * kFirstImagePixels[2]));
							break;
					}
				}
			}

			return firstImagePixels;
		}

		public void SendShiftPenOffsets()
		{
			foreach (PenConfig penConfig in m_configuration.PenConfigs)
			{
				if (penConfig.ShiftSensorOffset != 0)
				{
					m_imager.SendShiftPenOffset(penConfig.GetPenStallId(), penConfig.ShiftSensorOffset);
					penConfig.ShiftSensorOffset = 0;
				}
			}
		}

		/// <summary>
		/// Fills one stitch entry per pen A–D from its direction, disabled jets, first pixel,
		/// resolution and vertical-resolution column count. Ink-type high-speed and single-column
		/// options can override these. Pens with other letters are left out of the table.
		/// </summary>
		public void SendGenerateStitchingTable()
		{
			StitchTableParams stitchingParams = new StitchTableParams();

			SetFirstImagePixelAndSubPixelForPens();

			int penCount = 0;
			foreach (PenConfig pen in m_configuration.PenConfigs)
			{
				bool direction;
				if (m_configuration.LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft)
				{
					direction = pen.PrintDirection;
				}
				else
				{
					direction = !pen.PrintDirection;
				}

				StitchTableParams.StitchTableVariables stitchVariables = null;

				switch (pen.PenLetter)
				{
					case PenLetter.A:
						stitchVariables = stitchingParams.penA;
						break;

					case PenLetter.B:
						stitchVariables = stitchingParams.penB;
						break;

					case PenLetter.C:
						stitchVariables = stitchingParams.penC;
						break;

					case PenLetter.D:
						stitchVariables = stitchingParams.penD;
						break;
				}

				if (stitchVariables != null)
				{
					if (pen.PenDirection == PenDirection.SnakedInGroup)
					{
						// Snaked pens send the inverse of direction for print direction and column
						// select, with pixel ordering 0. All other pens send direction as is, with
						// ordering 1.
						stitchVariables.printDirection = (direction ? (byte)0 : (byte)1);
						stitchVariables.columnSelect =   (direction ? (byte)0 : (byte)1);
						stitchVariables.pixelOrdering = 0;
					}
					else
					{
						stitchVariables.printDirection = (direction ? (byte)1 : (byte)0);
						stitchVariables.columnSelect =   (direction ? (byte)1 : (byte)0);
						stitchVariables.pixelOrdering = 1;
					}
					stitchVariables.leadingJetsToDisable = 0;
					stitchVariables.trailingJetsToDisable = (uint)pen.PixelsToDisable;
					stitchVariables.firstImagePixel = pen.FirstImagePixel;
					stitchVariables.firstImageSubPixel = pen.FirstImageSubPixel;
					stitchVariables.horizontalResolution = (uint)(this.m_printResolution);
					
					switch (m_configuration.LineConfig.VerticalResolution)
					{
						case VerticalResolution.DPI_150:
							stitchVariables.numOfColumns = 10;
							break;
                        case VerticalResolution.DPI_300_EVEN:
                            stitchVariables.numOfColumns = 1;
							break;
                        case VerticalResolution.DPI_300_ODD:
                            stitchVariables.numOfColumns = 3;
                            break;
						case VerticalResolution.DPI_600:
						default:
							stitchVariables.numOfColumns = 2;
							break;
					}

					// Bit 0 is set by either double-speed printing or the ink's high-speed mode.
					stitchVariables.flags = (m_configuration.LineConfig.EnableDoubleSpeedPrinting ? (byte)1 : (byte)0);
					
					InkType inkType = PenToInkType(pen);
					if (inkType.HighSpeedMode != null)
					{
						stitchVariables.flags |= (byte)(inkType.HighSpeedMode.Value ? 1 : 0);
					}
					// Single-column ink forces one column, whatever the vertical resolution chose.
					if (inkType.SingleColumnMode != null && inkType.SingleColumnMode.Value == true)
					{
						stitchVariables.numOfColumns = 1;
					}
				}
				penCount++;
			}

			m_imager.SendGenerateStitchingTable(stitchingParams);
		}

		/// <summary>
		/// Starts every pen at its default first pixel. Within each pen group, it then adds half
		/// the running total of disabled jets, scaled by resolution, and marks an odd total with
		/// sub-pixel 1. Non-derivative engines on right-to-left conveyors walk each group from its
		/// last pen backwards.
		/// </summary>
		private void SetFirstImagePixelAndSubPixelForPens()
		{
			//Get Default Values
			Dictionary<PenLetter, uint> firstImagePixels = GetDefaultFirstImagePixels();

			double resolutionMultiplier = (double)m_printResolution / 300.0;
			

			//Set Default Values
			foreach (PenConfig penConfig in m_configuration.PenConfigs)
			{
				// Indexing the default map throws KeyNotFoundException for a pen whose letter is
				// missing from the configured pen order.
				penConfig.FirstImagePixel = firstImagePixels[penConfig.PenLetter];
				penConfig.FirstImageSubPixel = 0;
			}

			if (m_configuration.JetEngineType.IsPrintControllerDerivative() == false && m_configuration.LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft)
			{
				foreach (PenGroupConfig penGroupConfig in m_configuration.PenGroupConfigs)
				{
					int disabledJets = 0;
					List<PenConfig> groupPens = m_configuration.GetPens(penGroupConfig.FirstPen, penGroupConfig.NumberOfPens);
					for (int i = groupPens.Count - 1; i >= 0; i--)
					{
						PenConfig penConfig = groupPens[i];
						disabledJets += penConfig.PixelsToDisable;
						// Worked at 300 dpi, walking back from pens with 3 then 2 disabled jets:
						// the first gets 3 / 2 = 1 pixel and sub-pixel 1, the next (total 5) gets
						// 2 pixels and sub-pixel 1. At 600 dpi the added pixels double, to 2 and
						// 4.
						penConfig.FirstImagePixel += (uint)(((disabledJets / 2) * resolutionMultiplier));
						penConfig.FirstImageSubPixel = (byte)((disabledJets % 2) > 0 ? 1 : 0);
					}
				}
			}
			else
			{
				foreach (PenGroupConfig penGroupConfig in m_configuration.PenGroupConfigs)
				{
					int disabledJets = 0;
					foreach (PenConfig penConfig in m_configuration.GetPens(penGroupConfig.FirstPen, penGroupConfig.NumberOfPens))
					{
						disabledJets += penConfig.PixelsToDisable;
						penConfig.FirstImagePixel += (uint)((disabledJets / 2) * resolutionMultiplier);
						penConfig.FirstImageSubPixel = (byte)((disabledJets % 2) > 0 ? 1 : 0);
					}
				}
			}
		}

	    internal void SendUserVariableValues(byte[] recordBytes)
	    {
	        Logger.AddLog(LogType.Debug, this.Configuration.ShortName, "Sending INITIALIZE_STATIC_RECORD_DATA");
	        m_imager.SendInitializeStaticRecordData(recordBytes);
	    }

        internal void SendAlphaCodesTable(byte[] alphaCodeData)
        {
            m_imager.SendAlphaCodesTable(alphaCodeData);
        }

		
		private void OnImagerLog(Object eventData)
		{
			Imager.ImagerLogEvent logEvent = (Imager.ImagerLogEvent)eventData;
			
			// The popup shows the text after the first '='. If there is no '=', IndexOf gives -1,
			// so the whole message is shown.
			if (logEvent.LogMessage.IndexOf("Unsupported job record schema") >= 0)
			{
                EventManager.FireEvent(Guid.Empty, new AlertPopupEvent(Properties.Resources.ResourceManager.GetString("UnsupportedJobSchemaTitle"),
				                                                       String.Format(Properties.Resources.ResourceManager.GetString("UnsupportedJobSchema"),
                                                                                     logEvent.LogMessage.Substring(logEvent.LogMessage.IndexOf('=') + 1))));
			}
		}
		
		private void OnImagerError(Object eventData)
		{
			Imager.ImagerErrorEvent currEvent = (Imager.ImagerErrorEvent)eventData;

			// Imager error events are raised without auto-clear, and code 24 is ignored, as in the
			// status path.
			if (currEvent.ErrorCode != 24)
			{
				EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, currEvent.ErrorCode, ErrorType.Error, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
			}
		}

		private void OnImagerWarning(Object eventData)
		{
			Imager.ImagerWarningEvent currEvent = (Imager.ImagerWarningEvent)eventData;

			// Codes listed in IsPermanentlySuppressedWarning never reach the error manager.
			if (IsPermanentlySuppressedWarning(currEvent.ImagerWarning.warningCode))
			{
				return;
			}

			EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_WARNING_CODE, currEvent.ImagerWarning.warningCode, ErrorType.Warning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
		}

		private void OnImagerReadyToPrint(Object eventData)
		{
			Logger.AddLog(LogType.Debug, "PrintController", "Received OnImagerReadyToPrint event");

			// Under the instance lock, sets readiness, requests a solid green stack light with
			// SystemReady, and announces ReadyToPrintEvent with this controller.
			lock (this)
			{
				Imager.ReadyToPrintEvent currEvent = (Imager.ReadyToPrintEvent)eventData;

				m_readyToPrint = true;

				Logger.AddLog(LogType.Debug, "PrintController", "Firing PrintController.ReadyToPrintEvent");
				EventManager.FireEvent(this.Configuration.Guid, new StackLightControlEvent(this.Configuration.Guid, StackLightOutput.GREEN, StackLightState.SOLID, ErrorType.SystemReady));
				EventManager.FireEvent(this.Configuration.Guid, new LorneZo.Hardware.PrintController.ReadyToPrintEvent(this));
			}
		}

		public void SendEnablePrinting()
		{
			// Both flags are cleared once enable is sent, so ReadyToPrint and
			// DatabaseLoadAckReceived report only replies that arrive afterwards.
			lock (this)
			{
				m_imager.SendEnablePrinting();
				m_readyToPrint = false;
				m_databaseLoadAckReceived = false;
			}
		}

		public void SendLoadEmbeddedDatabase(String dataFilePath)
		{
			lock (this)
			{
				m_databaseLoadAckReceived = false;
				m_imager.SendLoadEmbeddedDatabase(dataFilePath);
			}
		}

		/// <summary>
		/// Request and wait in one call: clears the shared result, sends the request, and waits up
		/// to timeout ms. On a database-file reply with data, it replaces databaseFile with the
		/// received temporary file and deletes the temporary file. Keep-alive messages are off
		/// during the exchange and are turned back on on every return path.
		/// </summary>
		public bool RetrieveEmbeddedDatabase(String databaseFile, int timeout, bool throwException)
		{
			bool ret = false;

			m_imager.EnableKeepAliveMessages = false;

			m_imagerEventData = null;
			m_imagerEvent.Reset();
			m_imager.SendRequestEmbeddedDatabase();

			if (WaitForResult(timeout))
			{
				if (m_imagerEventData is V4Communications.Imager.ImagerEmbeddedDatabaseFileEvent)
				{
					V4Communications.Imager.ImagerEmbeddedDatabaseFileEvent dbFileEvent = (V4Communications.Imager.ImagerEmbeddedDatabaseFileEvent)m_imagerEventData;
					if ((dbFileEvent != null) && File.Exists(dbFileEvent.DataFilePath))
					{
						Logger.AddLog(LogType.Debug, m_configuration.ShortName, String.Format("Retrieved embedded database, total length={0}", dbFileEvent.TotalLength));

						try
						{
							// A reply with zero total length leaves ret false and the temporary
							// file in place.
							if (dbFileEvent.TotalLength > 0)
							{
								if (File.Exists(databaseFile))
								{
									File.Delete(databaseFile);
								}
								File.Copy(dbFileEvent.DataFilePath, databaseFile);
								File.Delete(dbFileEvent.DataFilePath);
								ret = true;
							}
						}
						catch (Exception ex)
						{
							if (throwException)
							{
								CustomMessageBox.Show(String.Format(Properties.Resources.DatabaseFileException, ex.Message));
							}
							ret = false;
						}
					}
				}
			}

			if (!ret)
			{
				// If logging the failure throws, the method returns at once without showing the
				// message box.
				try
				{
					Logger.AddLog(LogType.Error, m_configuration.ShortNameWithLine, LorneZo.Properties.Resources.DatabaseRetrieveError);
				}
				catch
				{
					m_imager.EnableKeepAliveMessages = true;
					return ret;
				}

				if (throwException)
				{
					CustomMessageBox.Show(String.Format(Properties.Resources.DatabaseRetrieveError, m_configuration.ShortNameWithLine));
				}
			}

			m_imager.EnableKeepAliveMessages = true;

			return ret;
		}

		private void OnImagerEmbeddedDatabaseFileEvent(Object eventData)
		{
			V4Communications.Imager.ImagerEmbeddedDatabaseFileEvent imagerEmbeddedDatabaseFileEvent = (V4Communications.Imager.ImagerEmbeddedDatabaseFileEvent)eventData;
			
			// The result is stored only after Startup has created the event. The data is written
			// before Set, so a woken waiter sees it.
			if (m_imagerEvent != null)
			{
				m_imagerEventData = eventData;
				m_imagerEvent.Set();
			}
		}

		/// <summary>
		/// Returns true if the shared event is signalled within timeout milliseconds. Any of the
		/// three reply handlers can signal it, which is why callers check the type of
		/// m_imagerEventData.
		/// </summary>
		public bool WaitForResult(int timeout)
		{
			bool ret = true;

			if (!m_imagerEvent.WaitOne(timeout, false))
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Waits up to 5 s. Returns 0 on timeout or when some other reply released the wait.
		/// </summary>
		public uint RetrieveRecordCount()
		{
			uint recordCount = 0;

			m_imagerEventData = null;
			m_imagerEvent.Reset();
			m_imager.SendRequestRecordCount();

			if (WaitForResult(5000))
			{
				if (m_imagerEventData is V4Communications.Imager.ImagerRecordCountEvent)
				{
					V4Communications.Imager.ImagerRecordCountEvent recordCountEvent = (V4Communications.Imager.ImagerRecordCountEvent)m_imagerEventData;
					if (recordCountEvent != null)
					{
						recordCount = recordCountEvent.RecordCount;
					}
				}
			}

			return recordCount;
		}

		private void OnImagerRecordCountEvent(Object eventData)
		{
			V4Communications.Imager.ImagerRecordCountEvent imagerRecordCountEvent = (V4Communications.Imager.ImagerRecordCountEvent)eventData;

			if (m_imagerEvent != null)
			{
				m_imagerEventData = eventData;
				m_imagerEvent.Set();
			}
		}

		public void ClearEmbeddedDatabase()
		{
			m_imager.SendClearEmbeddedDatabase();
		}

		/// <summary>
		/// Under the instance lock, hands the page result to the print monitor first, then
		/// publishes PagePrintedEvent with the line number, buffer and remaining FPGA buffer count.
		/// </summary>
		private void OnImagerRasterBufferReadyForData(Object eventData)
		{
			Imager.RasterBufferReadyForDataEvent currEvent = (Imager.RasterBufferReadyForDataEvent)eventData;

			lock (this)
			{
				m_printMonitor.PrintedPage(currEvent.PagePrinted, currEvent.PageNumber, currEvent.EncoderCount);
				
				EventManager.FireEvent(m_configuration.Guid, new PagePrintedEvent(m_configuration.LineConfig.LineNumber, m_configuration.Guid, currEvent.PagePrinted, currEvent.PageNumber, currEvent.BufferNum, currEvent.NumFPGABuffersRemaining));
			}
		}
		
		/// <summary>
		/// Undoes InitializeToStartJob's raster-buffer subscription and restores the default 300
		/// dpi resolution.
		/// </summary>
		public void PrintingStopped()
		{
			EventManager.UnSubscribe(m_imager.Id, typeof(Imager.RasterBufferReadyForDataEvent), this.Configuration.Guid);
			m_printResolution = 300;
		}

		private void OnSendLoggingInformationEvent(Object eventData)
		{
			SendLoggingInformationEvent currEvent = (SendLoggingInformationEvent)eventData;

			if ((currEvent.Id == m_configuration.Guid) || (currEvent.Id == m_configuration.LineConfig.Guid))
			{
				if (m_configuration.EnableCommandLogging)
				{
					// Enable logging to the console and flash memory.
					m_imager.SendLoggingRequest(ImagerLogLevels.All, ImagerLogLevels.None);
				}
				else
				{
					// Disable logging
					m_imager.SendLoggingRequest(ImagerLogLevels.ErrorMessages, ImagerLogLevels.None);
				}
			}
		}

		private void OnImagerReceivedAck(Object eventData)
		{
			Imager.ReceivedAckEvent currEvent = (Imager.ReceivedAckEvent)eventData;

			// Every ack is logged. Only the load-ink-database ack changes state below.
			Logger.AddLog(LogType.Debug, m_configuration.ShortNameWithLine, "Received ACK for message 0x{0:x} ({1}) from imager, responseCode= {2}",
				currEvent.messageID, V4Messages.GetMessageName(currEvent.messageID), currEvent.responseCode);

			lock (this)
			{
				if (currEvent.messageID == 155) // load ink database
				{
					// If we have received the ACK for the load-ink-db request, and it returned no error...
					if (currEvent.responseCode == 0)
					{
						// ...indicate that we have an ACK so we know to enable the display of printed pages.
						m_databaseLoadAckReceived = true;

						EventManager.FireEvent(this.Configuration.Guid, new PrintController.LoadDatabaseAckReceivedEvent(this));
					}
					else // ... if there was an error...
					{
						EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, currEvent.responseCode, ErrorType.Error, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
					}
				}
			}
		}

		/// <summary>
		/// Works only when Idle; otherwise it returns false without sending. Success means
		/// OnImagerPenIds released the shared event within timeout ms. Exceptions are logged rather
		/// than thrown.
		/// </summary>
		public bool RetrievePenIds(int timeout)
		{
			bool result = false;

			try
			{
				if (m_currentStatus.State == ControllerState.Idle)
				{
					// Send the pen id command to retrieve penId's
					m_imagerEventData = null;
					m_imagerEvent.Reset();

					m_imager.SendGetPenIds();

					if (WaitForResult(timeout))
					{
						result = true;
					}

					if (!result)
					{
						Logger.AddLog(LogType.Error, m_configuration.ShortNameWithLine, LorneZo.Properties.Resources.PenIdsRetrieveError);
					}
				}
			}
			catch (Exception)
			{
				Logger.AddLog(LogType.Error, m_configuration.ShortNameWithLine, LorneZo.Properties.Resources.PenIdsRetrieveError);
			}

			return result;
		}

		public void SetOutputValue(int outputNumber, bool value)
		{
			m_imager.SendOutputChannel(outputNumber, value);
		}

		public void SendTriggerPulseGenerator(int outputNumber)
		{
			m_imager.SendTriggerPulseGenerator(outputNumber);
		}

		public void SendIoStatesRequest()
		{
			m_imager.SendIoStatesRequest();
		}

		private void OnImagerIOSates(Object eventData)
		{
			Imager.IoStatesEvent ioStatesEvent = (Imager.IoStatesEvent)eventData;
			// The first reply after a connection fills the baseline with up to seven inputs, a
			// nonzero byte meaning on. Later replies are published as 1-based input and output
			// numbers for listeners.
			if (m_firstIoStates)
			{
				// This is the power up state.  We don't need to compare it as if it was a change
				m_firstIoStates = false;
				int inputIndex = 0;
				foreach (byte inputValue in ioStatesEvent.Inputs)
				{
					if (inputIndex < m_inputValues.Length)
					{
						m_inputValues[inputIndex] = (inputValue == 0) ? false : true;
					}
					inputIndex++;
				}
			}
			else
			{
				PrintControllerIOStatesEvent printControllerIOStatesEvent = new PrintControllerIOStatesEvent(this.Configuration.Guid);
				int inputNumber = 1;
				foreach (byte inputValue in ioStatesEvent.Inputs)
				{
					printControllerIOStatesEvent.AddInputValue(inputNumber, ((inputValue == 0) ? false : true));
					inputNumber++;
				}
				int outputNumber = 1;
				foreach (byte outputValue in ioStatesEvent.Outputs)
				{
					printControllerIOStatesEvent.AddOutputValue(outputNumber, ((outputValue == 0) ? false : true));
					outputNumber++;
				}

				EventManager.FireEvent(this.Configuration.Guid, printControllerIOStatesEvent);
			}
		}

		private void SubsribeToInputChangeEvents()
		{
		}

		private void OnIOConfigurationChanged(Object eventData)
		{
			IOConfigurationChangedEvent currEvent = (IOConfigurationChangedEvent)eventData;

			// Only an Idle imager receives the updated communications configuration; in other
			// states the change waits until the next connection.
			if (currEvent.Id == m_configuration.Guid)
			{
				ControllerState imagerState = m_currentStatus.State;

				if (imagerState == ControllerState.Idle)
				{
					SendCommunicationsConfiguration();
					SubsribeToInputChangeEvents();
				}
			}
		}

		/// <summary>
		/// Records the input, when it is in range, then runs the configured actions for an enabled
		/// input. A rising value uses the leading-edge list, a falling value the trailing-edge
		/// list. Only the first Alert action in the list is handled.
		/// </summary>
		private void OnImagerInputChanged(Object eventData)
		{
			Imager.ImagerInputChangedEvent currEvent = (Imager.ImagerInputChangedEvent)eventData;

			if ((currEvent.InputIndex < m_inputValues.Length) && (currEvent.NewValue != m_inputValues[currEvent.InputIndex]))
			{
				// New value. Record it.
				m_inputValues[currEvent.InputIndex] = currEvent.NewValue;
			}

			// Manage the action
			InputEventConfig inputEvent = null;
			int inputNumber = currEvent.InputIndex;
			// The reported index is converted to the configured input number before lookup. A
			// missing entry leaves inputEvent null, so nothing happens.
			m_configuration.IOEventsConfig.InputEventConfigs.TryGetValue(InputEventConfig.IndexToNumber(inputNumber), out inputEvent);

			if ((inputEvent != null) && (inputEvent.Enable))
			{
				if (currEvent.NewValue)
				{
					foreach (InputEventConfig.InputAction action in inputEvent.LeadingEdgeActions)
					{
						if (action == InputEventConfig.InputAction.Alert)
						{
							// Push up an alert to the UI
							String alertTitle = String.Format("{0} - Leading Edge Alert", inputEvent.GetInputName());
							Logger.AddLog(LogType.Debug, m_configuration.Name, "{0}. {1}", alertTitle, inputEvent.LeadingEdgeAlertText);
							// Alert texts equal to the start, stop or clear-errors sentinels fire
							// the matching IO event on the line instead of a popup. Any other text
							// becomes an alert popup.
							if (inputEvent.LeadingEdgeAlertText == InputEventConfig.StartJobAlert)
							{
								EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StartJobEvent(true, null));
							}
							else if (inputEvent.LeadingEdgeAlertText == InputEventConfig.StopJobAlert)
							{
								EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StopJobEvent());
							}
							else if (inputEvent.LeadingEdgeAlertText == InputEventConfig.ClearSystemErrorsAlert)
							{
								EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_ClearSystemErrorsAndWarningsEvent() { Source = inputEvent.GetInputName() });
							}
							else
							{
								EventManager.FireEvent(Guid.Empty, new AlertPopupEvent(alertTitle, inputEvent.LeadingEdgeAlertText ));
							}
							break;
						}
					}
				}
				else
				{
					foreach (InputEventConfig.InputAction action in inputEvent.TrailingEdgeActions)
					{
						if (action == InputEventConfig.InputAction.Alert)
						{
							// Push up an alert to the UI
							String alertTitle = String.Format("{0} - Trailing Edge Alert", inputEvent.GetInputName());
							Logger.AddLog(LogType.Debug, m_configuration.ShortName, "{0}. {1}", alertTitle, inputEvent.TrailingEdgeAlertText);
							if (inputEvent.TrailingEdgeAlertText == InputEventConfig.StartJobAlert)
							{
								EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StartJobEvent(true, null));
							}
							else if (inputEvent.TrailingEdgeAlertText == InputEventConfig.StopJobAlert)
							{
								EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StopJobEvent());
							}
							else if (inputEvent.TrailingEdgeAlertText == InputEventConfig.ClearSystemErrorsAlert)
							{
								EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_ClearSystemErrorsAndWarningsEvent() { Source = inputEvent.GetInputName() });
							}
							else
							{
								EventManager.FireEvent(System.Guid.Empty, new AlertPopupEvent(alertTitle, inputEvent.TrailingEdgeAlertText));
							}
							break;
						}
					}
				}
			}
		}

        public bool IsPenStallEmpty(PenConfig pen)
		{
			// Pen A maps to status index 0. The result uses the imager's current status, and zero
			// good nozzles counts as empty.
			int index = (int)pen.PenLetter - 'A';
			if (ImagerStatus.PenStatusList[index].GoodNozzles == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Custom drive parameters build an ink type from the pen's own values. Otherwise the type
		/// is looked up by cartridge ID, with the managed or non-managed preset as default, chosen
		/// by cartridge kind. If that preset is missing, the hardcoded type is used. If only the
		/// lookup fails, the preset is used.
		/// </summary>
		private InkType PenToInkType(PenConfig pen)
		{
            InkType inkType;
            if (pen.DriveParametersType == DriveParametersType.Custom)
            {
                inkType = new InkType();
                inkType.DriveVoltage = pen.DriveVoltage;
                inkType.WarmingTemperature = pen.TempA2DThreshold;
                inkType.FirePulseLength = pen.FirePulseLength;
                inkType.WarmingPulseLength = pen.WarmingPulseLength;
                inkType.EnablePulseWarming = pen.WarmingPulseEnable ? PulseWarmEnum.pulseWarmEnable : PulseWarmEnum.pulseWarmDisable;
                inkType.VTrimOffset = 0;
                inkType.PagePrintThreshold = 0;
                inkType.PenIdleTimeout = 0;
                inkType.HighSpeedMode = true;
                inkType.SingleColumnMode = true;
                // Non-incjet cartridges default to high-speed single-column mode. Incjet
                // cartridges turn both off.
                if (m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter))
                {
                    inkType.HighSpeedMode = false;
                    inkType.SingleColumnMode = false;
                }
            }
            else
            {
                int penId = m_configuration.PenIds.GetCartridgeTypeId(pen.PenLetter);
                inkType = InkTypes.Current.GetInkType(penId);

                InkType defaultInkType;
                if (m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter))
                {
                    defaultInkType = InkTypes.Current.GetInkType(PresetInk.DefaultManaged);
                }
                else
                {
                    defaultInkType = InkTypes.Current.GetInkType(PresetInk.DefaultNonManaged); 
                }
                if (defaultInkType == null)
                {
                    inkType = new InkType();
                    inkType.Id = 1000000;
                    inkType.Description = "Default Hardcoded";
                    inkType.DriveVoltage = 10.6f;
                    inkType.WarmingTemperature = 35;
                    inkType.FirePulseLength = 1.9f;
                    inkType.WarmingPulseLength = 750;
                    inkType.VTrimOffset = 0;
                    inkType.PagePrintThreshold = 0;
                    inkType.PenIdleTimeout = 0;
                    inkType.EnablePulseWarming = PulseWarmEnum.pulseWarmDisable;
                    inkType.HighSpeedMode = true;
                    inkType.SingleColumnMode = true;
                    if (m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter))
                    {
                        inkType.HighSpeedMode = false;
                        inkType.SingleColumnMode = false;
                    }
                }
                if (inkType == null)
                {
                    inkType = defaultInkType;
                }
            }
			return inkType;
		}

		public JetEngineHardwareType GetHardwareType()
		{
			return m_configuration.GetHardwareType();
		}

        public string DebugStatus()
        {
            return String.Format("DebugStatus: ConnectThread is {0}, {1}", 
                m_connectThreadRunning ? "ON" : "OFF",
                m_imager.DebugStatus());
        }

        private void OnImagePreview(object eventData)
        {
            var imagePreview = new ImagePreviewDataEvent(eventData as ImagePreviewData, this.Configuration.Number);
            EventManager.FireEvent(this.Configuration.LineConfig.Guid, imagePreview);
        }

        private void OnPurgeDone(object eventData)
        {
            var purgeEvent = new PurgeDoneEvent(eventData as PurgeDone, this);
            EventManager.FireEvent(TipsController.Current.Configuration.Guid, purgeEvent);
        }

	    internal void ClearPrintSystem()
	    {
	        m_imager.SendClearPrintingSystem();
	    }

	    internal void SendPrintRecord(byte bufferNumber, uint pageNumber, byte[] data)
	    {
	        m_imager.SendPrintRecord(bufferNumber, pageNumber, 0, 0, data);
	    }

	    public void SendSetPenInkLevel(PenLetter penLetter, long count)
	    {
	        m_imager.SendSetPenInkLevel((byte) penLetter, count);
	    }

	    internal void SendClearImageBuffer()
	    {
	        m_imager.SendClearAllImageBuffers();
	    }

	    internal void SendClearPrintingSystem()
	    {
	        m_imager.SendClearPrintingSystem();
	    }

        private bool IsPermanentlySuppressedWarning(uint code)
        {
            return code == 7
                    || code == 15
                    || code == 16
                    || code == 20
                    || code == 4;
        }

        public void SendSaveConfiguration()
        {
            m_imager.SendSaveConfiguration(true, false, false);
        }

        public bool BulkPenExists()
        {
            // True when at least one powered pen carries a bulk-ink cartridge.
            return this.Configuration.PenConfigs.Exists(pc => pc.PowerEnable && this.Configuration.PenIds.IsBulkInkCartridge(pc.PenLetter));
        }


        /// <summary>
        /// Appends the label of every powered pen that is empty or has fewer than 286 good nozzles,
        /// and returns false if any was added. For example, 290 passes and 285 fails. The list is
        /// appended to, not cleared.
        /// </summary>
        public bool VerifyValidPenIds(ref List<string> pens)
        {
            bool success = true;
            int tolderanceMargin = 14; //some jets on incjet return bad I.D.

            for (int penIndex = 0; penIndex < this.Configuration.PenConfigs.Count; penIndex++)
            {
                PenConfig penConfig = this.Configuration.PenConfigs[penIndex];
                if (penConfig.PowerEnable == true)
                {
                    if (IsPenStallEmpty(penConfig))
                    {
                        pens.Add(penConfig.PenLabel);
                        Logger.AddLog(LogType.Error, m_configuration.ShortNameWithLine, "Pen stall {0} is empty", penConfig.PenLetter );
                        success = false;
                    }
                    else
                    {
                        int index = (int)penConfig.PenLetter - 'A';
                        if (ImagerStatus.PenStatusList[index].GoodNozzles < (300 - tolderanceMargin))
                        {
                            pens.Add(penConfig.PenLabel);
                            Logger.AddLog(LogType.Error, m_configuration.ShortNameWithLine, "Unable to read Cartridge ID from pen {0}", penConfig.PenLetter);
                            success = false;
                        }
                    }
                }
            }
            return success;
        }

        public void OnUpdateFirmwareNotRequired()
        {
            // Refreshes the stack light from the error manager's current state, only when stack
            // lights are enabled.
            if (m_configuration.EnableStackLight)
            {
                LorneZo.Utilities.ErrorManager.Current.UpdateStackLightForCurrentState(this.Configuration.LineConfig.Guid);
            }
        }

        private void OnGetPenIds(Object eventData)
        {
            if (((LorneZo.Configuration.GetPenIds)eventData).Guid == m_configuration.Guid)
            {
                // A longer wait is allowed when command logging is on. A failed retrieval fires
                // GetPenIdsResult with true; a success is announced by OnImagerPenIds with false.
                int timeout = this.Configuration.EnableCommandLogging ? 30000 : 10000;
                if (!RetrievePenIds(timeout))
                {
                    EventManager.FireEvent(this.Configuration.Guid, new LorneZo.Configuration.GetPenIdsResult(this.Configuration.Guid, true));
                }
            }
        }

	    public void SendBiDirectionalConfiguration()
	    {
	        var config = new BiDirectionalConfiguration();
            config.modeEnable = m_configuration.LineConfig.BiDirectionalPrintConfig.Enabled;
            config.reverseStateSelect = (m_configuration.LineConfig.BiDirectionalPrintConfig.ReverseState == BiDirectionalPrintReverseState.ActiveHigh);
            config.inputSelect = (ushort)m_configuration.LineConfig.BiDirectionalPrintConfig.Input;

            foreach (var pen in m_configuration.PenConfigs)
            {
                // Uses the forward sensor offset formula with the reverse distance and adjustment.
                // Distance 1.0, DPI 300 and ResolutionSelect 0 give 600.5, so 600 plus the
                // adjustment. Pens outside A–D get no delay.
                var reverseSensorOffset = (uint)(((pen.ReverseDistanceFromSensor * m_configuration.Encoder.Dpi * 2.0) + 0.5) / (m_configuration.Sensor.ResolutionSelect + 1)) + (uint)pen.ReverseAlignmentAdjustment;

                switch (pen.PenLetter)
                {
                    case PenLetter.A:
                        config.Pen_A_SensorDelay = reverseSensorOffset;
                        break;
                    case PenLetter.B:
                        config.Pen_B_SensorDelay = reverseSensorOffset;
                        break;
                    case PenLetter.C:
                        config.Pen_C_SensorDelay = reverseSensorOffset;
                        break;
                    case PenLetter.D:
                        config.Pen_D_SensorDelay = reverseSensorOffset;
                        break;
                }
            }

	        m_imager.SendBiDirectionalConfiguration(config);
	    }

	    #endregion Internal Methods

		#region ReadyToPrintEvent

		/// <summary>
		/// Fired on this controller's Guid by OnImagerReadyToPrint after the readiness flag is set.
		/// It carries the controller so listeners can call it back.
		/// </summary>
		public class ReadyToPrintEvent
		{
            public PrintController PrintController { get; private set; }
			public ReadyToPrintEvent(PrintController pc)
			{
				this.PrintController = pc;
			}
		}

		#endregion ReadyToPrintEvent

		#region LoadDatabaseAckRecievedEvent

		/// <summary>
		/// Fired on this controller's Guid when the load-ink-database request is acknowledged with
		/// response code 0.
		/// </summary>
		public class LoadDatabaseAckReceivedEvent
		{
            public PrintController PrintController { get; private set; }
			public LoadDatabaseAckReceivedEvent(PrintController pc)
			{
				this.PrintController = pc;
			}
		}

		#endregion LoadDatabaseAckRecievedEvent

		#region PagePrintedEvent

        /// <summary>
        /// Published for each raster-buffer reply during a job. It reports whether the page printed
        /// and how many FPGA buffers remain.
        /// </summary>
        public class PagePrintedEvent
        {
            public int LineNumber { get;  private set; }
            public Guid PrintControllerGuid { get; set; }
            public uint PageId { get; private set;}
            public byte BufferNumber { get; private set; }
            public bool PagePrinted { get; private set; }
            public byte NumBuffersRemaining { get; private set; }

			public PagePrintedEvent(int lineNumber, Guid id, bool pagePrinted, uint pageId, byte bufferNumber, byte numBufferRemaining)
			{
                this.LineNumber = lineNumber;
                this.PrintControllerGuid = id;
                this.BufferNumber = bufferNumber;
                this.PageId = pageId;
                this.PagePrinted = pagePrinted;
                this.NumBuffersRemaining = numBufferRemaining;
			}

            public override string ToString()
            {
                return String.Format("PagePrintedEvent: Line({0}), Printer({1})", LineNumber, PrintControllerGuid);
            }
		}

		#endregion PagePrintedEvent

        #region ConnectedEvent

        /// <summary>
        /// Fired once per connection, on the first status report after NotConnected.
        /// </summary>
        public class ConnectedEvent
		{
            private Guid m_id;
            public Guid PrintControllerId { get { return m_id; } }

			public ConnectedEvent(Guid id)
			{
                m_id = id;
			}
		}

        #endregion ConnectedEvent


        #region FirmwareUpgradeEvent

        /// <summary>
        /// Carries both versions so a listener can decide whether to call UpdateFirmwareIfRequired.
        /// </summary>
        public class FirmwareUpgradeEvent
        {
            public PrintController PrintController { get; set; }
            public uint PrinterFirmwareVersion { get; set; }
            public uint DirectorFirmwareVersion { get; set; }

            public FirmwareUpgradeEvent()
            {

            }
        }

        #endregion FirmwareUpgradeEvent

        #region Private Data

		private LorneZo.Configuration.PrintControllerConfig m_configuration;

		private PrintMonitor m_printMonitor;

		private Imager m_imager;
		private Status m_currentStatus;
		/// <summary>
		/// Last status report seen. CheckforErrorsAndWarnings compares against it, so it must be
		/// updated only after that check.
		/// </summary>
		private ImagerStatus m_previousImagerStatus;

		private PowerUpMsg m_powerUpMsg;

		/// <summary>
		/// Signalled to request a connection attempt. Startup, OnImagerDisconnected and the
		/// firmware paths set it.
		/// </summary>
		private AutoResetEvent m_connectEvent;
		private ManualResetEvent m_killThreadEvent;
		/// <summary>
		/// Shared completion signal for the request/wait methods. The reply, if any, is left in
		/// m_imagerEventData.
		/// </summary>
		private ManualResetEvent m_imagerEvent;
		private Thread m_connectThread;
        private bool m_connectThreadRunning;

		private Object m_imagerEventData;

		private V4FirmwareLoader m_firmwareLoader;

		private bool m_readyToPrint;
		private bool m_databaseLoadAckReceived;

        private int m_printResolution;

		private const int NUM_IMAGER_INPUTS = 7;
		private const int NUM_IMAGER_OUTPUTS = 2;
		private bool m_firstIoStates;
		/// <summary>
		/// Latest known value of each imager input, indexed from 0 and sized to NUM_IMAGER_INPUTS.
		/// It is seeded by the first IO states reply and updated by input-change events.
		/// </summary>
		private bool[] m_inputValues;

		private bool m_running;

		private bool m_outputChannelIsDisabledByPausingJob;
		#endregion Private Data
	}
}
