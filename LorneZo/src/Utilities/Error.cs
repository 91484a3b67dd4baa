/*
 * Maps numeric error and warning codes to display text, and keeps the live set of error records
 * raised by hardware error events, with counts per line that drive the stack light. ErrorManager
 * is created once through CreateInstance and receives ErrorEvent messages from the event manager.
 * A raise goes through AddErrorRecord, which dedups on source and code, and a clear goes through
 * ClearErrorRecord; each change fires an added or cleared event and adjusts the ErrorCounts for
 * the record's line. Records the operator clears that carry a firmware code are parked in a second
 * list, so a repeat of the same firmware code revives the same record. OperationsRecord,
 * OperationsLog and ProductionRecord are separate history records written and read through the
 * serializer, and the log folds consecutive identical entries into one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using V4Communications;

namespace LorneZo.Utilities
{
    /// <summary>
    /// Codes from 1000 up are errors and codes from 2000 up are warnings. A code below either base,
    /// passed through GetDescription2, is treated as a firmware code and looked up in the
    /// V4Messages tables instead of the tables here.
    /// </summary>
    public class ErrorAndWarningCodes
    {
        /// <summary>
        /// The position of each entry must match its constant, because the index is the code minus
        /// 1000. Inserting an entry shifts every later description. The table has 25 entries (1000
        /// to 1024), so 1025 and 1026 find no entry and get the unknown text.
        /// </summary>
        static public string[] ERROR_MESSAGES = {
                                                    Properties.Resources.ErrorFirmware,                 //0
                                                    Properties.Resources.ErrorPenStallInkEmpty,         //1
                                                    Properties.Resources.ErrorPenTestError,             //2
                                                    Properties.Resources.ErrorPenDriverError,           //3 
                                                    Properties.Resources.ErrorBulkInkEmpty,             //4
                                                    Properties.Resources.ErrorEncoderMismatch,          //5
                                                    Properties.Resources.ErrorCompletedCountMismatch,   //6
                                                    Properties.Resources.ErrorJetEngineJobNameMismatch, //7
                                                    Properties.Resources.ErrorLoadedJobNameMismatch,    //8
                                                    Properties.Resources.ErrorPageSynchronization,      //9
                                                    Properties.Resources.ErrorOverSpeed,                //10
                                                    Properties.Resources.ErrorChecksum,                 //11
                                                    Properties.Resources.ErrorMissingJobSegment,        //12
                                                    Properties.Resources.ErrorUnexpected,               //13
                                                    Properties.Resources.ErrorInvalidVariable,          //14
                                                    Properties.Resources.ErrorInvalidStaticData,        //15
                                                    Properties.Resources.ErrorInvalidXml,               //16 
                                                    Properties.Resources.ErrorUnknownCommand,           //17
                                                    Properties.Resources.ErrorMissingVariable,          //18
                                                    Properties.Resources.ErrorIncompatibleImagerState,  //19
                                                    Properties.Resources.CartridgeIDMisread,            //20
                                                    Properties.Resources.ErrorInvalidParameter,         //21
                                                    Properties.Resources.ErrorOutOfMemory,              //22
                                                    Properties.Resources.ErrorLockedCartridgeMismatch,  //23
                                                    Properties.Resources.ErrorXmlJobExceeds2MB
                                                };

        /// <summary>
        /// Indexed by code minus 2000, with 17 entries covering 2000 to 2016. HeadTemperatureRange
        /// (2017) and DvsRotationLimit (2018) fall past the end and get the unknown text. The entry
        /// at index 4 is used as a format string.
        /// </summary>
        static public string[] WARNING_MESSAGES = { 
                                                      Properties.Resources.WarningFirmwareWarning,      //0
                                                      Properties.Resources.WarningPenStallInkLow,       //1 
                                                      Properties.Resources.WarningPenTestWarning,       //2
                                                      Properties.Resources.WarningPenDriverWarning,     //3
                                                      Properties.Resources.WarningJetEngineDisconnect,  //4
                                                      Properties.Resources.WarningNonJetFuelCartridge,  //5
                                                      Properties.Resources.WarninCartridgeMismatch,     //6
                                                      Properties.Resources.WarningJobNameMismatch,      //7 
                                                      Properties.Resources.WarningCorruptedJob,         //8
                                                      Properties.Resources.WarningCorruptedFile,        //9 
                                                      Properties.Resources.WarningUnableToLoadJob,      //10
                                                      Properties.Resources.WarningUnableToRunJob,       //11 
                                                      Properties.Resources.WarningInvalidLine,          //12
                                                      Properties.Resources.WarningBulkInkEmpty,         //13
                                                      Properties.Resources.WarningMissingJobs,          //14
                                                      Properties.Resources.WarningPrinterOffline,       //15
                                                      Properties.Resources.WarningPrinterBusy           //16
                                                  };

        /// <summary>
        /// Example: 1011 minus this base gives index 11, the checksum entry in ERROR_MESSAGES.
        /// </summary>
        public const int FIRST_ERROR_CODE = 1000;

        /// <summary>
        /// This has the same value as FIRST_ERROR_CODE. With a zero firmware code it indexes entry
        /// 0 of ERROR_MESSAGES like any other error; only a nonzero firmware code sends it to the
        /// firmware table.
        /// </summary>
        public const int FIRMWARE_ERROR_CODE = 1000;
        public const int PEN_STALL_INK_EMPTY_ERROR = 1001;
        public const int PEN_TEST_ERROR = 1002;
        public const int PEN_DRIVER_ERROR = 1003;
        public const int BULK_INK_EMPTY_ERROR = 1004;
        public const int ENCODER_MISMATCH_ERROR = 1005;
        public const int COMPLETED_COUNT_MISMATCH_ERROR = 1006;
        public const int JET_ENGINE_JOB_NAME_MISMATCH_ERROR = 1007;
        public const int LOADED_JOB_NAME_MISMATCH_ERROR = 1008;
        public const int PAGE_SYNCHRONIZATION_ERROR = 1009;
        public const int ENCODER_OVERSPEED_ERROR = 1010;
        public const int CHECKSUM_ERROR = 1011;
        public const int MISSING_JOBSEGMENT_ERROR = 1012;
        public const int UNEXPECTED_ERROR = 1013;
        public const int VARIABLE_ERROR = 1014;
        public const int INVALID_STATICDATA_ERROR = 1015;
        public const int INVALID_XML_ERROR = 1016;
        public const int UNKNOWN_COMMAND = 1017;
        public const int MISSING_VARIABLE_ERROR = 1018;
        public const int INCOMPATIBLE_IMAGER_STATE = 1019;
        public const int CARTRIDGE_ID_MISREAD = 1020;
        public const int INVALID_PARAMETER_ERROR = 1021;
        public const int OUT_OF_MEMORY_ERROR = 1022;
        public const int LOCKED_CARTRIDGE_MISMATCH_ERROR = 1023;
        public const int XML_JOB_EXCEEDS_2MB = 1024;
        public const int DynamicDataError = 1025;
        public const int ENCODER_CHECK_FAILED_ERROR = 1026;

        // Names the DynamicData and SimpleGarvaren code uses for the codes above.
        public const int E_DIR_CMD_CRC_ERROR = CHECKSUM_ERROR;
        public const int DD_Error = UNEXPECTED_ERROR;
        public const int CommandNotAllowed = INCOMPATIBLE_IMAGER_STATE;
        public const int E_OUT_OF_MEMORY = OUT_OF_MEMORY_ERROR;

        public const int FIRST_WARNING_CODE = 2000;

        /// <summary>
        /// This has the same value as FIRST_WARNING_CODE. With firmware code 0 it reads entry 0 of
        /// WARNING_MESSAGES; with a nonzero one it reads the V4Messages warning table.
        /// </summary>
        public const int FIRMWARE_WARNING_CODE = 2000;
        public const int PEN_STALL_INK_LOW_WARNING = 2001;
        public const int PEN_TEST_WARNING = 2002;
        public const int PEN_DRIVER_WARNING = 2003;
        public const int JET_ENGINE_DISCONNECT = 2004;
        public const int JET_FUEL_CARTRIDGE_WARNING = 2005;
        public const int CARTRIDGE_MISMATCH_WARNING = 2006;
        public const int JOBNAME_MISMATCH_WARNING = 2007;
        public const int CORRUPTED_JOB_WARNING = 2008;
        public const int CORRUPTED_FILE_WARNING = 2009;
        public const int UNABLE_LOAD_JOB = 2010;
        public const int UNABLE_RUN_JOB = 2011;
        public const int INVALID_LINE_WARNING = 2012;
        public const int BULK_INK_EMPTY_WARNING = 2013;
        public const int MISSING_JOBS_WARNING = 2014;
        public const int PRINTER_OFFLINE_WARNING = 2015;
        public const int PRINTER_BUSY_WARNING = 2016;
        public const int HeadTemperatureRange = 2017;
        public const int DvsRotationLimit = 2018;

        /// <summary>
        /// These aliases carry the same values as the warning codes they name, so they get the same
        /// description and compare equal to them in the error manager's code matching.
        /// </summary>
        public const int E_LOAD_REMOTE_JOB_ERROR = UNABLE_LOAD_JOB;
        public const int E_AUTO_START_JOB_TIMED_OUT = UNABLE_RUN_JOB;
        public const int E_LOADJOB_MISSING = MISSING_JOBS_WARNING;
        public const int E_LOADJOB_LINE_OFFLINE = PRINTER_OFFLINE_WARNING;
        public const int E_LOADJOB_LINE_BUSY = PRINTER_BUSY_WARNING;


        /// <summary>
        /// Chooses the text in a fixed order. A nonzero firmware code wins, and only 1000 or 2000
        /// may carry one. Otherwise the code is tested against the error table, then the warning
        /// table, and is reported as unknown if neither fits. Example: (1011, 0) gives
        /// ERROR_MESSAGES[11]. (1000, 7) gives V4Messages.ERROR_MESSAGES[7] if that table has more
        /// than 7 entries, and the formatted firmware-error text with 7 otherwise. (1011, 7) gives
        /// the unknown-error text filled with both numbers.
        /// </summary>
        public static string GetDescription( int code, uint firmwareCode )
        {
            // Firmware error
            if (firmwareCode > 0)
            {
                if (code == FIRMWARE_ERROR_CODE)
                {
                    // firmwareCode is unsigned, so only the upper bound needs checking before
                    // indexing.
                    if (firmwareCode < V4Messages.ERROR_MESSAGES.Length)
                        return V4Messages.ERROR_MESSAGES[firmwareCode];
                    else
                        return String.Format(global::LorneZo.Properties.Resources.FirmwareErrorCodeMessage, firmwareCode);
                }
                // Firmware warning
                else if (code == FIRMWARE_WARNING_CODE)
                {
                    if (firmwareCode < V4Messages.WARNING_MESSAGES.Length)
                        return V4Messages.WARNING_MESSAGES[firmwareCode];
                    else
                        return String.Format(global::LorneZo.Properties.Resources.FirmwareWarningCodeMessage, firmwareCode);
                }
                else
                {
                    // Any code other than the two firmware codes that arrives with a nonzero
                    // firmware code lands here, even a code that has its own entry in the local
                    // tables.
                    return String.Format(global::LorneZo.Properties.Resources.UnknownErrorMessage, code, firmwareCode);
                }
            }
            // TIPS error
            else if (code >= FIRST_ERROR_CODE && (code - FIRST_ERROR_CODE) < ERROR_MESSAGES.Length)
            {
                return ERROR_MESSAGES[code - FIRST_ERROR_CODE];
            }
            // TIPS warning
            else if (code >= FIRST_WARNING_CODE && (code - FIRST_WARNING_CODE) < WARNING_MESSAGES.Length)
            {
                // Only this warning goes through string.Format. Its argument is the label from the
                // current OEM settings, read at the time of the call.
                if (code == JET_ENGINE_DISCONNECT)
                    return string.Format(WARNING_MESSAGES[code - FIRST_WARNING_CODE], Configuration.OemSettings.Current.JetEngineLabel);
                else
                    return WARNING_MESSAGES[code - FIRST_WARNING_CODE];
            }
            else
            {
                // Reached for negative codes, for 1025 to 1999, and for codes past the warning
                // table such as 2017 and 2018.
                return String.Format(global::LorneZo.Properties.Resources.UnknownUIErrorMessage, code);
            }
        }

        /// <summary>
        /// Turns a typed code into a GetDescription call. On the error side, a code of 1000 or more
        /// is used as is, and anything lower becomes a firmware code under FIRMWARE_ERROR_CODE; the
        /// warning side works the same way with 2000. Example: (Warning, 5) becomes
        /// GetDescription(2000, 5), and (Error, 1004) becomes GetDescription(1004, 0). A zero code
        /// below the base becomes (1000, 0) or (2000, 0), which returns entry 0 of the local table.
        /// Any other error type gets a fixed English string.
        /// </summary>
        public static string GetDescription2(ErrorType errorType, uint code)
        {
            if (errorType == ErrorType.Error || errorType == ErrorType.InkError)
                if (code >= FIRST_ERROR_CODE)
                    return GetDescription((int)code, 0);
                else
                    return GetDescription(FIRST_ERROR_CODE, code);
            else if (errorType == ErrorType.Warning || errorType == ErrorType.InkWarning)
                if (code >= FIRST_WARNING_CODE)
                    return GetDescription((int)code, 0);
                else
                    return GetDescription(FIRST_WARNING_CODE, code);
            else
                return "No Error Description";
        }
    }

    /// <summary>
    /// Holds the number of active errors and warnings for one line. ErrorManager creates one per
    /// line on demand and never lets its own decrements take a count below zero.
    /// </summary>
    public class ErrorCounts
    {
        System.Guid m_lineId;
        int m_errors;
        int m_warnings;

        public int Errors
        {
            get { return m_errors; }
            set { m_errors = value; }
        }

        public int Warnings
        {
            get { return m_warnings; }
            set { m_warnings = value; }
        }

        public ErrorCounts(System.Guid lineId)
        {
            m_lineId = lineId;
            m_errors = 0;
            m_warnings = 0;
        }
    }

    public class ErrorManager
    {
        /// <summary>
        /// Current stays null until CreateInstance has run. Later calls to CreateInstance keep the
        /// first instance.
        /// </summary>
        static private ErrorManager m_errorManger = null;

        /// <summary>
        /// Holds the active records. ClearErrorRecord and PromoteErrorRecord move records between
        /// this list and m_clearedFirmwareErrors, and every move also adjusts m_lineErrorCounts so
        /// the counts follow this list.
        /// </summary>
        private List<ErrorRecord> m_errors = null;
        /// <summary>
        /// Receives only records the operator cleared while they carried a nonzero firmware code.
        /// AddErrorRecord consults this list so that a repeat of such an error revives the stored
        /// record instead of building a new one.
        /// </summary>
        private List<ErrorRecord> m_clearedFirmwareErrors = null;
        /// <summary>
        /// Filled lazily by GetErrorCounts. A line gets an entry as soon as anything asks about it,
        /// even if it has no errors.
        /// </summary>
        private Dictionary<System.Guid, ErrorCounts> m_lineErrorCounts = null;

        static public void CreateInstance()
        {
            if (m_errorManger == null)
                m_errorManger = new ErrorManager();
        }

        static public ErrorManager Current
        {
            get
            {
                return m_errorManger;
            }
        }

        public class DisplayMessageEvent
        {
            private string m_title;
            private string m_message;

            /// <summary>
            /// Both values are set only by the constructor and cannot change afterwards.
            /// </summary>
            public string Title { get { return m_title; } }
            public string Message { get { return m_message; } }

            public DisplayMessageEvent(string title, string message)
            {
                m_title = title;
                m_message = message;
            }
        }

        public List<ErrorRecord> Errors { get { return m_errors; } }

        //------------------------------------------------------------
        //
        // Constructor
        //
        //------------------------------------------------------------
        private ErrorManager() 
		{
			// The collections are created before the subscription below, so no handler call can
			// find them null.
			m_errors = new List<ErrorRecord>();
            m_clearedFirmwareErrors = new List<ErrorRecord>();
            m_lineErrorCounts = new Dictionary<System.Guid, ErrorCounts>();
			
            Brarimex.Messaging.EventManager.Register(this);
            // The subscription is keyed with Guid.Empty rather than a line id. The line for each
            // record comes from the event's own LineId.
            Brarimex.Messaging.EventManager.Subscribe(System.Guid.Empty, typeof(LorneZo.Hardware.ErrorEvent), this, OnErrorEvent);
		}

        //------------------------------------------------------------
        //
        // Event Handlers
        //
        //------------------------------------------------------------
        private void OnErrorEvent(object eventData)
        {
            LorneZo.Hardware.ErrorEvent errorEvent = (LorneZo.Hardware.ErrorEvent)eventData;

            // A clear is matched on source and code only, so its firmware code plays no part. A
            // clear with no matching active record is ignored.
            if (errorEvent.Clear)
            {
                ErrorRecord errorRecord = GetErrorRecord(errorEvent.Source, errorEvent.ErrorCode);
                if (errorRecord != null)
                {
                    //for Jet FW exceptions - these will only have cleared events sent when the firmware clears the error codes
                    //Note: Firmware clears error codes as soon as it finds a valid job, loads a valid job, and during prepare Jet Run
                    errorRecord.Action = ErrorAction.SysCleared;  
                    // The action must be set before this call, because ClearErrorRecord ignores
                    // records that are not marked as cleared. SysCleared records are not parked,
                    // so when the same error is raised again a new record is built.
                    ClearErrorRecord( errorRecord );
                }
            }
            else
            {
                // Every raise goes through AddErrorRecord, which decides whether this is a new
                // record, a repeat or a revival.
                AddErrorRecord(errorEvent.ErrorCode, errorEvent.FirmwareErrorCode, errorEvent.ErrorType, errorEvent.Source, errorEvent.LineId);
            }
        }

        /// <summary>
        /// Searches the active list only. Unlike GetErrorRecord, the firmware code must also match:
        /// ("Jet1", 1000, 7) is not reported when the active record holds firmware code 8.
        /// </summary>
        public bool IsErrorReported(string source, int code, uint firmwareErrorCode)
        {
            // Look through the list of errors to see if we have already registered this yet
            bool isFound = false;
            foreach (ErrorRecord errorRecord in m_errors)
            {
                if (errorRecord.Source == source && errorRecord.Code == code && errorRecord.FirmwareErrorCode == firmwareErrorCode)
                {
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        /// <summary>
        /// Does the same test keyed on the line instead of the source, so a match from any source
        /// on that line counts.
        /// </summary>
        public bool IsErrorReported( Guid lineID, int code, uint firmwareErrorCode )
        {
            // Look through the list of errors to see if we have already registered this yet
            bool isFound = false;
            foreach (ErrorRecord errorRecord in m_errors)
            {
                if (errorRecord.LineId == lineID && errorRecord.Code == code && errorRecord.FirmwareErrorCode == firmwareErrorCode)
                {
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        /// <summary>
        /// Searches the cleared list, with the firmware code included in the match. Records are
        /// added to that list only while their firmware code is nonzero, so a firmware code of 0
        /// normally finds no match.
        /// </summary>
        private bool IsErrorCleared(string source, int code, uint firmwareErrorCode)
        {
            // Look through the list of cleared errors to see if this one has been cleared
            bool isFound = false;
            foreach (ErrorRecord errorRecord in m_clearedFirmwareErrors)
            {
                if (errorRecord.Source == source && errorRecord.Code == code && errorRecord.FirmwareErrorCode == firmwareErrorCode)
                {
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        //------------------------------------------------------------
        private void AddErrorRecord(int code, uint firmwareErrorCode, ErrorType type, string source, System.Guid lineId)
        {
            // Firmware errors/warnings need special handling
            bool bProcessFirmwareError = false;
            // Records are deduplicated on source plus code; the firmware code only decides what
            // happens to a repeat. If there is no active record and no cleared match on this
            // firmware code, a new record is built. Otherwise, with a nonzero firmware code, an
            // active record is updated and announced again, or a parked record is revived. A
            // repeat with firmware code 0 is dropped without any event.
            if (firmwareErrorCode > 0)
                bProcessFirmwareError = true;

            // If we haven't seen this error, or warning before - create a new error record
            if (GetErrorRecord(source, code) == null && !IsErrorCleared(source, code, firmwareErrorCode))
            {
                // The record computes its description now, from the code and firmware code it is
                // given. The repeat branch below changes only FirmwareErrorCode, so the
                // description keeps the first firmware code's text.
                ErrorRecord errorRecord = new ErrorRecord(code, firmwareErrorCode, type, source, lineId);

                lock (m_errors)
                    m_errors.Add(errorRecord);

                // Bump up the error count for this line
                switch (errorRecord.ErrorType)
                {
                    // Types other than these four add the record without changing either count.
                    case ErrorType.Error:
                    case ErrorType.InkError:
                        IncrementErrorCount(lineId);
                        break;
                    case ErrorType.Warning:
                    case ErrorType.InkWarning:
                        IncrementWarningCount(lineId);
                        break;
                    default:
                        break;
                }

                // The false flag marks a first report; the repeat branch below passes true.
                Brarimex.Messaging.EventManager.FireEvent(errorRecord.LineId, new LorneZo.Hardware.ErrorAddedEvent(errorRecord, false));
            }
            // Otherwise, we've seen it before.  Check for firmware code errors
            else if (bProcessFirmwareError)
            {
                // Find the previous error and see if a firmware error code has been registered yet
                ErrorRecord errorRecord = GetErrorRecord(source, code);

                // A record is found here when an active record with this source and code exists.
                // If none is found, the new-record test failed only because the cleared list held
                // a match.
                if (errorRecord != null)
                {
                    // If error has brand new firmware code assigned, process it
                    if (errorRecord.FirmwareErrorCode != firmwareErrorCode)
                    {
                        // Example: the active record is ("Jet1", 1000, 7) and a raise arrives with
                        // firmware code 9. The same record and count are kept, and the record now
                        // holds 9.
                        errorRecord.FirmwareErrorCode = firmwareErrorCode;
                    }
                    // Otherwise, it's just a repeat of the same error

                    Brarimex.Messaging.EventManager.FireEvent(errorRecord.LineId, new LorneZo.Hardware.ErrorAddedEvent(errorRecord, true));
                }
                else
                {
                    // Example: ("Jet1", 1000, 7) was cleared by the operator and is then raised
                    // again with 7. There is no active record, and the cleared match blocks a new
                    // one, so the parked record is found here by source and code and moved back.
                    errorRecord = GetClearedErrorRecord(source, code);
                    if (errorRecord != null)
                    {
                        // Promotion requires the record's action to still be a cleared one. That
                        // holds here, because records in the cleared list keep OpCleared.
                        PromoteErrorRecord(errorRecord);
                        Brarimex.Messaging.EventManager.FireEvent(errorRecord.LineId, new LorneZo.Hardware.ErrorAddedEvent(errorRecord, false));
                    }
                }

            }
        }

        //------------------------------------------------------------
        private ErrorRecord GetErrorRecord(string source, int code)
        {
            // Returns the first active record with this code and source, or null. The firmware
            // code and line are not compared.
            ErrorRecord errorRecord = null;
            foreach (ErrorRecord erec in m_errors)
            {
                if (erec.Code == code && erec.Source == source)
                {
                    errorRecord = erec;
                    break;
                }
            }
            return errorRecord;
        }

        private ErrorRecord GetClearedErrorRecord(string source, int code)
        {
            // Searches the cleared list with the same rule as GetErrorRecord: the first match on
            // code and source, with the firmware code ignored.
            ErrorRecord errorRecord = null;
            foreach (ErrorRecord erec in m_clearedFirmwareErrors)
            {
                if (erec.Code == code && erec.Source == source)
                {
                    errorRecord = erec;
                    break;
                }
            }
            return errorRecord;
        }

        //------------------------------------------------------------
        public void ClearErrorRecord(ErrorRecord record)
        {
            // Don't remove it if it doesn't exist
            if (record != null)
            {
                // Add the firmware errors to our list of cleared errors
                // if the user told us it's OK to clear it
                if (record.Action == ErrorAction.OpCleared || record.Action == ErrorAction.SysCleared)
                {
                    // Only operator clears of records with a firmware code are parked. System
                    // clears, and clears of records with firmware code 0, are dropped entirely, so
                    // the next raise of that error starts a fresh record.
                    if (record.Action == ErrorAction.OpCleared && record.FirmwareErrorCode > 0)
                        lock (m_clearedFirmwareErrors)
                            m_clearedFirmwareErrors.Add(record);

                    // Erase it from our list of recently seen errors
                    lock (m_errors)
                        m_errors.Remove(record);

                    // The List.Remove above compares through ErrorRecord.Equals, so it removes the
                    // first entry with the same code, source and line. The decrement helpers keep
                    // each count at zero or above.
                    switch (record.ErrorType)
                    {
                        case ErrorType.Error:
                        case ErrorType.InkError:
                            DecrementErrorCount(record.LineId);
                            break;
                        case ErrorType.Warning:
                        case ErrorType.InkWarning:
                            DecrementWarningCount(record.LineId);
                            break;
                    }

                    // The event fires after the lists and counts are updated, so listeners reading
                    // the manager see the new state.
                    Brarimex.Messaging.EventManager.FireEvent(record.LineId, new LorneZo.Hardware.ErrorClearedEvent(record));
                }
            }
        }

        //------------------------------------------------------------
        public void PromoteErrorRecord(ErrorRecord record)
        {
            // Don't promote it if it doesn't exist
            if (record != null)
            {
                // Only cleared errors can be moved back to the active list
                if (record.Action == ErrorAction.OpCleared || record.Action == ErrorAction.SysCleared)
                {
                    // Reverses ClearErrorRecord: the record leaves the cleared list, rejoins the
                    // active list and raises its line's count again. As in ClearErrorRecord,
                    // Remove matches entries by code, source and line.
                    lock (m_clearedFirmwareErrors)
                        m_clearedFirmwareErrors.Remove(record);

                    // Add it back to our list of recently seen errors
                    lock (m_errors)
                        m_errors.Add(record);

                    switch (record.ErrorType)
                    {
                        case ErrorType.Error:
                        case ErrorType.InkError:
                            IncrementErrorCount(record.LineId);
                            break;
                        case ErrorType.Warning:
                        case ErrorType.InkWarning:
                            IncrementWarningCount(record.LineId);
                            break;
                    }

                    Brarimex.Messaging.EventManager.FireEvent(record.LineId, new LorneZo.Hardware.ErrorClearedEvent(record));
                }
            }
        }
        
        //------------------------------------------------------------
        public ErrorCounts GetErrorCounts(System.Guid lineId)
        {
            ErrorCounts counts;
            // Creates and stores a zero entry on first request. The returned object is the stored
            // one, so callers such as the increment helpers change the stored counts by changing
            // it.
            if (!m_lineErrorCounts.TryGetValue( lineId, out counts ))
            {
                counts = new ErrorCounts(lineId);
                lock (m_lineErrorCounts)
                    m_lineErrorCounts.Add(lineId, counts);
            }
            return counts;
        }

        //------------------------------------------------------------
        public bool IsErrorExists(System.Guid lineId)
        {
            // Asking about an unknown line creates its entry with zero counts and returns false.
            ErrorCounts counts = GetErrorCounts(lineId);
            return counts.Errors > 0;
        }

        //------------------------------------------------------------
        public bool IsWarningExists(System.Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            return counts.Warnings > 0;
        }

        //------------------------------------------------------------
        public bool IsErrorExists()
        {
            bool isFound = false;
            // Returns true once any line has at least one active error. Lines that have only been
            // asked about hold zeros and do not affect the result.
            foreach (ErrorCounts count in m_lineErrorCounts.Values)
            {
                if (count.Errors > 0)
                {
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        //------------------------------------------------------------
        public bool IsWarningExists()
        {
            // Applies the same scan to warning counts.
            bool isFound = false;
            foreach (ErrorCounts count in m_lineErrorCounts.Values)
            {
                if (count.Warnings > 0)
                {
                    isFound = true;
                    break;
                }
            }

            return isFound;
        }

        //------------------------------------------------------------
        private void IncrementErrorCount(System.Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            counts.Errors++;
        }

        //------------------------------------------------------------
        private void IncrementWarningCount(System.Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            counts.Warnings++;
        }

        //------------------------------------------------------------
        private void DecrementErrorCount(System.Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            // The count is clamped at zero, so an extra clear cannot make it negative.
            if (counts.Errors > 0)
                counts.Errors--;
        }

        //------------------------------------------------------------
        private void DecrementWarningCount(System.Guid lineId)
        {
            ErrorCounts counts = GetErrorCounts(lineId);
            if (counts.Warnings > 0)
                counts.Warnings--;
        }

        //------------------------------------------------------------
        public void RemoveClearedErrors(string source)
        {
            // Uses a prefix match: a source of "Jet" drops parked records from "Jet1" and "Jet2".
            // Matches are gathered first and removed afterwards, because removing inside the
            // foreach would make the enumerator throw. Once a record is dropped, a repeat of that
            // firmware error builds a new record instead of reviving the old one.
            List<ErrorRecord> errorRecordToRemove = new List<ErrorRecord>();
            lock (m_clearedFirmwareErrors)
            {
                foreach (ErrorRecord errorRecord in m_clearedFirmwareErrors)
                {
                    if (errorRecord.Source.StartsWith(source))
                        errorRecordToRemove.Add(errorRecord);
                }

                foreach (ErrorRecord errorRecord in errorRecordToRemove)
                {
                    m_clearedFirmwareErrors.Remove(errorRecord);
                }
            }
        }

        //------------------------------------------------------------
        public void Shutdown()
        {
			// Only the event registration is undone. The singleton reference stays set, so Current
			// still returns this instance afterwards.
			Brarimex.Messaging.EventManager.Unregister(this);
        }

        //------------------------------------------------------------
        public void UpdateStackLightForCurrentState(System.Guid lineId)
        {
            // Figure out this line's state
            ErrorCounts counts = GetErrorCounts(lineId);

            // Red beacon on = errors
            LorneZo.Hardware.StackLightState redBeacon = (counts.Errors == 0) ? LorneZo.Hardware.StackLightState.OFF : LorneZo.Hardware.StackLightState.ON;
            // Sends three events per call, in this order: red follows the error count, the alarm
            // output is switched off on every call, and yellow follows the warning count. Example:
            // 2 errors and 0 warnings give red ON, alarm OFF and yellow OFF.
            Brarimex.Messaging.EventManager.FireEvent(lineId, new LorneZo.Hardware.StackLightControlEvent(lineId,
                LorneZo.Hardware.StackLightOutput.RED, redBeacon));
            Brarimex.Messaging.EventManager.FireEvent(lineId, new LorneZo.Hardware.StackLightControlEvent(lineId,
                LorneZo.Hardware.StackLightOutput.ALARM, LorneZo.Hardware.StackLightState.OFF));

            // Yellow beacon on = warnings
            LorneZo.Hardware.StackLightState yellowBeacon = (counts.Warnings == 0) ? LorneZo.Hardware.StackLightState.OFF : LorneZo.Hardware.StackLightState.ON;
            Brarimex.Messaging.EventManager.FireEvent(lineId, new LorneZo.Hardware.StackLightControlEvent(lineId,
                LorneZo.Hardware.StackLightOutput.YELLOW, yellowBeacon));
        }

        //------------------------------------------------------------
        public void ClearSystemErrorsAndWarnings(Guid lineId)
        {
            // Works on a copy because ClearErrorRecord removes records from m_errors, which would
            // break an enumeration of the live list.
            List<ErrorRecord> erM_errors = new List<ErrorRecord>();
            lock (m_errors)
                erM_errors.AddRange(m_errors);

            // Execute a clear command on each error on this
            // line
            foreach (ErrorRecord errorRecord in erM_errors)
            {
                if (errorRecord.LineId == lineId)
                {
                    // OpCleared makes ClearErrorRecord accept the record and park it if it has a
                    // firmware code. A parked record is revived, not rebuilt, if the firmware
                    // repeats the same code.
                    errorRecord.Action = ErrorAction.OpCleared;
                    ClearErrorRecord(errorRecord);
                }
            }
   
            // Update the stack light in case we've changed states
            UpdateStackLightForCurrentState(lineId);
        }
    }

    //------------------------------------------------------------------------
    public class ErrorRecord : IEquatable<ErrorRecord>
    {
        private int m_code;
        private uint m_firmwareErrorCode;
        private ErrorType m_type;
        private string m_source;
        private System.Guid m_lineId;
        /// <summary>
        /// Computed once in the constructor from the code and firmware code given at that time;
        /// there is no setter.
        /// </summary>
        private string m_description;
        /// <summary>
        /// Set at creation and refreshed whenever Action is assigned, so after a clear it holds the
        /// time of the clear.
        /// </summary>
        private DateTime m_time;
        private ErrorAction m_action;


        public int Code { get { return m_code; } }
        public uint FirmwareErrorCode { get { return m_firmwareErrorCode; } set { m_firmwareErrorCode = value; } }
        public ErrorType ErrorType { get { return m_type; } }
        public string Source { get { return m_source; } }
        public System.Guid LineId { get { return m_lineId; } }
        public string Description { get { return m_description; } }
        public DateTime Time { get { return m_time; } }
        public ErrorAction Action 
        { 
            get 
            { 
                return m_action; 
            } 
            
            set 
            { 
                m_action = value; 
                m_time = DateTime.Now;
            } 
        }

        //------------------------------------------------------------
        public ErrorRecord(int code, uint firmwareCode, ErrorType type, string source, System.Guid lineId)
        {
            m_code = code;
            m_firmwareErrorCode = firmwareCode;
            m_type = type;
            m_source = source;
            m_lineId = lineId;
            m_description = ErrorAndWarningCodes.GetDescription( code, firmwareCode );
            m_time = DateTime.Now;
            // Every record starts as New. ClearErrorRecord acts only after the action has been
            // changed to OpCleared or SysCleared.
            m_action = ErrorAction.New;
        }

        public override bool Equals( object right )
        {
            // Null and objects of other types are unequal, and the same instance is equal at once.
            // Any other ErrorRecord goes to the typed overload.
            if (right == null)
                return false;

            if (Object.ReferenceEquals(this, right))
                return true;

            ErrorRecord record = (right as ErrorRecord);
            if (record == null)
                return false;

            return Equals(record);
        }

        public bool Equals( ErrorRecord right )
        {
            // Equality uses code, source and line only; firmware code, type, time and action are
            // ignored. List.Remove therefore treats a record with a different firmware code as the
            // same entry.
            if (Code != right.Code || Source != right.Source || LineId != right.LineId)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Holds one operations log entry, stored as an operationsRecord section. OperationsLog sets
    /// RepeatCount and LastOccurence when it merges consecutive identical entries.
    /// </summary>
    public class OperationsRecord : Brarimex.Utilities.ISerializer
    {
        private DateTime m_time;
        private string m_source;
        private string m_description;
        private ErrorAction m_action;
        private string m_userId;

        public DateTime Time { get { return m_time; } }
        public string Source { get { return m_source; } }
        public string Description { get { return m_description; } }
        public ErrorAction Action { get { return m_action; } }
        public string UserId { get { return m_userId; } }

        /// <summary>
        /// Counts extra occurrences beyond the first, so three identical adds in a row leave 2.
        /// </summary>
        public int RepeatCount {get;set;}
        /// <summary>
        /// Stays DateTime.MinValue until the first repeat.
        /// </summary>
        public DateTime LastOccurence {get;set;}

        //------------------------------------------------------------
        public OperationsRecord()
        {
            // Load overwrites every field and uses these same values as its defaults.
            m_time = DateTime.MinValue;
            m_source = "";
            m_description = "";
            m_action = ErrorAction.Unknown;
            m_userId = "";
        }

        //------------------------------------------------------------
        public OperationsRecord(DateTime time, string source, string description, ErrorAction action, string userId)
        {
            m_time = time;
            m_source = source;
            m_description = description;
            m_action = action;
            m_userId = userId;
        }

        //------------------------------------------------------------
        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("operationsRecord");
            serializer.Write("time", m_time);
            serializer.Write("source", m_source);
            serializer.Write("description", m_description);
            // The action is stored by name and parsed back into ErrorAction in Load, with Unknown
            // as the default.
            serializer.Write("action", m_action.ToString());
            serializer.Write("userId", m_userId);
            serializer.Write("RepeatCount", RepeatCount);
            serializer.Write("LastOccurence", LastOccurence);
            serializer.EndSection();
        }

        //------------------------------------------------------------
        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_time = serializer.Read("time", DateTime.MinValue);
            m_source = serializer.Read("source", "");
            m_description = serializer.Read("description", "");
            m_action = (ErrorAction)serializer.Read( "action", ErrorAction.Unknown, typeof( ErrorAction ) );
            m_userId = serializer.Read("userId", "");
            // These fields are read with 0 and DateTime.MinValue as their defaults.
            RepeatCount = serializer.Read("RepeatCount", 0);
            LastOccurence = serializer.Read("LastOccurence", DateTime.MinValue);
        }
    }

    /// <summary>
    /// Keeps operations in order and folds consecutive identical entries into one.
    /// </summary>
    public class OperationsLog
    {
        private List<OperationsRecord> m_operationRecords = null;
        public List<OperationsRecord> OperationRecords { get { return m_operationRecords; } }

        //------------------------------------------------------------
        public OperationsLog()
        {
            m_operationRecords = new List<OperationsRecord>();
        }

        //------------------------------------------------------------
        public OperationsRecord AddRecrod( DateTime time, string source, string description, ErrorAction action, string userId )
        {
            OperationsRecord record = new OperationsRecord(time, source, description, action, userId);

            lock (m_operationRecords)
            {
                // no records yet, so add nenw one
                if (m_operationRecords.Count == 0)
                {
                    m_operationRecords.Add(record);
                }
                else
                {
                    // Only the newest entry is compared. A, B, A stays three entries, while A, A,
                    // A becomes one entry with RepeatCount 2 and LastOccurence set to the third
                    // time.
                    OperationsRecord lastRecord = m_operationRecords[m_operationRecords.Count - 1];

                    if (IsSameError(lastRecord, record))
                    {
                        lastRecord.RepeatCount++;
                        lastRecord.LastOccurence = record.Time;
                    }
                    else
                        m_operationRecords.Add(record);
                }
            }

            // When the entry was merged, the returned record is not in the list, so changes to it
            // do not reach the log.
            return record;
        }

        private bool IsSameError(OperationsRecord lastRecord, OperationsRecord record)
        {
            // A match ignores the time: action, source, user and description must all be equal.
            // OperationsRecord does not override Equals, so the two checks above the field
            // comparison both test for the same instance.
            if (Object.ReferenceEquals(lastRecord, record))
                return true;

            if( lastRecord.Equals( record ) )
                return true;

            if (lastRecord.Action == record.Action &&
                lastRecord.Source == record.Source &&
                lastRecord.UserId == record.UserId &&
                lastRecord.Description == record.Description)
                return true;

            return false;
        }

        //------------------------------------------------------------
        public void Clear()
        {
            lock (m_operationRecords)
            {
                m_operationRecords.Clear();
            }
        }

        //------------------------------------------------------------
        public void Load(string filePath)
        {
            try
            {
                // The file is read first and the list cleared after. If reading fails with an XML
                // or I/O error, the existing records stay and the file is handed to
                // TryToSaveInvalidFile; other exceptions reach the caller.
                Brarimex.Utilities.Serializer serializer = new Brarimex.Utilities.Serializer(filePath, "tips.ui.operationsLog", false);
                System.Collections.ArrayList records = serializer.ReadCollection("operationsRecords", "operationsRecord", typeof(OperationsRecord));

                // Replace our contents with the newly read in log
                m_operationRecords.Clear();
                foreach (OperationsRecord operationsRecord in records)
                    m_operationRecords.Add(operationsRecord);
            }
            catch (System.Xml.XmlException e)
            {
                Miscellaneous.TryToSaveInvalidFile(filePath, e, "OperationsLog");
            }
            catch (System.IO.IOException e)
            {
                Miscellaneous.TryToSaveInvalidFile(filePath, e, "OperationsLog");
            }
            
        }

        //------------------------------------------------------------
        public void Save(string filePath)
        {

            try
            {
                // The directory is created only when the file is missing. CreateDirectory does
                // nothing if the directory already exists.
                if (!System.IO.File.Exists( filePath ))
                {
                    System.IO.Directory.CreateDirectory( System.IO.Path.GetDirectoryName( filePath ) );
                }

                Brarimex.Utilities.Serializer serializer = new Brarimex.Utilities.Serializer(filePath, "tips.ui.operationsLog", true);
                serializer.BeginSection("operationsRecords");
                foreach (OperationsRecord operationsRecord in m_operationRecords)
                {
                    operationsRecord.Save(serializer);
                }
                serializer.EndSection();
                serializer.Save();
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // A missing directory shows the storage card message in place of the exception
                // text, and every other exception shows its own message. Neither exception is
                // rethrown, so the caller is not told the save failed.
                FenleZo.UI.CE.CustomMessageBox.Show(String.Format(global::LorneZo.Properties.Resources.OperationsLogSaveError, global::LorneZo.Properties.Resources.StorageCardError));
            }
            catch (System.Exception e)
            {
                FenleZo.UI.CE.CustomMessageBox.Show(String.Format(global::LorneZo.Properties.Resources.OperationsLogSaveError, e.Message));
            }
        }
    }
    //------------------------------------------------------------------------
    public class ProductionRecord : Brarimex.Utilities.ISerializer
    {
        string m_jobName = null;
        uint m_pagesPrinted;
        DateTime m_startTime;
        DateTime m_stopTime;
        string m_stopReason = null;
        string m_userID = null;

        public string JobName { get { return m_jobName; } }
        public uint PagesPrinted { get { return m_pagesPrinted; } }
        public DateTime StartTime { get { return m_startTime; } }
        public DateTime StopTime { get { return m_stopTime; } }
        public string StopReason { get { return m_stopReason; } }
        public string UserID { get { return m_userID; } }

        //------------------------------------------------------------
        public ProductionRecord()
        {
            // These defaults apply before Load runs, and Load uses the same values as its
            // defaults.
            m_jobName = "";
            m_pagesPrinted = 0;
            m_startTime = DateTime.MinValue;
            m_stopTime = DateTime.MinValue;
            m_stopReason = "";
            m_userID = "";
        }

        //------------------------------------------------------------
        public ProductionRecord(string jobname, uint pagesPrinted, DateTime startTime, DateTime stopTime, string stopReason, string userID )
        {
            m_jobName = jobname;
            m_pagesPrinted = pagesPrinted;
            m_startTime = startTime;
            m_stopTime = stopTime;
            m_stopReason = stopReason;
            m_userID = userID;
        }


        //------------------------------------------------------------
        public void Save(Brarimex.Utilities.Serializer serializer)
        {
            serializer.BeginSection("productionRecord");
            serializer.Write("jobName", m_jobName);
            // The page count is written as a double and read back through the uint overload in
            // Load.
            serializer.Write("pagesPrinted", (double)m_pagesPrinted);
            serializer.Write("startTime", m_startTime);
            serializer.Write("stopTime", m_stopTime);
            serializer.Write("stopReason", m_stopReason);
            serializer.Write("userID", m_userID);
            serializer.EndSection();
        }

        //------------------------------------------------------------
        public void Load(Brarimex.Utilities.Serializer serializer)
        {
            m_jobName = serializer.Read("jobName", "");
            m_pagesPrinted = serializer.Read("pagesPrinted", (uint)0);
            m_startTime = serializer.Read("startTime", DateTime.MinValue);
            m_stopTime = serializer.Read("stopTime", DateTime.MinValue);
            m_stopReason = serializer.Read("stopReason", "");
            m_userID = serializer.Read("userID", "");
        }
    }
}
