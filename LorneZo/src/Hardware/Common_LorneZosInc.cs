/*
 * Defines plain data classes, each carrying the payload of one kind of notification: job lists,
 * line restarts, production and operations records, error raising, clearing and acknowledgement,
 * stack light requests, job load and unload, controller IO states, and start or stop requests from
 * IO, remote or auto-load sources. Most classes take every value in the constructor and expose it
 * through getters with no public setter, so a receiver cannot change what the sender put in. A few
 * request classes instead have publicly settable properties, including a Handled flag that any
 * holder can set. PrintControllerIOStatesEvent is the only class that holds collections and has
 * methods that fill and query them.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using V4Communications;
using LorneZo.Hardware;
using LorneZo.Jobs;
using LorneZo.Utilities;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Brarimex;
using static V4Communications.V4Messages;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Xml.Xsl;
using Garvaren.Interface;


namespace LorneZo.Hardware
{
    #region Print Job List (PrintController)

    /// <summary>
    /// Carries a list of job descriptions. The constructor keeps the list reference it is given
    /// rather than a copy, so PrintJobs returns that same object and any later change by the caller
    /// shows through to readers. A null list is stored as it is.
    /// </summary>
    public class PrintJobsListEvent
    {
        /// <summary>
        /// Describes one job with a file name, a size and a name. All three are fixed at
        /// construction and have no setters. The size is a uint, so it cannot be negative.
        /// </summary>
        public class PrintJobInfo
        {
            string m_filename;
            uint m_fileSize;
            string m_name;

            public string Filename { get { return m_filename; } }
            public uint FileSize { get { return m_fileSize; } }
            public string Name { get { return m_name; } }

            public PrintJobInfo(string filename, uint fileSize, string name)
            {
                m_filename = filename;
                m_fileSize = fileSize;
                m_name = name;
            }
        }

        List<PrintJobInfo> printJobs;
        public List<PrintJobInfo> PrintJobs
        {
            get { return printJobs; }
        }

        public PrintJobsListEvent(List<PrintJobInfo> jobs)
        {
            printJobs = jobs;
        }
    }
    #endregion

    #region Restart Line
    /// <summary>
    /// Identifies the restarted line by its Guid alone and carries no other state.
    /// </summary>
    public class LineRestartedEvent
    {
        Guid m_lineId;

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public LineRestartedEvent(Guid lineId)
        {
            m_lineId = lineId;
        }
    }
    #endregion

    #region Start Controller
    /// <summary>
    /// Has no fields or members, so an instance carries no data; a receiver learns everything from
    /// its type.
    /// </summary>
    public class StartControllerEvent
    {

    }
    #endregion

    #region Production Records
    /// <summary>
    /// Wraps a single ProductionRecord reference that is fixed at construction. The class name is
    /// spelled as declared, and code that refers to the type must use that spelling.
    /// </summary>
    public class ProductionRecoredAddedEvent
    {
        private ProductionRecord m_record;

        public ProductionRecord Record
        {
            get { return m_record; }
        }

        public ProductionRecoredAddedEvent(ProductionRecord record)
        {
            m_record = record;
        }
    }
    #endregion

    #region vOPERATIONS Records
    /// <summary>
    /// Has the same shape as ProductionRecoredAddedEvent, but wraps an OperationsRecord.
    /// </summary>
    public class OperationsRecoredAddedEvent
    {
        private OperationsRecord m_record;

        public OperationsRecord Record
        {
            get { return m_record; }
        }

        public OperationsRecoredAddedEvent(OperationsRecord record)
        {
            m_record = record;
        }
    }
    #endregion

    #region Send Hardware Configuration
    /// <summary>
    /// Carries only a Guid, which the constructor takes and Id returns unchanged.
    /// </summary>
    public class SendHardwareConfigurationEvent
    {
        Guid m_id;

        public Guid Id
        {
            get { return m_id; }
        }

        public SendHardwareConfigurationEvent(Guid id)
        {
            m_id = id;
        }
    }
    #endregion

    #region Send Logging Information
    /// <summary>
    /// Has the same single-Guid shape as SendHardwareConfigurationEvent. Only the type tells the
    /// two apart.
    /// </summary>
    public class SendLoggingInformationEvent
    {
        Guid m_id;

        public Guid Id
        {
            get { return m_id; }
        }

        public SendLoggingInformationEvent(Guid id)
        {
            m_id = id;
        }
    }
    #endregion

    #region Purge Pens

    /// <summary>
    /// Names the target line by Guid. The class itself holds no purge settings.
    /// </summary>
    public class PurgePensEvent
    {
        Guid m_lineId;

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public PurgePensEvent(Guid lineId)
        {
            m_lineId = lineId;
        }
    }

    #endregion

    #region Adjust Pen Offset

    /// <summary>
    /// Carries only a Guid, which is fixed at construction.
    /// </summary>
    public class AdjustPenOffsetEvent
    {
        Guid m_id;

        public Guid Id
        {
            get { return m_id; }
        }

        public AdjustPenOffsetEvent(Guid id)
        {
            m_id = id;
        }
    }

    #endregion

    #region Error Event

    /// <summary>
    /// Bundles an application error code, a firmware error code, an ErrorType, a source string, a
    /// line Guid and a Clear flag. All six are set in a constructor and have no setters, so they
    /// stay fixed after construction.
    /// </summary>
    public class ErrorEvent
    {
        int m_errorCode;
        uint m_firmwareErrorCode;
        ErrorType m_errorType;
        string m_source;
        Guid m_lineId;
        bool m_clear;

        public int ErrorCode
        {
            get { return m_errorCode; }
        }

        public uint FirmwareErrorCode
        {
            get { return m_firmwareErrorCode; }
        }

        public ErrorType ErrorType
        {
            get { return m_errorType; }
        }

        public string Source
        {
            get { return m_source; }
        }

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public bool Clear
        {
            get { return m_clear; }
        }

        /// <summary>
        /// Sets the firmware code to 0. A receiver that sees 0 cannot tell this constructor apart
        /// from the other one called with an explicit 0.
        /// </summary>
        public ErrorEvent(int errorCode, ErrorType type, string source, Guid lineId, bool clear)
        {
            m_errorCode = errorCode;
            m_firmwareErrorCode = 0;
            m_errorType = type;
            m_source = source;
            m_lineId = lineId;
            m_clear = clear;
        }

        public ErrorEvent(int errorCode, uint firmwareErrorCode, ErrorType type, string source, Guid lineId, bool clear)
        {
            m_errorCode = errorCode;
            m_firmwareErrorCode = firmwareErrorCode;
            m_errorType = type;
            m_source = source;
            m_lineId = lineId;
            m_clear = clear;
        }
    }

    #endregion

    #region Error Added
    /// <summary>
    /// Both properties have private setters and are assigned only in the constructor. This keeps
    /// the values fixed after construction, as with the field-backed classes. Repeated is stored
    /// exactly as the caller passes it; this class does not compute it.
    /// </summary>
    public class ErrorAddedEvent
    {
        public ErrorRecord ErrorRecord
        {
            get;
            private set;
        }

        public bool Repeated
        {
            get;
            private set;
        }

        public ErrorAddedEvent(ErrorRecord record, bool repeated)
        {
            ErrorRecord = record;
            Repeated = repeated;
        }
    }
    #endregion

    #region Error Cleared
    /// <summary>
    /// Wraps an ErrorRecord fixed at construction. ErrorAcknowledgedEvent and ErrorPopupEvent have
    /// the same shape, so only the type says which of the three happened.
    /// </summary>
    public class ErrorClearedEvent
    {
        private ErrorRecord m_errorRecord;

        public ErrorRecord ErrorRecord
        {
            get { return m_errorRecord; }
        }

        public ErrorClearedEvent(ErrorRecord record)
        {
            m_errorRecord = record;
        }
    }
    #endregion

    #region Error Acknowledged
    /// <summary>
    /// Has the same shape as ErrorClearedEvent; only the type differs.
    /// </summary>
    public class ErrorAcknowledgedEvent
    {
        private ErrorRecord m_errorRecord;

        public ErrorRecord ErrorRecord
        {
            get { return m_errorRecord; }
        }

        public ErrorAcknowledgedEvent(ErrorRecord record)
        {
            m_errorRecord = record;
        }
    }

    #endregion

    #region Error Popup
    /// <summary>
    /// Has the same shape as ErrorClearedEvent; only the type differs.
    /// </summary>
    public class ErrorPopupEvent
    {
        private ErrorRecord m_errorRecord;

        public ErrorRecord ErrorRecord
        {
            get { return m_errorRecord; }
        }

        public ErrorPopupEvent(ErrorRecord record)
        {
            m_errorRecord = record;
        }
    }
    #endregion

    #region Stack Light Control
    /// <summary>
    /// Requests a state for one stack light output on one line. It can carry an ErrorType alongside
    /// the request.
    /// </summary>
    public class StackLightControlEvent
    {
        private Guid m_lineId;
        private StackLightOutput m_outputSelect;
        private StackLightState m_requestedState;
        private ErrorType m_errorType;

        public ErrorType ErrorType
        {
            get { return m_errorType; }
        }

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public StackLightOutput OutputSelect
        {
            get { return m_outputSelect; }
        }

        public StackLightState RequestedState
        {
            get { return m_requestedState; }
        }

        /// <summary>
        /// Sets the error type to ErrorType.Unknown when the caller gives none. A receiver that
        /// checks ErrorType therefore sees Unknown rather than a default enum value.
        /// </summary>
        public StackLightControlEvent(Guid lineId, StackLightOutput output, StackLightState state)
        {
            m_lineId = lineId;
            m_outputSelect = output;
            m_requestedState = state;
            m_errorType = ErrorType.Unknown;
        }

        public StackLightControlEvent(Guid lineId, StackLightOutput output, StackLightState state,ErrorType errorType)
        {
            m_lineId = lineId;
            m_outputSelect = output;
            m_requestedState = state;
            m_errorType = errorType;
        }
    }
    #endregion

    #region Job Loaded
    /// <summary>
    /// Pairs a line Guid with the JobFileInfo reference that was loaded. JobUnloadedEvent has the
    /// identical shape.
    /// </summary>
    public class JobLoadedEvent
    {
        Guid m_lineId;
        JobFileInfo m_jobInfo;

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public JobFileInfo Job
        {
            get { return m_jobInfo; }
        }

        public JobLoadedEvent(Guid lineId, JobFileInfo jobInfo)
        {
            m_lineId = lineId;
            m_jobInfo = jobInfo;
        }
    }
    #endregion

    #region Job Unloaded
    /// <summary>
    /// Has the same shape as JobLoadedEvent and differs only in type.
    /// </summary>
    public class JobUnloadedEvent
    {
        Guid m_lineId;
        JobFileInfo m_jobInfo;

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public JobFileInfo Job
        {
            get { return m_jobInfo; }
        }

        public JobUnloadedEvent(Guid lineId, JobFileInfo jobInfo)
        {
            m_lineId = lineId;
            m_jobInfo = jobInfo;
        }
    }

    #endregion

    #region Printing Stopped
    public class PrintingStoppedEvent
    {
        Guid m_lineId;

        public Guid LineId
        {
            get { return m_lineId; }
        }

        public PrintingStoppedEvent(Guid lineId)
        {
            m_lineId = lineId;
        }

    }
    #endregion

    #region Print Controller IO States
    /// <summary>
    /// Collects input and output states for one print controller, keyed by IO number. Inputs and
    /// outputs live in separate dictionaries, so input 3 and output 3 never collide.
    /// </summary>
    public class PrintControllerIOStatesEvent
    {
        Guid m_printControllerId;
        Dictionary<int, bool> m_inputValues;
        Dictionary<int, bool> m_outputValues;

        public Guid PrintControllerId
        {
            get { return m_printControllerId; }
        }

        public PrintControllerIOStatesEvent(Guid id)
        {
            m_printControllerId = id;

            m_inputValues = new Dictionary<int, bool>();
            m_outputValues = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Inserts or overwrites, so duplicate numbers never throw. For example, AddInputValue(3,
        /// true) followed by AddInputValue(3, false) leaves input 3 false.
        /// </summary>
        public void AddInputValue(int inputNumber, bool value)
        {
            if (m_inputValues.ContainsKey(inputNumber))
            {
                m_inputValues[inputNumber] = value;
            }
            else
            {
                m_inputValues.Add(inputNumber, value);
            }
        }

        /// <summary>
        /// Uses the same insert-or-overwrite rule as AddInputValue, applied to the output
        /// dictionary.
        /// </summary>
        public void AddOutputValue(int outputNumber, bool value)
        {
            if (m_outputValues.ContainsKey(outputNumber))
            {
                m_outputValues[outputNumber] = value;
            }
            else
            {
                m_outputValues.Add(outputNumber, value);
            }
        }

        /// <summary>
        /// TryGetValue sets val to false when the key is missing. An input that was never added
        /// therefore reads the same as one reported off, so GetInputValue(7) returns false when
        /// only input 3 was added.
        /// </summary>
        public bool GetInputValue(int inputNumber)
        {
            bool val = false;
            m_inputValues.TryGetValue(inputNumber, out val);
            return val;
        }

        /// <summary>
        /// A missing output number reads as false, the same way as for inputs.
        /// </summary>
        public bool GetOutputValue(int outputNumber)
        {
            bool val = false;
            m_outputValues.TryGetValue(outputNumber, out val);
            return val;
        }

    }
    #endregion

    #region IO Configuration Changed
    public class IOConfigurationChangedEvent
    {
        Guid m_id;

        public Guid Id
        {
            get { return m_id; }
        }

        public IOConfigurationChangedEvent(Guid id)
        {
            m_id = id;
        }

    }
    #endregion

    #region Alert Popup
    public class AlertPopupEvent
    {
        private string m_title;
        private string m_message;

        public string Title
        {
            get { return m_title; }
        }

        public string Message
        {
            get { return m_message; }
        }

        public AlertPopupEvent(string title, string message)
        {
            m_title = title;
            m_message = message;
        }
    }
    #endregion

    #region IO Start Job
    /// <summary>
    /// Sender and PromptUserVariables are fixed at construction. Handled and JobName stay publicly
    /// settable, so a receiver can mark the request handled or fill in the job name.
    /// </summary>
    public class IO_StartJobEvent
    {
        public bool Handled
        {
            get;
            set;
        }

        public string JobName
        {
            get;
            set;
        }

        public ISender Sender
        {
            get;
            private set;
        }

        public bool PromptUserVariables
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructor does not set JobName or Handled, so they start as null and false until
        /// someone assigns them.
        /// </summary>
        public IO_StartJobEvent(bool promptUserVariables, ISender sender)
        {
            Sender = sender;
            PromptUserVariables = promptUserVariables;
        }
    }

    #endregion

    #region IO Stop Job
    /// <summary>
    /// Holds only a settable Handled flag, which starts false.
    /// </summary>
    public class IO_StopJobEvent
    {
        public bool Handled
        {
            get;
            set;
        }
    }
    #endregion

    #region IO Clear System Errors and warnings
    /// <summary>
    /// Both properties are publicly settable. Source starts null and Handled starts false until
    /// assigned.
    /// </summary>
    public class IO_ClearSystemErrorsAndWarningsEvent
    {

        public bool Handled
        {
            get;
            set;
        }

        public string Source
        {
            get;
            set;
        }
    }
    #endregion

    #region Test
    /// <summary>
    /// All three counters are settable uints that start at 0 and have no range checks.
    /// </summary>
    public class TestEvent
    {
        public uint EncoderRate1
        {
            get;
            set;
        }

        public uint EncoderRate2
        {
            get;
            set;
        }

        public uint ErrorCounter
        {
            get;
            set;
        }
    }
    #endregion

    #region imagePrivewDataEvent
    /// <summary>
    /// Exposes public mutable fields rather than read-only properties, so any holder can replace
    /// Data or the controller number after construction.
    /// </summary>
    public class ImagePreviewDataEvent
    {

        public ImagePreviewData Data;
        public int PrintControllerNumber;

        public ImagePreviewDataEvent(ImagePreviewData data, int printControllerNumber)
        {
            Data = data;
            PrintControllerNumber = printControllerNumber;

        }
    }

    #endregion

    #region purgeDone
    /// <summary>
    /// Uses public fields like ImagePreviewDataEvent. It holds a reference to the PrintController
    /// object itself rather than an id or a number.
    /// </summary>
    public class PurgeDoneEvent
    {
        public PurgeDone Data;
        public PrintController PrintController;
        public PurgeDoneEvent(PurgeDone data, PrintController printController)
        {
            Data = data;
            PrintController = printController;
        }

    }

    #endregion

    #region Dir config changed
    /// <summary>
    /// The single settable property is named VericalResolution as declared, and callers must use
    /// that spelling.
    /// </summary>
    public class DirConfigChangedEvent
    {
        public VerticalResolution VericalResolution
        {
            get;
            set;
        }
    }

    #endregion

    #region Start remote xml job
    /// <summary>
    /// Identifies the line by an int number rather than the Guid that most other events here use.
    /// Both properties start at 0 and null.
    /// </summary>
    public class StartRemoteXMLJobEvent
    {
        public int LineNumber
        {
            get;
            set;
        }

        public string JobName
        {
            get;
            set;
        }
    }

    #endregion

    #region Start remote xml job completed
    /// <summary>
    /// Carries only the int line number, which starts at 0.
    /// </summary>
    public class StartJobCompletedEvent
    {
        public int LineNumber
        {
            get;
            set;
        }
    }

    #endregion

    #region Auto Load Job
    /// <summary>
    /// Every property is publicly settable. Until assigned, Handled and AutoStartPrint are false,
    /// JobFileInfo is null and LineGuid is Guid.Empty.
    /// </summary>
    public class AutoLoadJobEvent
    {
        public bool Handled
        {
            get;
            set;
        }

        public bool AutoStartPrint
        {
            get;
            set;
        }

        public JobFileInfo JobFileInfo
        {
            get;
            set;
        }

        public Guid LineGuid
        {
            get;
            set;
        }
    }
    #endregion

    #region Auto Load Stop Job
    /// <summary>
    /// Holds only a settable Handled flag, which starts false.
    /// </summary>
    public class AutoLoad_StopJobEvent
    {
        public bool Handled
        {
            get;
            set;
        }
    }
    #endregion
}
