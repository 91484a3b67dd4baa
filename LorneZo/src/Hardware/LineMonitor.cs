/*
 * Tracks the combined state of one print line's controllers and reacts to changes in it. Startup
 * subscribes to status, ready-to-print, database-ack and connection events from each print
 * controller and to error events on the line, then loads the production and operations logs and
 * the persisted line counter. UpdateStatus folds every controller's status into one line status,
 * counts pages and fires job, stack-light, auto-load and printing-stopped events on transitions,
 * while the error handlers stop jobs and drive the stack lights. StartJob and PrintingStopped
 * bracket a print run by subscribing to and dropping the page-printed events that drive
 * page-synchronization checks. Shutdown saves the counter and removes every subscription.
 */
using System;
using System.Threading;
using System.IO;

using Brarimex.Utilities;
using Brarimex.Messaging;

using LorneZo.Configuration;
using LorneZo.Jobs;
using LorneZo.Utilities;
using LorneZo.DynamicData;

namespace LorneZo.Hardware
{
    /// <summary>
    /// This is the status of a line
    /// </summary>
    public class LineMonitor
    {
        /// <summary>
        /// Last folded line status; it is replaced by UpdateStatus except while in Stopping, and
        /// PrintingStopped forces its State to Idle.
        /// </summary>
        private Status m_currentStatus;
        private LineController m_line;
        /// <summary>
        /// Running page total, raised by the growth of the line-wide minimum PagesPrinted on each
        /// status change and never lowered here.
        /// </summary>
        private uint m_pageCounter;
        private ProductionLog m_productionLog;
        private OperationsLog m_operationsLog;
        /// <summary>
        /// When true, the next page printed by every controller records baseline encoder offsets
        /// instead of being checked against them; set on Startup and StartJob.
        /// </summary>
        private bool m_needToCalculatePageSyncDelta;
        /// <summary>
        /// Highest page id already handled by the sync check, so repeated or older page events are
        /// skipped; StartJob resets it to 0.
        /// </summary>
        private uint LastPageChecked;
        /// <summary>
        /// Set when PrintingStoppedEvent is fired and cleared in PrintingStopped, so a stop is
        /// announced only once until that reset.
        /// </summary>
        private bool m_waitingForDatabase;
        public string Name
        {
            // Text prefix used for this object's debug log entries.
            get { return String.Format("{0}.Monitor", m_line.Configuration.ShortName); }
        }
        public Status CurrentStatus
        {
            get { return m_currentStatus; }
        }
        public uint PageCounter
        {
            get { return m_pageCounter; }
            set{m_pageCounter = value;}
        }
        /// <summary>
        /// Counter whose Value is read from and written to the per-line cache file by
        /// LoadLineCounter and SaveLineCounter.
        /// </summary>
        public SyncCounter LineCounter { get; set; }

        #region Production Log
        public ProductionLog ProductionLog
        {
            get { return m_productionLog; }
        }
        public string ProductionLogFilePath
        {
            get { return String.Format("{0}Line{1}.ProductionLog.xml", TipsController.Current.ProductionLogsPath, m_line.Configuration.LineNumber); }
        }
        #endregion Production Log

        #region Operations Log
        public OperationsLog OperationsLog
        {
            get { return m_operationsLog; }
        }
        public string OperationsLogFilePath
        {
            // Same pattern as the production log path, but under the operations logs folder.
            get { return String.Format("{0}Line{1}.OperationsLog.xml", TipsController.Current.OperationsLogsPath, m_line.Configuration.LineNumber); }
        }
        #endregion Operations Log

        /// <summary>
        /// Guards only the page-printed handler; the other locked methods lock on this instance.
        /// </summary>
        private object _syncRoot = new object();
        public LineMonitor(LineController line)
        {
            m_line = line;
            // Starts with a default Status; Startup resets it again before any events arrive.
            m_currentStatus = new Status();

            m_pageCounter = 0;

            m_productionLog = new ProductionLog();
            m_operationsLog = new OperationsLog();
            m_waitingForDatabase = false;
            LineCounter = new SyncCounter();
        }

