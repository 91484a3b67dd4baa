/*
 * Turns dynamic-data commands from line clients into print actions and keeps one page buffer per
 * production line feeding that line's printers. Subscribed ddEvents are queued and handled one at
 * a time on a background thread, which checks that the line is enabled and switches on the command
 * ID. Printed-page events and ReceivedReadyToPrint refill printer buffers under a shared lock.
 * Purge, error and line-status events are turned into replies that SendCommand broadcasts to every
 * Ethernet and serial client on the line. _queues and _readyStatus are both indexed by line index,
 * in the order of the line controller list given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Brarimex.Messaging;
using Brarimex.Utilities;
using LorneZo.Hardware;
using System.Diagnostics;
using LorneZo.Utilities;

namespace LorneZo.DynamicData
{
    public class DynamicDataProcessor : IDisposable
    {
        /// <summary>
        /// Source name for the log entries written by SendCommand and LogCommandInfo.
        /// </summary>
        private static string LogName = "DDProcessor";

        #region Member Variables
        /// <summary>
        /// Worker thread that drains m_ddQueue. It is created once per instance, in the
        /// constructor.
        /// </summary>
        private Thread m_ddThread = null;
        /// <summary>
        /// Loop flag for DDThread. The thread sets it when it starts, Dispose clears it to ask the
        /// loop to stop, and the thread's finally block clears it again on exit.
        /// </summary>
        private bool m_ddThreadRunning = false;
        /// <summary>
        /// Commands waiting for the worker thread. OnDDEvent fills it and DDThread empties it, and
        /// both lock on the queue object itself.
        /// </summary>
        private Queue<ddEvent> m_ddQueue = new Queue<ddEvent>();
        /// <summary>
        /// Purge completion per printer, keyed by printer number minus one. Only the number of keys
        /// matters, so a repeated report from the same printer does not count twice.
        /// </summary>
        private Dictionary<int, bool> _purgeResult = new Dictionary<int, bool>();
        /// <summary>
        /// One buffer per line controller. A line's buffer sits at the same position as its
        /// controller in the list given to the constructor.
        /// </summary>
        private List<DDBuffer> _queues = new List<DDBuffer>();
        /// <summary>
        /// One slot per line index, created with one entry per line controller. Null means no
        /// readiness has been sent yet, so the first status update always reports.
        /// </summary>
        private Nullable<bool>[] _readyStatus;
        /// <summary>
        /// Makes Dispose run its work once. Reset checks it and throws after disposal.
        /// </summary>
        private bool _disposed = false;
        #endregion

        /// <summary>
        /// Serializes sending pages to printers, so the new-data path and the printed-page path
        /// never refill buffers at the same time. It is separate from the per-buffer locks.
        /// </summary>
        private object _syncRoot = new object();

        //************************************************************
        // Method:    DynamicDataProcessor
        // FullName:  LorneZo.DynamicDataProcessor.DynamicDataProcessor
        // Access:    public 
        // Parameter: List<LineController> lineControllers
        // Returns:   
        // Qualifier:
        //************************************************************
        public DynamicDataProcessor(List<LineController> lineControllers)
        {
            // Builds the buffers in list order, so that buffer index equals line index.
            foreach (LineController lc in lineControllers)
            {
                _queues.Add(new DDBuffer(lc));
            }

            // On a new instance the thread field is always null, so this block always runs.
            if ((m_ddThread == null) || (!m_ddThreadRunning))
            {
                // AboveNormal priority and IsBackground mean the worker is favoured while the app
                // runs but does not keep the process alive at shutdown.
                m_ddThread = new Thread(DDThread);
                m_ddThread.Name = "DynamicData";
                m_ddThread.IsBackground = true;
                m_ddThread.Priority = ThreadPriority.AboveNormal;
                m_ddThread.Start();
            }

            // An empty Guid appears to subscribe without a source filter. The purge subscription
            // uses the configuration Guid instead.
            EventManager.Subscribe(Guid.Empty, typeof(ddEvent), this, OnDDEvent);
            EventManager.Subscribe(TipsController.Current.Configuration.Guid, typeof(PurgeDoneEvent), this, OnPurgeDone);
            EventManager.Subscribe(Guid.Empty, typeof(ErrorEvent), this, OnErrorEvent);
            EventManager.Subscribe(Guid.Empty, typeof(PrintController.PagePrintedEvent), this, OnPrintControllerReadyToPrint);

            // One slot per line. Every slot starts null, so the first status update for each line
            // always reports.
            _readyStatus = new bool?[lineControllers.Count];
        }

        /// <summary>
        /// The standard dispose pattern. Suppressing finalization is harmless even though the class
        /// declares no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a disposing call does the cleanup. Either way the instance is marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                // Unsubscribing first stops new commands from being queued while the worker winds
                // down.
                EventManager.UnSubscribeAll(this);
                EventManager.Unregister(this);
                // The loop checks this flag after each 20 ms sleep, so a worker that is idle
                // normally exits well inside the 500 ms join.
                m_ddThreadRunning = false;
                if (m_ddThread != null)
                {
                    // If the worker is still busy after 500 ms, for example inside a slow command,
                    // it is aborted. The abort is caught by DDThread's outer handler.
                    if (!m_ddThread.Join(500))
                    {
                        try
                        {                            
                            m_ddThread.Abort();
                        }
                        catch (ThreadAbortException)
                        {
                        }
                    }
                    m_ddThread = null;
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Returns the buffer for a line, or null when the index is at or past the number of lines.
        /// A negative index is not checked and reaches the list indexer.
        /// </summary>
        public DDBuffer GetLineQ(int lineIndex)
        {
            if ((_queues != null) && (lineIndex < _queues.Count))
            {
                return _queues[lineIndex];
            }
            return null;
        }

        //************************************************************
        // Method:    Reset
        // FullName:  LorneZo.DynamicDataProcessor.Reset
        // Access:    public 
        // Parameter: int lineIndex
        // Returns:   void
        // Qualifier:
        //************************************************************
        public void Reset(int lineIndex)
        {
            // Reset is public, so it refuses to touch buffers after disposal. The private handlers
            // do not check.
            if (_disposed)
            {
                throw new ObjectDisposedException("DynamicDataProcessor");
            }

            // Clears purge progress for every line, not just this one, so a purge still running on
            // another line starts counting again.
            _purgeResult.Clear();

            // Locks the same buffer object that PrintDynamicData locks when it adds a page, so a
            // reset cannot interleave with an add.
            lock (_queues[lineIndex])
            {
                _queues[lineIndex].Reset();
            }

            // Looked up only for the log's short name. The message records that no automatic
            // refill is pending after a clear.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            Logger.AddLog(LogType.Debug, lineController.Configuration.ShortName, "DD_Clear: LineIndex({0}), AutoRefill(0)",
                lineIndex);
        }

        //************************************************************
        // Method:    OnDDEvent
        // FullName:  LorneZo.DynamicDataProcessor.OnDDEvent
        // Access:    private 
        // Parameter: object eventData
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void OnDDEvent(object eventData)
        {
            // Only checked in debug builds. The if below is what filters in release builds.
            Debug.Assert(eventData is ddEvent, "Event data is not of expected type 'ddEvent'.");

            // Only messages meant for the director (IToDirector) are queued. Everything else is
            // dropped without a reply.
            if ((eventData is ddEvent) && ((eventData as ddEvent).Message is IToDirector))
            {
                ddEvent ev = (ddEvent)eventData;
                // The handler only queues the event, so the publisher is not held up by printer
                // work. All processing happens on the DynamicData thread.
                lock (m_ddQueue)
                {
                    m_ddQueue.Enqueue(ev);
                }
            }
        }

        //************************************************************
        // Method:    DDThread
        // FullName:  LorneZo.DynamicDataProcessor.DDThread
        // Access:    private 
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void DDThread()
        {
            // Polling loop. It takes at most one command per pass and always sleeps 20 ms
            // afterwards, so it handles at most about 50 commands a second. For example, 10 queued
            // commands need at least 200 ms.
            try
            {
                m_ddThreadRunning = true;
                while (m_ddThreadRunning)
                {
                    ddEvent ev = null;
                    // The lock is held only for the dequeue, so OnDDEvent can keep queuing while a
                    // command is handled.
                    lock (m_ddQueue)
                    {
                        if (m_ddQueue.Count > 0)
                        {
                            ev = m_ddQueue.Dequeue();
                        }
                    }
                    if (ev != null)
                    {
                        IDDProxy proxy = ev.Proxy;

                        // The proxy's line index picks the line controller, buffer and status slot
                        // for every handler below.
                        int lineIndex = proxy.LineIndex;

                        try
                        {
                            // Subscribes to the line's status updates the first time any command
                            // arrives from that line. Later calls find the subscription already in
                            // place and do nothing.
                            SubscribeToLineEvents(lineIndex);

                            // Commands for a disabled line are dropped without a reply. Command
                            // IDs not listed in the switch are ignored too.
                            if (TipsController.Current.LineControllers[lineIndex].Configuration.Enabled)
                            {
                                switch ((ddCommand)ev.Message.MessageID)
                                {
                                    case ddCommand.GetSystemStatus:
                                        ProcessDD_GetSystemStatus(lineIndex, ev);
                                        break;

                                    case ddCommand.ExecutePurge:
                                        ProcessDD_ExecutePurge(lineIndex, ev);
                                        break;

                                    case ddCommand.ClearPrintSystem:
                                        ProcessDD_ClearPrintSystem(lineIndex);
                                        break;

                                    case ddCommand.PrintDynamicData:
                                        ProcessDD_PrintDynamicData(lineIndex, ev);
                                        break;

                                    case ddCommand.StopJob:
                                        ProcessDD_StopJob(lineIndex, ev);
                                        break;

                                    case ddCommand.StartJob:
                                        ProcessDD_StartJob(lineIndex, ev);
                                        break;

                                    case ddCommand.InitializeStaticRecordData:
                                        ProcessDD_InitializeStaticRecordData(lineIndex, ev);
                                        break;
                                }
                            }
                        }
                        catch (ddException)
                        {
                            ev.SendMessageBack(lineIndex, false, ErrorType.Error, (int)ErrorAndWarningCodes.DD_Error, string.Empty);
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            FireErrorEvent((int)ErrorAndWarningCodes.DD_Error);
                        }
                    }

                    Thread.Sleep(20);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
                FireErrorEvent((int)ErrorAndWarningCodes.DD_Error);
            }
            finally
            {
                // Clears the flag however the loop ends, so the flag shows the thread is no longer
                // running.
                m_ddThreadRunning = false;
            }
        }

        //************************************************************
        // Method:    ProcessDD_InitializeStaticRecordData
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_InitializeStaticRecordData
        // Access:    private 
        // Parameter: int lineIndex
        // Parameter: ddEvent info
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_InitializeStaticRecordData(int lineIndex, ddEvent info)
        {
            // Sends one block of user-variable data to every printer on the line.
            Debug.Assert(info.Message is InitializeStaticRecordData, "Expected InitializeStaticRecordData message.");

            InitializeStaticRecordData msg = info.Message as InitializeStaticRecordData;
            // Null or empty data is ignored without a reply to the sender.
            if ((msg.Data == null) || (msg.Data.Length == 0))
            {
                return;
            }

            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            // Accepted only while the line is ReadyToPrint or Printing. Any other state gets a
            // CommandNotAllowed reply.
            if ((lineController.LineMonitor.CurrentStatus.State != ControllerState.ReadyToPrint) && (lineController.LineMonitor.CurrentStatus.State != ControllerState.Printing))
            {
                info.SendMessageBack(lineIndex, false, ErrorType.Error, (int)ErrorAndWarningCodes.CommandNotAllowed, string.Empty);
                return;
            }

            // Each printer gets the same data array.
            lineController.PrintControllers.ForEach(
                delegate(PrintController pc)
                {
                    pc.SendUserVariableValues(msg.Data);
                });
        }

        //************************************************************
        // Method:    ProcessDD_StartJob
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_StartJob
        // Access:    private 
        // Parameter: int lineIndex
        // Parameter: ddEvent info
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_StartJob(int lineIndex, ddEvent info)
        {
            // Starting a job is passed on to the line as an IO_StartJobEvent that carries the
            // original ddEvent, together with the requested job name.
            Debug.Assert(info.Message is StartJob, "Expected StartJob message.");

            StartJob msg = info.Message as StartJob;

            LineController lineController = TipsController.Current.LineControllers[lineIndex];

            IO_StartJobEvent ev = new IO_StartJobEvent(false, info);
            ev.JobName = msg.JobName;
            // Fired with the line's Guid, so only subscribers for that line receive it.
            EventManager.FireEvent(lineController.Configuration.Guid, ev);
        }

        //************************************************************
        // Method:    ProcessDD_StopJob
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_StopJob
        // Access:    private 
        // Parameter: int lineIndex
        // Parameter: ddEvent info
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_StopJob(int lineIndex, ddEvent info)
        {
            // Stopping fires IO_StopJobEvent for the line, then deactivates the line's buffer.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            EventManager.FireEvent(lineController.Configuration.Guid, new IO_StopJobEvent());

            // Once deactivated, PrintDynamicData answers CommandNotAllowed and page-printed events
            // are ignored. ReceivedReadyToPrint activates the buffer again.
            _queues[lineIndex].Deactivate();
        }

        //************************************************************
        // Method:    ProcessDD_PrintDynamicData
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_PrintDynamicData
        // Access:    private 
        // Parameter: int lineIndex
        // Parameter: ddEvent info
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_PrintDynamicData(int lineIndex, ddEvent info)
        {
            // Adds one page of dynamic data to the line buffer, then sends pages to every printer
            // that has room.
            Debug.Assert(info.Message is PrintDynamicData, "Expected PrintDynamicData message.");

            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            // Needs the line to be ReadyToPrint or Printing and the buffer to be activated.
            // Otherwise the page is refused with CommandNotAllowed and is not buffered.
            if (((lineController.LineMonitor.CurrentStatus.State != ControllerState.ReadyToPrint)
                && (lineController.LineMonitor.CurrentStatus.State != ControllerState.Printing))
                || !_queues[lineIndex].IsActivated)
            {
                info.SendMessageBack(lineIndex, false, ErrorType.Error, (int)ErrorAndWarningCodes.CommandNotAllowed, string.Empty);
                return;
            }

            DDQueueItem item = new DDQueueItem();
            item.Data = (info.Message as PrintDynamicData).Data;

            lock (_queues[lineIndex])
            {
                // The add and the log are done under the buffer lock, so the logged queue size and
                // page number belong to this add.
                _queues[lineIndex].Add(item);
                // NumBuffersRemaining is logged as a colon-joined list, one number per printer.
                List<int> printersRemaining = new List<int>(_queues[lineIndex].NumBuffersRemaining);
                List<string> printers = printersRemaining.ConvertAll(num => num.ToString());
                // The page number logged is the buffer's NextPageNumber minus one.
                Logger.AddLog(LogType.Debug, lineController.Configuration.ShortName, "DD_NewPage: LineIndex({0}), QSize({1}), PageNum({2}), AutoRefill({3})", lineIndex, _queues[lineIndex].Count, _queues[lineIndex].NextPageNumber - 1u, String.Join(":", printers.ToArray()));
            }

            // _syncRoot is the lock OnPrintControllerReadyToPrint uses, so this refill and the
            // printed-page refill never run together.
            lock (_syncRoot)
            {
                foreach (PrintController pc in lineController.PrintControllers)
                {
                    // Sends pages to each printer until it has no page left to take or no free
                    // buffer. For example, with 3 queued pages and 2 free buffers on a printer, 2
                    // pages go out and the third waits for a printed-page event.
                    while (_queues[lineIndex].HasAvailablePage(pc) && _queues[lineIndex].GetNumBuffersAvailable(pc) > 0)
                    {
                        SendPrintRecord(lineIndex, pc);
                    }
                }
            }
        }

        //************************************************************
        // Method:    ProcessDD_ClearPrintSystem
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_ClearPrintSystem
        // Access:    private 
        // Parameter: int lineIndex
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_ClearPrintSystem(int lineIndex)
        {
            // Clears each printer and resets its print monitor, then empties the line buffer
            // through Reset. No reply is sent to the client.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            lineController.PrintControllers.ForEach(delegate(PrintController pc)
            {
                pc.ClearPrintSystem();
                pc.PrintMonitor.Reset();
            });

            // Reset also clears purge progress for every line and throws if the processor is
            // disposed.
            Reset(lineIndex);
        }

        //************************************************************
        // Method:    ProcessDD_GetSystemStatus
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_GetSystemStatus
        // Access:    private 
        // Parameter: int lineIndex
        // Parameter: ddEvent info
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_GetSystemStatus(int lineIndex, ddEvent info)
        {
            // Answers only the client that asked, through its own proxy. OnUpdateStatus, by
            // contrast, broadcasts to all connections on the line.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            // A printing line takes data too, so it is ready, as in OnUpdateStatus.
            ControllerState state = lineController.LineMonitor.CurrentStatus.State;
            bool readyToPrint = (state == ControllerState.ReadyToPrint) || (state == ControllerState.Printing);
            if (readyToPrint)
            {
                // The fully qualified name picks this namespace's SystemReady type.
                IddCommand ddCommand = new LorneZo.DynamicData.SystemReady();
                LogCommandInfo(ddCommand, info.Proxy);
                info.Proxy.SendMessage(ddCommand);
            }
            else
            {
                IddCommand ddCommand = new LorneZo.DynamicData.SystemNotReady();
                LogCommandInfo(ddCommand, info.Proxy);
                info.Proxy.SendMessage(ddCommand);
            }
            // Records what was just sent so that OnUpdateStatus only reports changes.
            _readyStatus[lineIndex] = readyToPrint;
        }

        //************************************************************
        // Method:    ProcessDD_ExecutePurge
        // FullName:  LorneZo.DynamicDataProcessor.ProcessDD_ExecutePurge
        // Access:    private 
        // Parameter: int lineIndex
        // Parameter: ddEvent info
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void ProcessDD_ExecutePurge(int lineIndex, ddEvent info)
        {
            // Starts a pen purge on every printer of the line. Completion is reported later by
            // OnPurgeDone, not here.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            // Progress is cleared before the purges start, so reports left over from an earlier
            // cycle do not count.
            _purgeResult.Clear();

            lineController.PrintControllers.ForEach(delegate(PrintController pc)
            {
                pc.PurgePens();
            });
        }

        //************************************************************
        // Method:    OnPurgeDone
        // FullName:  LorneZo.DynamicDataProcessor.OnPurgeDone
        // Access:    private 
        // Parameter: object eventData
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void OnPurgeDone(object eventData)
        {
            // Runs once per printer purge. When the number of printers that reported matches the
            // printer count on the reporting printer's line, one PurgeCycleCompleted is sent to
            // that line.
            PurgeDoneEvent ev = eventData as PurgeDoneEvent;

            // For example, on a line with printers numbered 1 to 3, the keys are 0, 1 and 2. After
            // the third report the count is 3 and the completion is sent.
            _purgeResult[ev.PrintController.Configuration.Number - 1] = true;

            int lNum = ev.PrintController.Configuration.LineConfig.LineNumber;
            // Finds the line by its line number. The count check below indexes the list with the
            // result.
            int lIdx = TipsController.Current.LineControllers.FindIndex(lc => lc.Configuration.LineNumber == lNum);

            if (_purgeResult.Count == TipsController.Current.LineControllers[lIdx].PrintControllers.Count)
            {
                SendCommand(new PurgeCycleCompleted(), lNum);
                // Cleared after sending, so the next purge cycle starts from zero.
                _purgeResult.Clear();
            }
        }

        //************************************************************
        // Method:    OnErrorEvent
        // FullName:  LorneZo.DynamicDataProcessor.OnErrorEvent
        // Access:    private 
        // Parameter: object eventData
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void OnErrorEvent(object eventData)
        {
            // Passes some printer errors and warnings on to the line's clients as imager messages.
            ErrorEvent ev = (ErrorEvent)eventData;
       
            int idx = TipsController.Current.LineControllers.FindIndex(lc => lc.Configuration.Guid == ev.LineId);
            // Events for unknown or disabled lines are ignored.
            if ((idx == -1) || !TipsController.Current.LineControllers[idx].Configuration.Enabled)
            {
                return;
            }

            // Events that clear an error produce no message.
            if (!ev.Clear)
            {
                LineController lc = TipsController.Current.LineControllers.Find(l => (l.Configuration.Guid == ev.LineId));

                IddCommand outMsg = null;

                // A firmware error is forwarded as ImagerError with the firmware's own code.
                if ((ev.ErrorType == ErrorType.Error) && (ev.ErrorCode == ErrorAndWarningCodes.FIRMWARE_ERROR_CODE /*Firmware Error*/))
                {
                    outMsg = new ImagerError(ev.FirmwareErrorCode);
                }
                else if (ev.ErrorType == ErrorType.Warning)
                {
                    // A firmware warning is forwarded with the firmware's code.
                    if (ev.ErrorCode == ErrorAndWarningCodes.FIRMWARE_WARNING_CODE)    // Firmware warning
                    {
                        outMsg = new ImagerWarning(ev.FirmwareErrorCode);
                    }
                    else if ((ev.ErrorCode == (int)ErrorAndWarningCodes.HeadTemperatureRange) 
                        || (ev.ErrorCode == (int)ErrorAndWarningCodes.DvsRotationLimit))
                    {
                        outMsg = new ImagerWarning((uint)ev.ErrorCode);
                    }
                }

                if (outMsg != null)
                {
                    SendCommand(outMsg, lc.Configuration.LineNumber);
                }
            }
        }

        //************************************************************
        // Method:    OnPrintControllerReadyToPrint
        // FullName:  LorneZo.DynamicDataProcessor.OnPrintControllerReadyToPrint
        // Access:    private 
        // Parameter: object eventData
        // Returns:   void
        // Qualifier:
        //************************************************************
        private void OnPrintControllerReadyToPrint(object eventData)
        {
            // Handles one printer's page-printed event. It may tell clients that every printer has
            // printed the page, frees a buffer on that printer, drops finished pages and refills
            // the printer.
            lock(_syncRoot)
            {
                PrintController.PagePrintedEvent e = (PrintController.PagePrintedEvent)eventData;
                int lIdx = e.LineNumber - 1;
                // Ignored when the line is disabled or its buffer is deactivated, for example
                // after StopJob.
                if (!TipsController.Current.LineControllers[lIdx].Configuration.Enabled || !_queues[lIdx].IsActivated)
                {
                    return;
                }

                PrintController printController = TipsController.Current.LineControllers[lIdx].PrintControllers.Find(pc => pc.Configuration.Guid == e.PrintControllerGuid);
                // Printer numbers are also 1-based, so printer 2 uses slot 1 in the buffer.
                int pIdx = printController.Configuration.Number - 1;

                if (e.PagePrinted)
                {
                    // Only events that report a printed page can trigger the PagePrinted reply.
                    SendResponseIfAllPrinted(e, lIdx);
                }

                //  Increment the number of buffers available for this printer.
                _queues[lIdx].IncrementNumBuffersAvailable(pIdx);

                // Removing a page is attempted only when the buffer holds pages. The log entry is
                // written only when the call returns true.
                if ((_queues[lIdx].Count > 0) && _queues[lIdx].MarkPrintedAndPurge(pIdx, e.PageId))
                {
                    Logger.AddLog(LogType.Debug, printController.Configuration.ShortName, "DD_RemovePage: LineIndex({0}), QSize({1}), PageNum({2})", lIdx, _queues[lIdx].Count, e.PageId);
                }

                // Refills this printer alone, up to its free buffers, with the same condition
                // PrintDynamicData uses.
                while (_queues[lIdx].HasAvailablePage(printController) && _queues[lIdx].GetNumBuffersAvailable(printController) > 0)
                {
                    _queues[lIdx].SendNextPage(printController);
                }
            }
        }

        //************************************************************
        // Method:    FireErrorEvent
        // FullName:  LorneZo.DynamicDataProcessor.FireErrorEvent
        // Access:    private static 
        // Parameter: int errorCode
        // Returns:   void
        // Qualifier:
        //************************************************************
        private static void FireErrorEvent(int errorCode)
        {
            // Always logged, even when the error event below is suppressed.
            Logger.AddLog(LogType.Error, "DD", ErrorAndWarningCodes.GetDescription((int)ErrorAndWarningCodes.DynamicDataError, (uint)errorCode));

            // HideDDErrors suppresses only the app-wide error event, not the log entry.
            if (TipsController.Current.Configuration.HideDDErrors)
            {
                return;
            }

            // Raised as a non-cleared Error with an empty line Guid.
            EventManager.FireEvent(Guid.Empty, new ErrorEvent(errorCode, ErrorType.Error, TipsController.Current.Configuration.Name, Guid.Empty, false));
        }

        /// <summary>
        /// Sends at most one page to one printer. Nothing is sent when the line is disabled, the
        /// buffer is inactive or the buffer is empty.
        /// </summary>
        internal void SendPrintRecord(int lineIndex, PrintController printController)
        {
            if (!TipsController.Current.LineControllers[lineIndex].Configuration.Enabled || !_queues[lineIndex].IsActivated)
            {
                return;
            }

            if (_queues[lineIndex].Count > 0)
            {
                _queues[lineIndex].SendNextPage(printController);
            }
        }

        /// <summary>
        /// Broadcasts a SystemReady or SystemNotReady change for a line. It runs only for lines
        /// that SubscribeToLineEvents has subscribed.
        /// </summary>
        private void OnUpdateStatus(object eventData)
        {
            UpdateStatusEvent ev = (eventData as UpdateStatusEvent);
            LineController lc = TipsController.Current.LineControllers.Find(l => (l.Configuration.Guid == ev.Guid));
            if ((lc != null) && lc.Configuration.Enabled)
            {
                // The status slot and buffer index come from the 1-based line number.
                int lineIndex = lc.Configuration.LineNumber - 1;
                // A line that is Configuring has its buffer and all purge progress cleared on
                // every status update.
                if (lc.LineMonitor.CurrentStatus.State == ControllerState.Configuring)
                {
                    Reset(lineIndex);
                }

                // Printing counts as ready, as in ProcessDD_GetSystemStatus.
                bool readyToPrint = (lc.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint)
                    || (lc.LineMonitor.CurrentStatus.State == ControllerState.Printing);

                // Sends only on the first update or on a change. For example, going from
                // ReadyToPrint to Printing sends nothing, and a later drop to any other state
                // sends SystemNotReady once.
                if (!_readyStatus[lineIndex].HasValue || (_readyStatus[lineIndex] != readyToPrint))
                {
                    IddCommand cmd = !readyToPrint ? (IddCommand)new SystemNotReady() : (IddCommand)new SystemReady();
                    SendCommand(cmd, lc.Configuration.LineNumber);
                    _readyStatus[lineIndex] = readyToPrint;
                }
            }
        }
            
        /// <summary>
        /// Subscribes the processor to UpdateStatusEvent for this line only if it is not already
        /// subscribed, so calling it on every command adds no duplicates.
        /// </summary>
        private void SubscribeToLineEvents(int lineIndex)
        {
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            if (!EventManager.IsSubscribed(lineController.Configuration.Guid, typeof(UpdateStatusEvent), this))
            {
                EventManager.Subscribe(lineController.Configuration.Guid, typeof(UpdateStatusEvent), this, OnUpdateStatus);
            }  
        }

        /// <summary>
        /// Restarts the line from an empty buffer, activates it with one slot per printer, and
        /// offers the first queued page to the printer that became ready.
        /// </summary>
        internal void ReceivedReadyToPrint(int lineNumber, PrintController printController)
        {
            int lineIndex = lineNumber - 1;
            LineController lineController = TipsController.Current.LineControllers[lineIndex];

            // Reset runs before Activate, so any pages queued earlier are dropped.
            Reset(lineIndex);
            _queues[lineIndex].Activate(lineController.PrintControllers.Count);
        
            SendPrintRecord(lineIndex, printController);
        }

        /// <summary>
        /// Sends PagePrinted once every printer on the line reports this page ID as printed. For
        /// example, with two printers, the first report finds the other printer missing and sends
        /// nothing, and the second sends the reply.
        /// </summary>
        private static void SendResponseIfAllPrinted(PrintController.PagePrintedEvent info, int lineIndex)
        {
            bool allPrinted = true;
            LineController lineController = TipsController.Current.LineControllers[lineIndex];

            foreach (PrintController pc in lineController.PrintControllers)
            {
                if (!pc.PrintMonitor.HasPrintedPage(info.PageId))
                {
                    allPrinted = false;
                    break;
                }
            }

            if (allPrinted)
            {
                SendCommand(new PagePrinted(), lineController.Configuration.LineNumber);
            }
        }

        /// <summary>
        /// Broadcasts to every Ethernet client on the line and to the line's serial port if it is
        /// connected.
        /// </summary>
        private static void SendCommand(IddCommand msg, int lineNumber)
        {
            // Socket servers are indexed from zero (line number minus one), while ComPortManager
            // below is indexed by the line number itself.
            List<ddSocketClient> clients = ddSocketManager.Current.SocketServers[lineNumber - 1].GetConnections().OfType<ddSocketClient>().ToList();
            foreach (ddSocketClient client in clients)
            {
                Logger.AddLog(LogType.Debug, LogName, "Sending {0} to {1}:{2} ethernet connection. LineNumber:{3}.", msg.Name, client.ServerIpAddress, client.ServerPortNumber, lineNumber);
                client.SendMessage(msg);
            }

            // A missing or disconnected port is skipped, so the message may reach only Ethernet
            // clients or none at all.
            ComPortClient port = ComPortManager.Current[lineNumber];
            if (port != null && port.IsConnected())
            {
                Logger.AddLog(LogType.Debug, LogName, "Sending {0} to {1} serial connection. LineNumber:{2}.", msg.Name, port.Port.PortName, lineNumber);
                port.SendMessage(msg);
            }
        }

        /// <summary>
        /// Logs which connection a direct reply goes to. A proxy that is neither a serial port nor
        /// a socket leaves the description empty.
        /// </summary>
        private void LogCommandInfo(IddCommand cmd, IDDProxy proxy)
        {
            string commInfo = "";
            if(proxy is ComPortClient)
            {
                ComPortClient port = (ComPortClient)proxy;
                if (port.IsConnected())
                {
                    commInfo = string.Format("Serial Port: {0}", port.Port.PortName);
                }else{
                    commInfo = string.Format("Serial Port: NotConnected");
                }
            }

            if (proxy is ddSocket)
            {
                ddSocket socket = (ddSocket)proxy;
                if (socket.IsConnected())
                {
                    commInfo = string.Format("Ethernet IP Address: {0}", socket.IPEndPoint);
                }
                else
                {
                    commInfo = string.Format("Ethernet NotConnected");
                }
            }
            Logger.AddLog(LogType.Debug, LogName, "Sending {0} to {1}", cmd.Name,commInfo);

        }

    }
}