        internal void Startup()
        {
            // The status is reset before subscribing so the first UpdateStatus compares against a
            // clean baseline.
            m_currentStatus.Reset();
            foreach (PrintController pc in m_line.PrintControllers)
            {
                // Every controller's events route to this monitor, so any single controller
                // changing status triggers a full recompute of the line status.
                EventManager.Subscribe(pc.Configuration.Guid, typeof(UpdateStatusEvent), this, OnUpdateStatus);
                EventManager.Subscribe(pc.Configuration.Guid, typeof(PrintController.ReadyToPrintEvent), this, OnPrintControllerReadyToPrint);
                EventManager.Subscribe(pc.Configuration.Guid, typeof(PrintController.LoadDatabaseAckReceivedEvent), this, OnPrintControllerDatabaseLoadAckReceived);
                EventManager.Subscribe(pc.Configuration.Guid, typeof(PrintController.ConnectedEvent), this, OnPrintControllerConnected);
            }

            EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorAddedEvent), this, OnErrorAdded);
            EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorClearedEvent), this, OnErrorCleared);
            EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorPopupEvent), this, OnErrorPopup);
            EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorAcknowledgedEvent), this, OnErrorAcknowledged);

            // The production log is loaded without an existence check, unlike the operations log
            // on the next line, whose load is skipped when its file is absent.
            m_productionLog.Load(ProductionLogFilePath);
            if (File.Exists(OperationsLogFilePath)) m_operationsLog.Load(OperationsLogFilePath);
            // Forces the first fully printed page after startup to set the page-sync baseline.
            m_needToCalculatePageSyncDelta = true;

            LoadLineCounter();
        }

        internal void Shutdown()
        {
            // The counter is saved before unsubscribing so the value reflects all events handled
            // up to shutdown.
            SaveLineCounter();
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);
        }

        #region Update Status

        private void OnUpdateStatus(object eventData)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Rebuilds the line status from all controllers and, only when it differs from the stored
        /// one, applies transition side effects. The whole method runs under the instance lock so
        /// concurrent status events cannot interleave their comparisons and updates.
        /// </summary>
        private void UpdateStatus()
        {
            lock (this)
            {
                Status status = new Status();

                if (m_line.PrintControllers.Count > 0)
                {
                    // PagesPrinted starts at the largest uint so the Min in the loop yields the
                    // slowest controller's count; MaxPagesPrinted starts at 0 for the Max. The
                    // encoder rate is taken from the first controller only.
                    status.PagesPrinted = uint.MaxValue;
                    status.MaxPagesPrinted = 0;
                    status.EncoderRate = m_line.PrintControllers[0].CurrentStatus.EncoderRate;
                }

                int notAvailable = 0;
                int notConnected = 0;
                int idle = 0;
                int configuring = 0;
                int updatingFw = 0;
                int readyToPrint = 0;
                int printing = 0;
                int stopping = 0;
                int error = 0;
                foreach (PrintController pc in m_line.PrintControllers)
                {
                    // Example: controllers at 100, 104 and 98 pages give PagesPrinted 98 and
                    // MaxPagesPrinted 104.
                    status.PagesPrinted = System.Math.Min(pc.CurrentStatus.PagesPrinted, status.PagesPrinted);
                    status.MaxPagesPrinted = Math.Max(pc.CurrentStatus.PagesPrinted, status.MaxPagesPrinted);

                    switch (pc.CurrentStatus.State)
                    {
                        case ControllerState.NotAvailable: notAvailable++; break;
                        case ControllerState.NotConnected: notConnected++; break;
                        case ControllerState.Idle: idle++; break;
                        case ControllerState.Configuring: configuring++; break;
                        case ControllerState.UpdatingFW: updatingFw++; break;
                        case ControllerState.ReadyToPrint: readyToPrint++; break;
                        case ControllerState.Printing: printing++; break;
                        case ControllerState.Stopping: stopping++; break;
                        case ControllerState.Error: error++; break;
                    }
                }

                // States are ranked, and the first present wins: NotAvailable, NotConnected,
                // Configuring, UpdatingFW, Error, Stopping, Idle, ReadyToPrint. Printing is chosen
                // only when every controller prints; any other mix stays NotAvailable.
                ControllerState newState = ControllerState.NotAvailable;
                if (notAvailable > 0) { newState = ControllerState.NotAvailable; }
                else if (notConnected > 0) { newState = ControllerState.NotConnected; }
                else if (configuring > 0) { newState = ControllerState.Configuring; }
                else if (updatingFw > 0) { newState = ControllerState.UpdatingFW; }
                else if (error > 0) { newState = ControllerState.Error; }
                else if (stopping > 0) { newState = ControllerState.Stopping; }
                else if (idle > 0) { newState = ControllerState.Idle; }
                else if (readyToPrint > 0) { newState = ControllerState.ReadyToPrint; }
                else if (printing == m_line.PrintControllers.Count) { newState = ControllerState.Printing; }

                status.State = newState;

                // A debug update is fired on every call, whether or not the status changed.
                DebugUpdateEvent debugEvent = new DebugUpdateEvent { Printer = null };
                EventManager.FireEvent(m_line.Configuration.Guid, debugEvent);

                // The encoder check uses the previous line status, since m_currentStatus has not
                // yet been replaced at this point.
                if(m_currentStatus.State == ControllerState.ReadyToPrint || m_currentStatus.State == ControllerState.Printing)
                {
                    CheckEncoderCount();
                }

                if (!m_currentStatus.Equals(status))
                {
                    // Only growth is counted: going from 40 to 45 adds 5, while a drop such as a
                    // counter reset adds nothing and leaves m_pageCounter unchanged.
                    if (m_currentStatus.PagesPrinted < status.PagesPrinted)
                    {
                        m_pageCounter += status.PagesPrinted - m_currentStatus.PagesPrinted;
                    }

                    // Stopping back to Printing or ReadyToPrint, and Configuring to Idle, are
                    // treated as no change, so neither the stored status is replaced nor any event
                    // below is fired for them.
                    bool stateIsChanged = !((m_currentStatus.State == ControllerState.Stopping && (status.State == ControllerState.Printing || status.State == ControllerState.ReadyToPrint))
                        || (m_currentStatus.State == ControllerState.Configuring && status.State == ControllerState.Idle));

                    bool printingStopped = false;

                    if (stateIsChanged)
                    {
                        if (m_currentStatus.State != status.State)
                        {
                            Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "{0} State changed from {1} to {2}", m_line.Configuration.ShortName, m_currentStatus.State.ToString(), status.State.ToString());

                            // StartJobCompletedEvent fires on entry into ReadyToPrint or Printing
                            // from any other state, not when moving between those two.
                            if (m_currentStatus.State != ControllerState.ReadyToPrint && m_currentStatus.State != ControllerState.Printing
                                && (status.State == ControllerState.ReadyToPrint || status.State == ControllerState.Printing))
                            {
                                ValidateCurrentJobOnStartPrint();
                                EventManager.FireEvent(m_line.Configuration.Guid, new StartJobCompletedEvent { LineNumber = m_line.Configuration.LineNumber });
                            }

                            if ((m_currentStatus.State != ControllerState.ReadyToPrint && status.State == ControllerState.ReadyToPrint) ||
                            (m_currentStatus.State != ControllerState.Printing && status.State == ControllerState.Printing))
                            {
                                // The green light flashes on entering ReadyToPrint and turns solid
                                // on entering Printing.
                                StackLightState state = status.State == ControllerState.ReadyToPrint ? StackLightState.FLASH : StackLightState.SOLID;
                                EventManager.FireEvent(m_line.Configuration.Guid, new StackLightControlEvent(m_line.Configuration.Guid, StackLightOutput.GREEN, state));
                            }

                            // Printing counts as stopped when Idle follows Stopping, Printing or
                            // ReadyToPrint.
                            if (m_currentStatus.State == ControllerState.Stopping && status.State == ControllerState.Idle)
                            {
                                printingStopped = true;
                            } else if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                            {
                                if(status.State == ControllerState.Idle)
                                {
                                    printingStopped = true;
                                }
                            }

                        }

                        // While Stopping, the stored status is frozen unless a controller
                        // disconnects, so a Stopping-to-Idle change leaves the state at Stopping
                        // until PrintingStopped sets it to Idle.
                        if (m_currentStatus.State != ControllerState.Stopping || status.State == ControllerState.NotConnected)
                        {
                            m_currentStatus = status;
                        }

                        // m_waitingForDatabase blocks a second PrintingStoppedEvent for the same
                        // stop until PrintingStopped clears it.
                        if(printingStopped && !m_waitingForDatabase)
                        {
                            Logger.AddLog(LogType.Debug, Name, "UpdateStatus. Printing Stopped. WaitingForDatabase={0}", m_waitingForDatabase);
                            m_waitingForDatabase = true;
                            Logger.AddLog(LogType.Debug, Name, "Firing PrintingStoppedEvent for line: {0}", m_line.Configuration.Guid);
                            EventManager.FireEvent(m_line.Configuration.Guid, new PrintingStoppedEvent(m_line.Configuration.Guid));
                        }

                        // Flags controllers drifting apart by more than 10 pages during printing;
                        // for example, 105 and 120 differ by 15. The subtraction cannot wrap,
                        // because MaxPagesPrinted is never below PagesPrinted.
                        if((m_currentStatus.State == ControllerState.Printing) && (m_currentStatus.PagesPrinted > 0) &&
                            ((m_currentStatus.MaxPagesPrinted - m_currentStatus.PagesPrinted) > 10))
                        {
                            Logger.AddLog(LogType.Error, m_line.Configuration.ShortName, String.Format("Completed Count Mismatch Error: PagesPrinted {0}, MaxPagesPrinted {1}", 
                                m_currentStatus.PagesPrinted, m_currentStatus.MaxPagesPrinted));
                            // The error is always logged; only the raised ErrorEvent depends on
                            // the configuration switch.
                            if(!m_line.Configuration.DisableCounterMismatchWarning)
                            {
                                EventManager.FireEvent(System.Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.COMPLETED_COUNT_MISMATCH_ERROR, ErrorType.Error,
                                    m_line.Configuration.ShortName, m_line.Configuration.Guid, false));
                            }
                        }

                        // While the line is printing, a stop is requested and the flag stays set;
                        // once Idle, the last job is auto-loaded and the flag cleared, so the
                        // auto-load happens once.
                        if(m_line.AutoLoadJobOnStartup)
                        {
                            if(m_currentStatus.State == ControllerState.ReadyToPrint || m_currentStatus.State == ControllerState.Printing)
                            {
                                AutoLoad_StopJobEvent stopEvent = new AutoLoad_StopJobEvent();
                                EventManager.FireEvent(m_line.Configuration.Guid, stopEvent);
                            } 
                            else if (m_currentStatus.State == ControllerState.Idle)
                            {
                                AutoLoadJobEvent autoLoadEvent = new AutoLoadJobEvent();
                                autoLoadEvent.AutoStartPrint = TipsController.Current.Configuration.AutoStartPrintLastJob;
                                autoLoadEvent.JobFileInfo = m_line.Configuration.LastJobPrinting;
                                autoLoadEvent.LineGuid = m_line.Configuration.Guid;
                                EventManager.FireEvent(m_line.Configuration.Guid, autoLoadEvent);
                                m_line.AutoLoadJobOnStartup = false;
                            }
                        }

                        // Re-fired on the line's Guid so listeners of this line see the change;
                        // the monitor itself subscribed to this event only on controller Guids.
                        EventManager.FireEvent(m_line.Configuration.Guid, new UpdateStatusEvent());
                    } //if statechanged
                }//if !currentStatus.equals 
            }//lock
        }

        /// <summary>
        /// Compares each controller's encoder rate with a band around the line rate, using half the
        /// line rate or at least 100 as the margin. Example: a rate of 1000 gives 500 to 1500, and
        /// a rate of 100 gives 0 to 200. The lower bound is checked only when the line has more
        /// than one controller.
        /// </summary>
        void CheckEncoderCount()
        {
            if(TipsController.Current.Configuration.DisableEncoderMismatchError)
            {
                return;
            }

            // The multiply happens before the divide, in the operand type of EncoderRate, so 1000
            // yields 500.
            uint delta = (uint)(m_currentStatus.EncoderRate * 50 / 100);
            delta = System.Math.Max(100, delta);
            uint max = m_currentStatus.EncoderRate + delta;
            // The minimum is clamped to 0 so the unsigned subtraction cannot wrap.
            uint min = (uint)(m_currentStatus.EncoderRate > delta ? m_currentStatus.EncoderRate - delta : 0);
            foreach (PrintController pc in m_line.PrintControllers)
            {
                if (pc.CurrentStatus.EncoderRate > max || (pc.CurrentStatus.EncoderRate < min && m_line.PrintControllers.Count > 1))
                {
                    pc.CurrentStatus.EncoderMismatchCounter++;

                    Logger.AddLog(LogType.Event, m_line.Configuration.ShortName,
                        String.Format("EncoderMismatch: PC({0}), MinEnc({1}), 1stEnc({2}), MaxEnc({3}), CurrentEnc({4}), Counter({5})",
                        pc.Configuration.ShortName, min, m_currentStatus.EncoderRate, max, pc.CurrentStatus.EncoderRate,  pc.CurrentStatus.EncoderMismatchCounter));
                    // The error is raised on the sixth consecutive mismatch, and the counter then
                    // restarts so it repeats every six; any in-band reading resets the counter.
                    if (pc.CurrentStatus.EncoderMismatchCounter > 5)
                    {
                        EventManager.FireEvent(System.Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.ENCODER_MISMATCH_ERROR, ErrorType.Error,pc.Configuration.ShortNameWithLine, m_line.Configuration.Guid,false));
                        pc.CurrentStatus.EncoderMismatchCounter = 0;
                    }
                }
                else
                {
                    pc.CurrentStatus.EncoderMismatchCounter = 0;
                }
            }
        }

        /// <summary>
        /// Appends a record built from the line's current job and the current user, rewrites the
        /// whole production log file, then announces the new record on the line.
        /// </summary>
        internal void AddProductionRecord(uint pagesPrinted)
        {
            LineJob job = m_line.CurrentJob;
            ProductionRecord record = m_productionLog.AddRecord(job.JobName, pagesPrinted, job.StartTime, job.StopTime, job.StopReason, TipsController.Current.CurrentUserID);
            m_productionLog.Save(ProductionLogFilePath);

            ProductionRecoredAddedEvent recoredAddedEvent = new ProductionRecoredAddedEvent(record);
            EventManager.FireEvent(m_line.Configuration.Guid, recoredAddedEvent);
        }

        /// <summary>
        /// Each call saves the entire operations log, so a record is persisted before its event is
        /// fired.
        /// </summary>
        public void AddOperationsRecord(DateTime time, string source, string description, ErrorAction action)
        {
            OperationsRecord record = m_operationsLog.AddRecrod(time, source, description, action, TipsController.Current.CurrentUserID);
            m_operationsLog.Save(OperationsLogFilePath);

            OperationsRecoredAddedEvent recoredAddedEvent = new OperationsRecoredAddedEvent(record);
            EventManager.FireEvent(m_line.Configuration.Guid, recoredAddedEvent);
        }

        #endregion Update Status

        #region Event Handlers

        /// <summary>
        /// Logs the error, flashes the matching stack light and alarm, then stops or handles the
        /// job for the listed codes according to the current line state. A dialog is shown only for
        /// the cases that set jobStoppedMessage.
        /// </summary>
        private void OnErrorAdded(object eventData)
        {
            ErrorAddedEvent errorEvent = (ErrorAddedEvent)eventData;
            HandleErrorsAndWarnings(errorEvent.ErrorRecord);

            HandleStackLightsOnError(errorEvent.ErrorRecord.ErrorType, StackLightState.FLASH, StackLightState.FLASH);

            string jobStoppedMessage = "";

            // Stop the Job if any of these Errors occur
            if (errorEvent.ErrorRecord.Code == ErrorAndWarningCodes.FIRMWARE_ERROR_CODE)
            {
                // Buffer out-of-sync errors stop a running or armed job and report it to the
                // operator.
                if (errorEvent.ErrorRecord.FirmwareErrorCode == (uint)FirmwareErrorCodes.PenBufferOutOfSync ||
                    errorEvent.ErrorRecord.FirmwareErrorCode == (uint)FirmwareErrorCodes.PrintheadBufferOutOfSync)
                {
                    if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                    {
                        m_line.StopCurrentJob();
                        jobStoppedMessage = string.Format(Properties.Resources.JobAbortMessage, Properties.Resources.ErrorPenBufferOutOfSync);
                    }
                }
                else if (errorEvent.ErrorRecord.FirmwareErrorCode == (uint)FirmwareErrorCodes.AbortFromPC)
                {
                    // An abort from the PC stops the job only while the line is still configuring.
                    if(m_currentStatus.State == ControllerState.Configuring)
                    {
                        m_line.StopCurrentJob();
                    }
                }
                else if (errorEvent.ErrorRecord.FirmwareErrorCode == (uint)FirmwareErrorCodes.JamError)
                {
                    // A jam during configuring is treated as a finished run through
                    // PrintingStopped, which also resets the line state to Idle.
                    if (m_currentStatus.State == ControllerState.Configuring)
                    {
                        PrintingStopped();
                    }
                }
                else if (errorEvent.ErrorRecord.FirmwareErrorCode == (uint)FirmwareErrorCodes.PSSODataUnderRun && 
                    (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint))
                {
                    // Data underrun stops the job only when the global configuration asks for it,
                    // and no message is shown.
                    if (TipsController.Current.Configuration.StopOnDataUnderrun)
                    {
                        m_line.StopCurrentJob();
                    }   
                }
            }
            else if (errorEvent.ErrorRecord.Code == ErrorAndWarningCodes.PAGE_SYNCHRONIZATION_ERROR)
            {
                // Page sync errors stop the job even during Configuring, unlike the other stop
                // cases.
                if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint
                    || m_currentStatus.State == ControllerState.Configuring)
                {
                    m_line.StopCurrentJob();
                    jobStoppedMessage = string.Format(Properties.Resources.JobAbortMessage, Properties.Resources.ErrorPageSynchronization);
                }
            }
            else if(errorEvent.ErrorRecord.Code == ErrorAndWarningCodes.ENCODER_OVERSPEED_ERROR)
            {
                if(m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                {
                    m_line.StopCurrentJob();
                    jobStoppedMessage = string.Format(Properties.Resources.JobAbortMessage, Properties.Resources.ErrorOverSpeed);
                }
            }
            else if(errorEvent.ErrorRecord.Code == ErrorAndWarningCodes.ENCODER_CHECK_FAILED_ERROR ||
                    errorEvent.ErrorRecord.Code == ErrorAndWarningCodes.PEN_DRIVER_ERROR ||
                    (errorEvent.ErrorRecord.Code == ErrorAndWarningCodes.PEN_STALL_INK_EMPTY_ERROR && m_line.Configuration.GlobalPenConfig.InkTracking.MonitorInkOnCartridgeEmpty))
            {
                if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                {
                    m_line.StopCurrentJob();
                }
            }

            if (jobStoppedMessage.Length > 0)
            {
                EventManager.FireEvent(m_line.Configuration.Guid, new ErrorManager.DisplayMessageEvent(Properties.Resources.JobStoppedTitle, jobStoppedMessage));
            }
        }

        /// <summary>
        /// Logs the cleared error, then turns off the red or yellow light only when no errors or
        /// warnings of that kind remain on the line.
        /// </summary>
        private void OnErrorCleared(object eventData)
        {
            ErrorClearedEvent errorEvent = (ErrorClearedEvent)eventData;
            HandleErrorsAndWarnings(errorEvent.ErrorRecord);

            ErrorCounts counts = ErrorManager.Current.GetErrorCounts(m_line.Configuration.Guid);
            if (counts.Errors == 0)
            {
                EventManager.FireEvent(m_line.Configuration.Guid, new StackLightControlEvent(m_line.Configuration.Guid, StackLightOutput.RED, StackLightState.OFF, errorEvent.ErrorRecord.ErrorType));
            }

            if (counts.Warnings == 0)
            {
                EventManager.FireEvent(m_line.Configuration.Guid, new StackLightControlEvent(m_line.Configuration.Guid, StackLightOutput.YELLOW, StackLightState.OFF, errorEvent.ErrorRecord.ErrorType));
            }
        }

        private void OnErrorPopup(object eventData)
        {
        }

        private void OnErrorAcknowledged(object eventData)
        {
            // On acknowledge the colour light goes solid and the alarm output is switched off.
            ErrorAcknowledgedEvent errorEvent = (ErrorAcknowledgedEvent)eventData;
            HandleErrorsAndWarnings(errorEvent.ErrorRecord);
            HandleStackLightsOnError(errorEvent.ErrorRecord.ErrorType, StackLightState.SOLID, StackLightState.OFF);
        }

        /// <summary>
        /// Records only errors belonging to this line, since the error events carry a line id that
        /// is compared with this line's Guid.
        /// </summary>
        private void HandleErrorsAndWarnings(ErrorRecord record)
        {
            if (m_line.Configuration.Guid == record.LineId)
            {
                AddOperationsRecord(record.Time, record.Source, record.Description, record.Action);
            }
        }
        #endregion Event Handlers

        #region Job Handling

        /// <summary>
        /// Uses the first controller, so the line needs at least one. When no job is loaded, a
        /// placeholder job is created from the imager's raw job name and start time, so later
        /// records always have a job.
        /// </summary>
        internal void ValidateCurrentJobOnStartPrint()
        {
            PrintController printController = m_line.PrintControllers[0];
            string unknownJobName = printController.ImagerStatus.GetRawJobName(printController.Configuration.Number);
            if (!m_line.CurrentJob.JobLoaded)
            {
                m_line.CurrentJob.LoadUnknownJob(unknownJobName, printController.ImagerStatus.JobStartTime);
            }
        }
        #endregion Job Handling

        /// <summary>
        /// Maps errors to red and warnings to yellow, ink variants included; any other type yields
        /// NONE and fires nothing. When a colour is chosen, the alarm output is set alongside it
        /// with its own state.
        /// </summary>
        private void HandleStackLightsOnError(ErrorType errorType, StackLightState errorState, StackLightState alarmState)
        {
            StackLightOutput output = StackLightOutput.NONE;
            switch (errorType)
            {
                case ErrorType.Error:
                case ErrorType.InkError:
                    output = StackLightOutput.RED;
                    break;
                case ErrorType.Warning:
                case ErrorType.InkWarning:
                    output = StackLightOutput.YELLOW;
                    break;
            }

            if (output != StackLightOutput.NONE)
            {
                EventManager.FireEvent(m_line.Configuration.Guid, new StackLightControlEvent(m_line.Configuration.Guid, output, errorState, errorType));
                EventManager.FireEvent(m_line.Configuration.Guid, new StackLightControlEvent(m_line.Configuration.Guid, StackLightOutput.ALARM, alarmState, errorType));
            }
        }

        /// <summary>
        /// Ready-to-print and database-ack events both funnel into HandleEnablePrinting, so
        /// whichever arrives last can enable printing.
        /// </summary>
        private void OnPrintControllerReadyToPrint(object eventData)
        {
            Logger.AddLog(LogType.Debug, Name, "Received OnPrintControllerReadyToPrint event");
            HandleEnablePrinting((eventData as PrintController.ReadyToPrintEvent).PrintController);
        }

        #region Page Synchronization

        /// <summary>
        /// When page sync checking is enabled, resets the baseline flag and the last checked page,
        /// then listens for page-printed events from every controller.
        /// </summary>
        public void StartJob()
        {
            lock (this)
            {
                if (m_line.Configuration.IsPageSyncCheckingEnabled())
                {
                    m_needToCalculatePageSyncDelta = true;
                    LastPageChecked = 0;

                    foreach (PrintController pc in m_line.PrintControllers)
                    {
                        EventManager.Subscribe(pc.Configuration.Guid, typeof(PrintController.PagePrintedEvent), this, OnPrintControllerPagePrinted);
                    }
                }
                    EventManager.FireEvent(System.Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.ENCODER_OVERSPEED_ERROR, ErrorType.Error,
                        m_line.Configuration.ShortName, m_line.Configuration.Guid, true));
                
            }
        }

        /// <summary>
        /// Ends a run: drops page-printed subscriptions, clears the database wait, forces the
        /// stored state to Idle and announces it. Because it locks this, it cannot interleave with
        /// UpdateStatus.
        /// </summary>
        public void PrintingStopped()
        {
            lock (this)
            {
                if (m_line.Configuration.IsPageSyncCheckingEnabled())
                {
                    foreach (PrintController pc in m_line.PrintControllers)
                    {
                        EventManager.UnSubscribe(pc.Configuration.Guid, typeof(PrintController.PagePrintedEvent), this);
                    }
                }

                Logger.AddLog(LogType.Debug, Name, "PrintingStopped. Setting current state to Idle");
                m_waitingForDatabase = false;
                // Setting Idle directly releases the freeze held while the line was Stopping.
                m_currentStatus.State = ControllerState.Idle;
                EventManager.FireEvent(m_line.Configuration.Guid, new UpdateStatusEvent());
                // Performs the same one-time auto-load as UpdateStatus does on reaching Idle.
                if(m_line.AutoLoadJobOnStartup)
                {
                    AutoLoadJobEvent autoLoadEvent = new AutoLoadJobEvent();
                    autoLoadEvent.AutoStartPrint = TipsController.Current.Configuration.AutoStartPrintLastJob;
                    autoLoadEvent.JobFileInfo = m_line.Configuration.LastJobPrinting;
                    autoLoadEvent.LineGuid = m_line.Configuration.Guid;
                    EventManager.FireEvent(m_line.Configuration.Guid, autoLoadEvent);
                    m_line.AutoLoadJobOnStartup = false;
                }
            }
        }

        /// <summary>
        /// Acts only on a real print of a page newer than the last one checked, and only once every
        /// controller reports that page. The first such page sets the baseline, and later ones are
        /// compared against it.
        /// </summary>
        private void OnPrintControllerPagePrinted(object eventData)
        {
            PrintController.PagePrintedEvent pagePrintedEvent = (PrintController.PagePrintedEvent)eventData;
            if(pagePrintedEvent.PagePrinted == false)
            {
                return;
            }
            // The id check is done before taking the lock, so the recheck inside depends on
            // LastPageChecked being advanced only under _syncRoot.
            if(pagePrintedEvent.PageId > LastPageChecked)
            {
                lock (_syncRoot)
                {
                    bool allPrinted = true;
                    foreach (PrintController printController in m_line.PrintControllers)
                    {
                        if (!printController.PrintMonitor.HasPrintedPage(pagePrintedEvent.PageId))
                        {
                            allPrinted = false;
                            break;
                        }
                    }

                    if (allPrinted && m_line.Configuration.IsPageSyncCheckingEnabled())
                    {
                        if (m_needToCalculatePageSyncDelta)
                        {
                            m_needToCalculatePageSyncDelta = false;
                            CalculatePageSyncDelta();
                        }
                        else
                        {
                            Logger.AddLog(LogType.Information, m_line.Configuration.ShortName,
                                String.Format("LineMonitor.PagePrintedEvent: all printed pageNumber:{0}", pagePrintedEvent.PageId));
                            CheckPageSynchronization(pagePrintedEvent.PageId);
                        }

                        // LastPageChecked moves forward only when all controllers printed the
                        // page, so a partially printed page is retried on the next controller's
                        // event.
                        LastPageChecked = pagePrintedEvent.PageId;
                    }
                }
            }
        }

        /// <summary>
        /// Stores on each controller after the first the encoder gap to its predecessor at the last
        /// page. Example: counts 1000, 1040 and 1100 give 40 for controller 2 and 60 for controller
        /// 3.
        /// </summary>
        private void CalculatePageSyncDelta()
        {
            Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Page Synchronization Checking Enabled");
            ulong prevCount = m_line.PrintControllers[0].PrintMonitor.GetLastPageEncoderCount();
            for (int i = 1; i < m_line.PrintControllers.Count; i++)
            {
                PrintMonitor printMonitor = m_line.PrintControllers[i].PrintMonitor;
                ulong count = printMonitor.GetLastPageEncoderCount();
                int delta = System.Math.Abs((int)(count - prevCount));
                printMonitor.PageSyncDelta = delta;
                Logger.AddLog(LogType.Information, m_line.Configuration.ShortName,
                    String.Format("PC {0}: PageSyncDelta: {1}", i + 1, delta));
                prevCount = count;
            }
        }

        /// <summary>
        /// Recomputes the same chained gaps and fails when one leaves its baseline by more than the
        /// tolerance. Example: a baseline of 40, tolerance 5 and a current gap of 47 pass only for
        /// 42 to 52, so it fails. The first failing pair dumps every queue, raises the error and
        /// skips the remaining pairs.
        /// </summary>
        private void CheckPageSynchronization(uint pageId)
        {
            int tolerance = m_line.Configuration.PageSyncTolerance;
            ulong prevCount = m_line.PrintControllers[0].PrintMonitor.GetLastPageEncoderCount();
            for (int i = 1; i < m_line.PrintControllers.Count; i++)
            {
                PrintMonitor printMonitor = m_line.PrintControllers[i].PrintMonitor;
                ulong count = printMonitor.GetLastPageEncoderCount();
                int delta = System.Math.Abs((int)(count - prevCount));
                if (printMonitor.PageSyncDelta > (delta + tolerance) || printMonitor.PageSyncDelta < (delta - tolerance))
                {
                    Logger.AddLog(LogType.Error, m_line.Configuration.ShortName,
                        String.Format("PageSyncError: PC:{0} to PC:{1}, PageId:{2}, PageSyncDelta:{3}, CurrentDelta:{4}, Tolerance:{5}",
                        i, i + 1, pageId, printMonitor.PageSyncDelta, delta, tolerance));
                    m_line.PrintControllers.ForEach(delegate(PrintController pc)
                        {
                            pc.PrintMonitor.DumpQ();
                        });
                    EventManager.FireEvent(System.Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.PAGE_SYNCHRONIZATION_ERROR, ErrorType.Error,
                        m_line.Configuration.ShortName, m_line.Configuration.Guid, false));
                    return;
                }
                prevCount = count;
            }
        }

        private void CheckOverSpeedError(uint encoderRate)
        {
            double freq = encoderRate / 1000.0;
            if (freq > OemSettings.Current.MaxEncoderSpeedAllowed)
            {
                EventManager.FireEvent(System.Guid.Empty, new 
                    ErrorEvent(ErrorAndWarningCodes.ENCODER_OVERSPEED_ERROR, ErrorType.Error, m_line.Configuration.ShortName, m_line.Configuration.Guid,false));

                Logger.AddLog(LogType.Error, m_line.Configuration.ShortName,
                    String.Format("{0}. Current Speed: {1:0.000} KHz, Max Allowed: {2:0.000}", Properties.Resources.ErrorOverSpeed,
                    freq, OemSettings.Current.MaxEncoderSpeedAllowed));
            }
        }
        #endregion Page Synchronization

        /// <summary>
        /// Acts only when every controller is Idle, ReadyToPrint or Printing. It then reconciles a
        /// loaded embedded-database job with the controllers' states.
        /// </summary>
        private void OnPrintControllerConnected(object eventData)
        {
            int readyToPrint = 0;
            int printing = 0;
            int idle = 0;
            foreach (PrintController pc in m_line.PrintControllers)
            {
                switch (pc.CurrentStatus.State)
                {
                    case ControllerState.Idle: idle++; break;
                    case ControllerState.ReadyToPrint: readyToPrint++; break;
                    case ControllerState.Printing: printing++; break;
                    default:
                        break;
                }
            }
            if (idle + readyToPrint + printing != m_line.PrintControllers.Count)
            {
                return;
            }

            Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Connected to all PCs");

            if (m_line.CurrentJob.JobLoaded && m_line.CurrentJob.JobProperties.UseEmbeddedDatabase)
            {
                Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Job already loaded. Using database");
                // With a lock file, the job is kept only if all controllers agree on Printing or
                // on ReadyToPrint; any mix stops it.
                if (File.Exists(m_line.CurrentJob.JobFileInfo.JobLockFilePath))
                {
                    Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Lock file exists.");
                    if (printing == m_line.PrintControllers.Count)
                    {
                        Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "All PCs printing. No Action.");
                        return;
                    }
                    else if (readyToPrint == m_line.PrintControllers.Count)
                    {
                        Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "All PCs readyToPrint. No Action.");
                        return;
                    }
                    else
                    {
                        Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Not all PCs printing. Stopping job.");
                        m_line.StopCurrentJob();
                        return;
                    }
                }
                else
                {
                    Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Lock file does not exists.");
                    // Without a lock file, any controller still ready or printing causes an abort
                    // rather than a stop.
                    if (readyToPrint > 0 || printing > 0)
                    {
                        Logger.AddLog(LogType.Information, m_line.Configuration.ShortName, "Not all PCs Idle. Aborting job.");
                        m_line.AbortJob();
                    }
                }
            }
        }

        private void OnPrintControllerDatabaseLoadAckReceived(object eventData)
        {
            HandleEnablePrinting((eventData as PrintController.LoadDatabaseAckReceivedEvent).PrintController);
        }

        /// <summary>
        /// Notifies the dynamic data processor when there is one, then enables printing only once
        /// every controller is ready and, for embedded-database jobs, has acknowledged its database
        /// load.
        /// </summary>
        private void HandleEnablePrinting(PrintController printController)
        {
            lock (this)
            {
                if (TipsController.Current.DDProcessor != null)
                {
                    TipsController.Current.DDProcessor.ReceivedReadyToPrint(m_line.Configuration.LineNumber, printController);
                }

                bool readyToPrint = true;
                bool databaseLoaded = true;
                foreach (PrintController pc in m_line.PrintControllers)
                {
                    if (!pc.ReadyToPrint)
                    {
                        readyToPrint = false;
                    }
                    if (!pc.DatabaseLoadAckReceived)
                    {
                        databaseLoaded = false;
                    }
                }

                bool enablePrint = false;
                if (m_line.CurrentJob.JobProperties.UseEmbeddedDatabase)
                {
                    enablePrint = (readyToPrint && databaseLoaded);
                }
                else
                {
                    enablePrint = readyToPrint;
                }
                if (enablePrint)
                {
                    m_line.EnablePrinting();
                }
            }
        }

        /// <summary>
        /// Reads the counter from the line's cache file under the application path; an absent file
        /// leaves the value as it is, and a missing entry yields 0.
        /// </summary>
        private void LoadLineCounter()
        {
            try
            {
                string fileName = String.Format(@"{0}\line{1}_cache.xml", TipsController.Current.ApplicationPath, m_line.Configuration.LineNumber);
                if(File.Exists(fileName))
                {
                    Serializer serializer = new Serializer(fileName, "garvaren.BuiltInVariables", false);
                    LineCounter.Value = serializer.Read("LineCounter", 0u);
                }
            }
            catch (System.Xml.XmlException xmlEx)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(String.Format("Line {0} Counter load error: {1}", m_line.Configuration.LineNumber, xmlEx.Message));
            }
        }

        public void SaveLineCounter()
        {
            // Nothing is saved when no controller instance exists.
            if (TipsController.Current == null)
                return;

            try
            {
                Serializer serializer = new Serializer(
                    String.Format(@"{0}\line{1}_cache.xml", TipsController.Current.ApplicationPath, m_line.Configuration.LineNumber),
                    "garvaren.BuiltInVariables", true);
                serializer.Write("LineCounter", LineCounter.Value);
                serializer.Save();
            }
            catch (Exception ex)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(String.Format("Line {0} Counter save error: {1}", m_line.Configuration.LineNumber, ex.Message));
            }
        }
    }
}
