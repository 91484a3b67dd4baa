/*
 * Defines the one-byte message IDs of a binary device protocol, a lookup from ID to name for
 * logging, and tables of localized warning and error texts indexed by code. It also declares
 * nested body types that move message fields between objects and a binary reader or writer. Each
 * body type that implements IBinaryReadWrite reads fields in wire order with Read and writes them
 * in wire order with Write, and many of them do real work in only one direction. Header and Footer
 * are the fixed pieces around a body, and Header carries the message ID and a byte count. Larger
 * messages are built from smaller blocks whose Read or Write calls chain into the same reader or
 * writer, so the order of those calls fixes the byte layout, and several length fields taken from
 * the wire pass through EnsureAvailable before they size a read or an allocation.
 */
using System;
using Brarimex.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using V4Communications.Properties;
using System.IO;

namespace V4Communications
{
    /// <summary>
    /// Has no instance fields: every member is a constant, a static table, a static method or a
    /// nested type, so callers reach everything through the type name, as in V4Messages.Header or
    /// V4Messages.GetMessageName.
    /// </summary>
    public class V4Messages
    {
        // v3 messages
        public const byte POWER_UP_MSG                      = 0x01;
        /// <summary>
        /// Each constant is one byte of the ID space and no two share a value, which lets
        /// GetMessageName switch on them without clashing cases and lets MessageIDs alias them.
        /// RASTER_BUFFER_CREATE and RASTER_BUFFER_DATA have names in GetMessageName but no member
        /// in MessageIDs.
        /// </summary>
        public const byte RASTER_BUFFER_CREATE              = 0x02;
        public const byte RASTER_BUFFER_DATA                = 0x03;
        public const byte RASTER_BUFFER_READY_FOR_DATA      = 0x06;
        public const byte ACKNOWLEDGE_MSG                   = 0x09;
        public const byte WRITE_FPGA_REGISTER               = 0x10;
        public const byte READ_FPGA_REGISTER                = 0x11;
        public const byte READ_FPGA_DATA_FOR_HOST           = 0x12;
        /// <summary>
        /// MessageIDs exposes this value as COMM_LOAD_FPGA_BITSTREAM, but GetMessageName has no
        /// case for it, so a log of 0x14 shows 'Unknown message 0x14'.
        /// </summary>
        public const byte FPGA_PROGRAM_DATA                 = 0x14;
        public const byte FIXED_PRINT_BUFFER_READY          = 0x15;
        public const byte STOP_PRINTING                     = 0x16;
        public const byte CLEANING_STATION                  = 0x18;
        public const byte PURGE_DONE                        = 0x19;
        public const byte TEST_PURGE                        = 0x20;
        public const byte SET_OUTPUT_CHANNEL                = 0x21;
        public const byte ENABLE_PRINTING                   = 0x25;
        public const byte READY_TO_PRINT                    = 0x26;
        public const byte REQUEST_KEEP_ALIVE                = 0x30;
        public const byte GUI_SHUTDOWN                      = 0x31;
        /// <summary>
        /// GetMessageName has no case for 0x32 or 0x33, so these two IDs are logged as 'Unknown
        /// message 0x32' and 'Unknown message 0x33'.
        /// </summary>
        public const byte IMAGER_STATUS_UPDATE              = 0x32;
        public const byte IMAGER_STATUS_REQUEST             = 0x33;
        public const byte IMAGER_ERROR                      = 0x34;
        public const byte CLEAR_ALL_IMAGE_BUFFERS           = 0x35;
        public const byte IMAGER_CONFIGURATION              = 0x36;
        public const byte LOAD_STITCH_TABLE                 = 0x38;
        public const byte LOAD_STITCH_TABLE_ZERO_OFFSET     = 0x39;
        public const byte SAVE_CONFIGURATION                = 0x40;
        /// <summary>
        /// MessageIDs calls this same value COMM_PULSE_OUTPUT_CONFIG, so code that uses the enum
        /// sees a different name for 0x42.
        /// </summary>
        public const byte OUTPUT_CONTROL                    = 0x42;
        public const byte INPUT_CONTROL                     = 0x43;
        public const byte INPUT_LEVEL_CHANGED               = 0x47;
        public const byte IMAGER_LOGGING_REQUEST            = 0x48;
        public const byte IMAGER_LOG_DATA                   = 0x49;
        public const byte SET_CLEANING_PARAMS               = 0x50;
        public const byte STORE_CLEANING_PARAMS             = 0x51;
        public const byte GET_CLEANING_PARAMS               = 0x52;
        public const byte CLEANING_PARAMS                   = 0x53;
        public const byte RESTORE_CLEANING_PARAMS           = 0x54;
        public const byte PRINT_RECORD                      = 0x55;
        public const byte START_PRINT                       = 0x56;
        /// <summary>
        /// These two IDs have names here but neither a MessageIDs member nor a GetMessageName case,
        /// so they appear in logs only as hex.
        /// </summary>
        public const byte LIST_JOB_LINKS                    = 0x57;
        public const byte JOB_LINKS                         = 0x58;
        public const byte SYSTEM_READY_TO_PRINT_STATUS      = 0x59;
        public const byte SET_RTC                           = 0x62;
        public const byte GET_RTC                           = 0x63;
        public const byte REPORT_IO_STATES                  = 0x65;
        public const byte IO_STATES                         = 0x66;
        public const byte TRIGGER_PULSE_GENERATOR           = 0x67;
        public const byte IMAGER_WARNING                    = 0x68;
        public const byte CALIBRATE_PEN                     = 0x69;
        public const byte CALIBRATE_PEN_RESULT              = 0x6a;
        public const byte STORE_PEN_CALIBRATION             = 0x6b;
        public const byte GET_AVAILABLE_STORAGE             = 0x70;
        public const byte AVAILABLE_STORAGE                 = 0x71;
        /// <summary>
        /// The print-job IDs from 0x72 to 0x78 have no case in GetMessageName, so logs show their
        /// hex value; MessageIDs aliases the store, delete, list, list reply and default-job ones,
        /// but not GET_PRINT_JOB or PRINT_JOB_CFG.
        /// </summary>
        public const byte STORE_PRINT_JOB                   = 0x72;
        public const byte DELETE_PRINT_JOB                  = 0x73;
        public const byte LIST_PRINT_JOBS                   = 0x74;
        public const byte PRINT_JOBS_LIST                   = 0x75;
        public const byte SET_DFLT_PRINT_JOB                = 0x76;
        public const byte GET_PRINT_JOB                     = 0x77;
        public const byte PRINT_JOB_CFG                     = 0x78;
        /// <summary>
        /// The RIP font and bitmap IDs from 0x79 to 0x80 likewise print as unknown in
        /// GetMessageName; only the store and delete ones have MessageIDs members.
        /// </summary>
        public const byte STORE_INTERNAL_RIP_FONT           = 0x79;
        public const byte DELETE_INTERNAL_RIP_FONT          = 0x7a;
        public const byte GET_INTERNAL_RIP_FONTS            = 0x7b;
        public const byte INTERNAL_RIP_FONTS                = 0x7c;
        public const byte STORE_INTERNAL_RIP_BITMAP         = 0x7d;
        public const byte DELETE_INTERNAL_RIP_BITMAP        = 0x7e;
        public const byte GET_INTERNAL_RIP_BITMAPS          = 0x7f;
        public const byte INTERNAL_RIP_BITMAPS              = 0x80;
        public const byte RASTER_BUFFER_DATA_COMPRESSED     = 0x81;
        public const byte GET_PEN_IDS                       = 0x82;
        public const byte PEN_IDS                           = 0x83;
        public const byte REDIRECT_IMAGER_MESSAGES          = 0x84;
        public const byte INITIALIZE_STATIC_RECORD_DATA     = 0x85;
        public const byte CLEAR_PRINTING_SYSTEM             = 0x86;
        public const byte PAGE_LOADED_NOTIFICATION          = 0x87;
        public const byte INK_LEVEL_ALERT                   = 0x88;
        public const byte SET_PEN_CONFIGURATION             = 0x8a;
        public const byte REQUEST_STATUS                    = 0x8d;
        public const byte IMAGER_STATUS                     = 0x8e;
        public const byte IMAGER_CONFIGURATION_TIPS         = 0x8f;
        public const byte SHIFT_PEN_OFFSET                  = 0x92;
        public const byte STACK_LIGHT_CONTROL               = 0x93;
        public const byte REPLACE_ALPHA_CODE_TABLE          = 0x98;
        public const byte GENERATE_STITCH_TABLES            = 0x99;
        public const byte LOAD_COMMUNICATIONS_CONFIG        = 0x9a;
        public const byte LOAD_EMBEDDED_DATABASE            = 0x9b;
        public const byte REQUEST_EMBEDDED_DATABASE         = 0x9c;
        public const byte EMBEDDED_DATABASE_FILE            = 0x9d;
        public const byte CLEAR_EMBEDDED_DATABASE           = 0x9e;
        public const byte REQUEST_RECORD_COUNT              = 0x9f;
        /// <summary>
        /// 0xa0 is decimal 160, the ID noted on RequestRecordCountResponse, which reads its single
        /// 4-byte count.
        /// </summary>
        public const byte RECORD_COUNT                      = 0xa0;
        /// <summary>
        /// ReadBulkData and ReadBulkDataReturn carry the bodies noted with 0xa1 and 0xa2; neither
        /// ID has a GetMessageName case, so both log as hex.
        /// </summary>
        public const byte READ_BULK_DATA                    = 0xa1;
        public const byte READ_BULK_DATA_RETURN             = 0xa2;
        public const byte LOAD_XML_JOB                      = 0xab;
        public const byte LOAD_INK_MANAGEMENT_TABLES        = 0xac;
        public const byte SET_PEN_INK_LEVEL                 = 0xb1;
        public const byte LOAD_INK_DATABASE                 = 0xb2;
        public const byte IMAGE_PREVIEW                     = 0xb3;
        public const byte IMAGE_PREVIEW_DATA                = 0xb4;
        /// <summary>
        /// Declared out of numeric order: 0x41 sits between SAVE_CONFIGURATION (0x40) and
        /// OUTPUT_CONTROL (0x42), so a scan of this list by value has to look here too.
        /// </summary>
        public const byte SENSOR_INPUT_ENABLE               = 0x41;
        public const byte BIDIR_CONFIG                      = 0xB8;

        
        /// <summary>
        /// The three ID_CLEAN_PIC values have no MessageIDs member and no GetMessageName case, so
        /// they are logged as unknown hex values.
        /// </summary>
        public const byte ID_CLEAN_PIC_COMMAND              = 0xa4;
        public const byte ID_CLEAN_PIC_CONFIG               = 0xa5;
        public const byte ID_CLEAN_PIC_MAINT                = 0xa6;

        /// <summary>
        /// Message IDs under the names Imager uses; each is the byte constant above.
        /// </summary>
        public enum MessageIDs : byte
        {
            /// <summary>
            /// Because the enum's underlying type is byte, a received messageID byte can be cast
            /// straight to MessageIDs; a byte with no member still casts without error, and
            /// ToString then gives the number instead of a name.
            /// </summary>
            COMM_ACKNOWLEDGE                        = ACKNOWLEDGE_MSG,
            COMM_ALPHA_CODES                        = REPLACE_ALPHA_CODE_TABLE,
            COMM_CLEAR_ALL_IMAGE_BUFFERS            = CLEAR_ALL_IMAGE_BUFFERS,
            COMM_CLEAR_EMBEDDED_DATABASE            = CLEAR_EMBEDDED_DATABASE,
            COMM_CLEAR_PRINTING_SYSTEM              = CLEAR_PRINTING_SYSTEM,
            COMM_ENABLE_PRINTING                    = ENABLE_PRINTING,
            COMM_ENG_DELETE_INTERNAL_RIP_BITMAP     = DELETE_INTERNAL_RIP_BITMAP,
            COMM_ENG_DELETE_INTERNAL_RIP_FONT       = DELETE_INTERNAL_RIP_FONT,
            COMM_ENG_DELETE_JOB                     = DELETE_PRINT_JOB,
            COMM_ENG_SET_DEFAULT_JOB                = SET_DFLT_PRINT_JOB,
            COMM_ENG_STORE_INTERNAL_RIP_BITMAP      = STORE_INTERNAL_RIP_BITMAP,
            COMM_ENG_STORE_INTERNAL_RIP_FONT        = STORE_INTERNAL_RIP_FONT,
            COMM_ENG_STORE_JOB                      = STORE_PRINT_JOB,
            COMM_GENERATE_STITCHING_TABLE           = GENERATE_STITCH_TABLES,
            COMM_GET_PEN_IDS                        = GET_PEN_IDS,
            COMM_GET_RTC                            = GET_RTC,
            COMM_SET_RTC                            = SET_RTC,
            COMM_GUI_SHUTDOWN                       = GUI_SHUTDOWN,
            COMM_IMAGER_ERROR                       = IMAGER_ERROR,
            COMM_IMAGER_LOG                         = IMAGER_LOG_DATA,
            COMM_IMAGER_STATUS                      = IMAGER_STATUS,
            COMM_IMAGER_WARNING                     = IMAGER_WARNING,
            COMM_IMAGE_PREVIEW                      = IMAGE_PREVIEW,
            COMM_IMAGE_PREVIEW_DATA                 = IMAGE_PREVIEW_DATA,
            COMM_INK_LEVEL_ALERT                    = INK_LEVEL_ALERT,
            COMM_INPUT_CONTROL                      = INPUT_CONTROL,
            COMM_INPUT_LEVEL_CHANGED                = INPUT_LEVEL_CHANGED,
            COMM_IO_STATES                          = IO_STATES,
            COMM_KEEP_ALIVE_MSG                     = REQUEST_KEEP_ALIVE,
            COMM_LIST_PRINT_JOBS                    = LIST_PRINT_JOBS,
            COMM_LOAD_COMMUNICATIONS_CONFIG         = LOAD_COMMUNICATIONS_CONFIG,
            COMM_LOAD_EMBEDDED_DATABASE             = LOAD_EMBEDDED_DATABASE,
            /// <summary>
            /// The enum name differs from the constant it aliases: this member is
            /// FPGA_PROGRAM_DATA, 0x14.
            /// </summary>
            COMM_LOAD_FPGA_BITSTREAM                = FPGA_PROGRAM_DATA,
            COMM_LOAD_INK_MANAGEMENT_TABLES         = LOAD_INK_MANAGEMENT_TABLES,
            COMM_LOAD_STITCH_TABLE                  = LOAD_STITCH_TABLE,
            COMM_LOAD_STITCH_TABLE_ZERO_OFFSET      = LOAD_STITCH_TABLE_ZERO_OFFSET,
            /// <summary>
            /// Aliases LOAD_INK_DATABASE (0xb2), the ID noted on LoadInkDatabase, under a different
            /// name, so a search for either name alone misses the other.
            /// </summary>
            COMM_LOAD_USER_DATABASE                 = LOAD_INK_DATABASE,
            COMM_LOAD_XML_JOB                       = LOAD_XML_JOB,
            COMM_LOGGING_REQUEST                    = IMAGER_LOGGING_REQUEST,
            COMM_PAGE_LOADED_NOTIFICATION           = PAGE_LOADED_NOTIFICATION,
            COMM_PEN_CONFIG                         = SET_PEN_CONFIGURATION,
            COMM_PEN_IDS                            = PEN_IDS,
            COMM_POWER_UP_MSG                       = POWER_UP_MSG,
            COMM_PRINT_JOBS_LIST                    = PRINT_JOBS_LIST,
            COMM_PRINT_RECORD                       = PRINT_RECORD,
            /// <summary>
            /// Aliases OUTPUT_CONTROL, 0x42, under a different name.
            /// </summary>
            COMM_PULSE_OUTPUT_CONFIG                = OUTPUT_CONTROL,
            COMM_PURGE_DONE                         = PURGE_DONE,
            COMM_RASTER_BUFFER_READY_FOR_DATA       = RASTER_BUFFER_READY_FOR_DATA,
            COMM_READY_TO_PRINT                     = READY_TO_PRINT,
            COMM_READ_BULK_DATA                     = READ_BULK_DATA,
            COMM_READ_BULK_DATA_RETURN              = READ_BULK_DATA_RETURN,
            COMM_READ_FPGA_DATA_FOR_HOST            = READ_FPGA_DATA_FOR_HOST,
            COMM_READ_FPGA_REGISTER                 = READ_FPGA_REGISTER,
            COMM_REQUEST_EMBEDDED_DATABASE          = REQUEST_EMBEDDED_DATABASE,
            /// <summary>
            /// Aliases EMBEDDED_DATABASE_FILE (0x9d), the only ID that IsLongMessage accepts.
            /// </summary>
            COMM_REQUEST_EMBEDDED_DATABASE_RESPONSE = EMBEDDED_DATABASE_FILE,
            COMM_REQUEST_IO_STATES                  = REPORT_IO_STATES,
            /// <summary>
            /// These two form a request and reply pair: REQUEST_RECORD_COUNT (0x9f) out and
            /// RECORD_COUNT (0xa0) back.
            /// </summary>
            COMM_REQUEST_RECORDS                    = REQUEST_RECORD_COUNT,
            COMM_REQUEST_RECORDS_RESPONSE           = RECORD_COUNT,
            COMM_REQUEST_STATUS                     = REQUEST_STATUS,
            COMM_SAVE_CONFIGURATION                 = SAVE_CONFIGURATION,
            COMM_SENSOR_INPUT_ENABLE                = SENSOR_INPUT_ENABLE,
            /// <summary>
            /// Aliases BIDIR_CONFIG, 0xb8; the constant is written in upper-case hex, which is the
            /// same value.
            /// </summary>
            COMM_SET_BIDIRECTIONAL_CONFIG           = BIDIR_CONFIG,
            COMM_SET_IMAGER_CONFIG_TIPS             = IMAGER_CONFIGURATION_TIPS,
            COMM_SET_OUTPUT_CHANNEL                 = SET_OUTPUT_CHANNEL,
            COMM_SET_PEN_INK_LEVEL                  = SET_PEN_INK_LEVEL,
            COMM_SHIFT_PEN_OFFSET                   = SHIFT_PEN_OFFSET,
            COMM_STACK_LIGHT_CONTROL                = STACK_LIGHT_CONTROL,
            COMM_START_PRINT                        = START_PRINT,
            COMM_STATIC_RECORD_DATA                 = INITIALIZE_STATIC_RECORD_DATA,
            COMM_STOP_PRINTING                      = STOP_PRINTING,
            COMM_TEST_PURGE                         = TEST_PURGE,
            COMM_TRIGGER_PULSE_GENERATOR            = TRIGGER_PULSE_GENERATOR,
            COMM_WRITE_FPGA_REGISTER                = WRITE_FPGA_REGISTER
        }

        /// <summary>
        /// Returns the constant's own name as text for a message ID byte. Every byte without a case
        /// falls to the default, so the result is never null and never throws.
        /// </summary>
        public static String GetMessageName(Byte commandId)
        {
            // Case order has no effect on the result: each label is a distinct constant, so a byte
            // matches at most one case wherever it sits in the list.
            switch (commandId)
            {
                case POWER_UP_MSG:
                    return "POWER_UP_MSG";
                case RASTER_BUFFER_CREATE:
                    return "RASTER_BUFFER_CREATE";
                case RASTER_BUFFER_DATA:
                    return "RASTER_BUFFER_DATA";
                case RASTER_BUFFER_READY_FOR_DATA:
                    return "RASTER_BUFFER_READY_FOR_DATA";
                case ACKNOWLEDGE_MSG:
                    return "ACKNOWLEDGE_MSG";
                case WRITE_FPGA_REGISTER:
                    return "WRITE_FPGA_REGISTER";
                case READ_FPGA_REGISTER:
                    return "READ_FPGA_REGISTER";
                case READ_FPGA_DATA_FOR_HOST:
                    return "READ_FPGA_DATA_FOR_HOST";
                case FIXED_PRINT_BUFFER_READY:
                    return "FIXED_PRINT_BUFFER_READY";
                case STOP_PRINTING:
                    return "STOP_PRINTING";

                case SENSOR_INPUT_ENABLE:
                    return "SENSOR_INPUT_ENABLE";

                case CLEANING_STATION:
                    return "CLEANING_STATION";
                case SET_OUTPUT_CHANNEL:
                    return "SET_OUTPUT_CHANNEL";
                case ENABLE_PRINTING:
                    return "ENABLE_PRINTING";
                case READY_TO_PRINT:
                    return "READY_TO_PRINT";
                case REQUEST_KEEP_ALIVE:
                    return "REQUEST_KEEP_ALIVE";
                case GUI_SHUTDOWN:
                    return "GUI_SHUTDOWN";
                case IMAGER_ERROR:
                    return "IMAGER_ERROR";
                case CLEAR_ALL_IMAGE_BUFFERS:
                    return "CLEAR_ALL_IMAGE_BUFFERS";
                case IMAGER_CONFIGURATION:
                    return "IMAGER_CONFIGURATION";
                case LOAD_STITCH_TABLE:
                    return "LOAD_STITCH_TABLE";
                case LOAD_STITCH_TABLE_ZERO_OFFSET:
                    return "LOAD_STITCH_TABLE_ZERO_OFFSET";
                case SAVE_CONFIGURATION:
                    return "SAVE_CONFIGURATION";
                case OUTPUT_CONTROL:
                    return "OUTPUT_CONTROL";
                case INPUT_CONTROL:
                    return "INPUT_CONTROL";
                case INPUT_LEVEL_CHANGED:
                    return "INPUT_LEVEL_CHANGED";
                case IMAGER_LOGGING_REQUEST:
                    return "IMAGER_LOGGING_REQUEST";
                case IMAGER_LOG_DATA:
                    return "IMAGER_LOG_DATA";
                case SET_CLEANING_PARAMS:
                    return "SET_CLEANING_PARAMS";
                case STORE_CLEANING_PARAMS:
                    return "STORE_CLEANING_PARAMS";
                case GET_CLEANING_PARAMS:
                    return "GET_CLEANING_PARAMS";
                case CLEANING_PARAMS:
                    return "CLEANING_PARAMS";
                case RESTORE_CLEANING_PARAMS:
                    return "RESTORE_CLEANING_PARAMS";
                case REPORT_IO_STATES:
                    return "REPORT_IO_STATES";
                case IO_STATES:
                    return "IO_STATES";
                case TRIGGER_PULSE_GENERATOR:
                    return "TRIGGER_PULSE_GENERATOR";
                case IMAGER_WARNING:
                    return "IMAGER_WARNING";
                case CALIBRATE_PEN:
                    return "CALIBRATE_PEN";
                case CALIBRATE_PEN_RESULT:
                    return "CALIBRATE_PEN_RESULT";
                case RASTER_BUFFER_DATA_COMPRESSED:
                    return "RASTER_BUFFER_DATA_COMPRESSED";
                case GET_PEN_IDS:
                    return "GET_PEN_IDS";
                case PEN_IDS:
                    return "PEN_IDS";
                case PAGE_LOADED_NOTIFICATION:
                    return "PAGE_LOADED_NOTIFICATION";
	            case IMAGER_CONFIGURATION_TIPS:
		            return "IMAGER_CONFIGURATION_TIPS";
	            case SHIFT_PEN_OFFSET:
		            return "SHIFT_PEN_OFFSET";
                case STACK_LIGHT_CONTROL:
                    return "STACK_LIGHT_CONTROL";
	            case SET_RTC:
		            return "SET_RTC";
	            case GET_RTC:
		            return "GET_RTC";
	            case INK_LEVEL_ALERT:
		            return "INK_LEVEL_ALERT";
	            case SET_PEN_CONFIGURATION:
		            return "SET_PEN_CONFIGURATION";
                case REQUEST_STATUS:
		            return "REQUEST_STATUS";
	            case IMAGER_STATUS:
		            return "IMAGER_STATUS";
	            case REPLACE_ALPHA_CODE_TABLE:
		            return "REPLACE_ALPHA_CODE_TABLE";
	            case GENERATE_STITCH_TABLES:
		            return "GENERATE_STITCH_TABLES";
                case LOAD_COMMUNICATIONS_CONFIG:
		            return "LOAD_COMMUNICATIONS_CONFIG";
                case LOAD_EMBEDDED_DATABASE:
		            return "LOAD_EMBEDDED_DATABASE";
                case REQUEST_EMBEDDED_DATABASE:
		            return "REQUEST_EMBEDDED_DATABASE";
                case EMBEDDED_DATABASE_FILE:
		            return "EMBEDDED_DATABASE_FILE";
                case CLEAR_EMBEDDED_DATABASE:
		            return "CLEAR_EMBEDDED_DATABASE";
                case REQUEST_RECORD_COUNT:
		            return "REQUEST_RECORD_COUNT";
                case RECORD_COUNT:
                    return "RECORD_COUNT";
                case INITIALIZE_STATIC_RECORD_DATA:
                    return "INITIALIZE_STATIC_RECORD_DATA";
                case CLEAR_PRINTING_SYSTEM:
                    return "CLEAR_PRINTING_SYSTEM";
                case PRINT_RECORD:
                    return "PRINT_RECORD";
                case START_PRINT:
                    return "START_PRINT";
                case SYSTEM_READY_TO_PRINT_STATUS:
                    return "SYSTEM_READY_TO_PRINT_STATUS";
                case LOAD_XML_JOB:
                    return "LOAD_XML_JOB";
                case LOAD_INK_MANAGEMENT_TABLES:
                    return "LOAD_INK_MANAGEMENT_TABLES";
                case SET_PEN_INK_LEVEL:
                    return "SET_PEN_INK_LEVEL";
                case LOAD_INK_DATABASE:
                    return "LOAD_INK_DATABASE";
                case IMAGE_PREVIEW:
                    return "IMAGE_PREVIEW";
                case IMAGE_PREVIEW_DATA:
                    return "IMAGE_PREVIEW_DATA";

                case PURGE_DONE:
                    return "PURGE_DONE";
                case TEST_PURGE:
                    return "TEST_PURGE";
                case BIDIR_CONFIG:
                    return "BIDIR_CONFIG";

                default:
                     // The x format gives lower-case hex with no padding: 0xa1 becomes 'Unknown
                     // message 0xa1' and 5 becomes 'Unknown message 0x5'.
                     return string.Format("Unknown message 0x{0:x}", commandId);
            }
        }

        /// <summary>
        /// Indexed directly by the warning code in ImagerWarning.ToString, so the position of each
        /// entry is its code. Slots 8 to 14 repeat Warning00, so those codes print that text;
        /// inserting or removing an entry shifts every later code onto the wrong text.
        /// </summary>
        public static String[] WARNING_MESSAGES = {
            Resources.Warning00, // 0
            Resources.Warning01, // 1
            Resources.Warning02, // 2
            Resources.Warning03, // 3
            Resources.Warning04, // 4
            Resources.Warning05, // 5
            Resources.Warning06, // 6
            Resources.Warning07, // 7
            Resources.Warning00,// 8
            Resources.Warning00, // 9
            Resources.Warning00, // 10
            Resources.Warning00, // 11
            Resources.Warning00, // 12
            Resources.Warning00, // 13
            Resources.Warning00, // 14
            Resources.Warning15, // 15
            Resources.Warning16, // 16
            Resources.Warning17, // 17
            Resources.Warning18, // 18
            Resources.Warning19, // 19
            Resources.Warning20, // 20
        };

        /// <summary>
        /// Indexed by error code, so the position of each entry is its code and entries must never
        /// be reordered. ImagerError does not read this array; it picks the resource text for each
        /// code itself.
        /// </summary>
        public static string[] ERROR_MESSAGES = { 
            Resources.Error00, // 0
            Resources.Error01, // 1
            Resources.Error02, // 2
            Resources.Error03, // 3
            Resources.Error04, // 4
            Resources.Error05, // 5
            Resources.Error06, // 6
            Resources.Error07, // 7
            Resources.Error08, // 8
            Resources.Error09, // 9
            Resources.Error10, // 10
            Resources.Error11, // 11
            Resources.Error12, // 12
            Resources.Error13, // 13
            Resources.Error14, // 14
            Resources.Error15, // 15
            Resources.Error16, // 16
            Resources.Error17, // 17
            Resources.Error18, // 18
            Resources.Error19, // 19
            Resources.Error20, // 20
            Resources.Error21, // 21
            Resources.Error22, // 22
            Resources.Error23, // 23
            Resources.Error24, // 24
            Resources.Error25, // 25
            Resources.Error26, // 26
            Resources.Error27, // 27
            Resources.Error28, // 28
            Resources.Error29, // 29
            Resources.Error30}; // 30


        /// <summary>
        /// Only EMBEDDED_DATABASE_FILE counts as a long message here; every other code, including
        /// LOAD_EMBEDDED_DATABASE, returns false.
        /// </summary>
        public static bool IsLongMessage(byte messageId)
        {
            bool returnValue = false;
            // Compares the raw byte only, so 0x9d returns true and 0x9c
            // (REQUEST_EMBEDDED_DATABASE) returns false.
            if (messageId == EMBEDDED_DATABASE_FILE)
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Guards each length field taken from the wire before it is used to size a read or an
        /// allocation. A negative count, or one larger than the bytes left in the message, throws
        /// InvalidDataException instead of reading past the end or allocating a huge buffer.
        /// </summary>
        private static void EnsureAvailable(BrarimexBinaryReader reader, long byteCount)
        {
            // Widening to long keeps a large uint count, or a count multiplied by its item size,
            // from wrapping before it is compared.
            if (byteCount < 0 || byteCount > (long)reader.BytesRemaining)
            {
                // Example: with 10 bytes left, a count of 10 passes and 11 throws. A readLength of
                // 4294967295 becomes 17179869180 bytes as a long and throws here, where an int
                // product would have wrapped to a small or negative number.
                throw new InvalidDataException("Length field exceeds the remaining message data.");
            }
        }

        /// <summary>
        /// Framing that comes before every message body: one byte stx, a 4-byte length, a checksum
        /// byte, a sequence byte and the message ID. Size must stay 8 (1 + 4 + 1 + 1 + 1), and the
        /// field order in Read and Write is the wire order.
        /// </summary>
        public class Header : IBinaryReadWrite
        {
            /// <summary>
            /// Read stores whatever byte arrives; no method in this file compares stx, or
            /// Footer.etx, with an expected value.
            /// </summary>
            public byte stx;
            /// <summary>
            /// A 4-byte count kept exactly as received; Header.Read does not use it to bound
            /// anything that follows.
            /// </summary>
            public UInt32 numBytesToFollow;
            /// <summary>
            /// Stored as received; no method here computes or verifies it, on either Read or Write.
            /// </summary>
            public byte checksum;
            public byte receiveSequenceNum;
            public byte messageID;

            /// <summary>
            /// Static and fixed, not derived from the fields, so a field added to Read and Write
            /// needs this changed by hand, for example to 10 for a new 2-byte field.
            /// </summary>
            public static int Size {get {return 8;}}

            /// <summary>
            /// Consumes the five fields in wire order: one byte, a 4-byte value, then three single
            /// bytes, for the 8 bytes Size reports.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                stx = reader.ReadByte();
                numBytesToFollow = reader.ReadUInt32();
                checksum = reader.ReadByte();
                receiveSequenceNum = reader.ReadByte();
                messageID = reader.ReadByte();
            }

            /// <summary>
            /// Writes the same five fields in the same order as Read, so a Header written and read
            /// back keeps all of its values.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(stx);
                writer.Write(numBytesToFollow);
                writer.Write(checksum);
                writer.Write(receiveSequenceNum);
                writer.Write(messageID);
            }
        }

        /// <summary>
        /// Single trailing etx byte that closes a frame; Size must match the one byte written and
        /// read.
        /// </summary>
        public class Footer : IBinaryReadWrite
        {
            public byte etx;

            public static int Size { get { return 1; } }

            public void Read(BrarimexBinaryReader reader)
            {
                etx = reader.ReadByte();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(etx);
            }
        }

        // ID 0x01
        public class PowerUpMsg: IBinaryReadWrite
        {
            /// <summary>
            /// Holds the first 4-byte value of the body and is exposed as FirmwareRevision; it is
            /// the only field that a 4-byte reply sets.
            /// </summary>
            private uint uliData;
            private string protocolRev;
            private string internalInkDBRevision;
            private string externalInkDBRevision;

            /// <summary>
            /// Filled only through ParseProtocolRev; a part the revision string lacks keeps the
            /// default 0, so '4_12' leaves the build number at 0.
            /// </summary>
            private int m_protocolRevMaj;
            private int m_protocolRevMinor;
            private int m_protocolRevBuild;

            private byte m_boardType;
            private byte m_boardVersion;
            /// <summary>
            /// Stays 0 unless the body reaches past the terminator byte; Read switches on it to
            /// decide whether the board bytes follow.
            /// </summary>
            private uint m_schemaRevision;

            public uint FirmwareRevision { get { return uliData; } }
            public string ProtocolRevision { get { return protocolRev; } }

            /// <summary>
            /// Public setters let other code overwrite the parsed values; Read itself sets them
            /// only through ParseProtocolRev, after all bytes are read.
            /// </summary>
            public int ProtocolRevMajor
            { get { return m_protocolRevMaj; } set { m_protocolRevMaj = value; } }

            public int ProtocolRevMinor
            { get { return m_protocolRevMinor; } set { m_protocolRevMinor = value; } }

            public int ProtocolRevBuild
            { get { return m_protocolRevBuild; } set { m_protocolRevBuild = value; } }

            public byte BoardType
            { get { return m_boardType; } set { m_boardType = value; } }

            public byte BoardVersion
            { get { return m_boardVersion; } set { m_boardVersion = value; } }

            public uint SchemaRevision
            { get { return m_schemaRevision; } set { m_schemaRevision = value; } }

            /// <summary>
            /// Both ink database strings stay null when the reply ends after the firmware revision,
            /// since the strings are read only when bytes remain.
            /// </summary>
            public string InternalInkDB { get { return internalInkDBRevision; } }
            public string ExternalInkDB { get { return externalInkDBRevision; } }

            /// <summary>
            /// Splits the revision string on '_'. The first part is always the major number. With
            /// two parts, a two-character second part is the minor number and any other length is
            /// the build number: "4_12" gives minor 12, and "4_1234" gives build 1234. With three
            /// parts, they are major, minor and build.
            /// </summary>
            private void ParseProtocolRev()
            {
                // Also covers a reply that stopped after the firmware revision, which leaves
                // protocolRev null.
                if (string.IsNullOrEmpty(ProtocolRevision))
                {
                    return;
                }
                char[] splitter = { '_' };
                // Example: '4_1_7' gives major 4, minor 1 and build 7. A single part such as '4'
                // sets only the major number, and four or more parts also set only the major
                // number, since neither branch below matches their count.
                string[] markers = ProtocolRevision.Split(splitter);
                // Convert.ToInt32 throws on text that is not a number, so a malformed revision
                // string makes Read fail, since Read calls this method last.
                ProtocolRevMajor = Convert.ToInt32(markers[0]);

                // the first marker will always be the major rev
                if (markers.Length == 2)
                {
                    // if there are 2 markers, the second could be either the Minor rev
                    // or a big build number
                    if (markers[1].Length == 2)
                    {
                        // The length test counts characters: '4_05' gives minor 5, while '4_5' has
                        // a one-character part and goes to the build branch instead.
                        ProtocolRevMinor = Convert.ToInt32(markers[1]);
                    }
                    else
                    {
                        // Every second-part length other than 2 lands here, including 1 and 3:
                        // '4_5' gives build 5 and '4_123' gives build 123, with minor left at 0.
                        ProtocolRevBuild = Convert.ToInt32(markers[1]);
                    }
                }
                else if (markers.Length == 3)
                {
                    // With three parts the second is the minor number whatever its length, so
                    // '4_5_9' gives minor 5 and build 9.
                    ProtocolRevMinor = Convert.ToInt32(markers[1]);
                    ProtocolRevBuild = Convert.ToInt32(markers[2]);
                }
            }
            /// <summary>
            /// The revision parts and SchemaRevision are left to their C# defaults of 0, and the
            /// three strings start null until Read fills them.
            /// </summary>
            public PowerUpMsg()
            {
                uliData = 0;
                BoardType = 0;
                BoardVersion = 0;
            }
            /// <summary>
            /// The body may stop at any of four points, each guarded by BytesRemaining: after the
            /// 4-byte firmware value, after the three 20-byte strings (64 bytes), after the
            /// terminator byte (65 bytes), or after the schema value (69 bytes); schema 1 adds two
            /// board bytes for 71.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                // Read unconditionally, unlike every later field, so every body must carry at
                // least this 4-byte value.
                uliData = reader.ReadUInt32();
                if(reader.BytesRemaining > 0)
                {
                    // The three revision strings are fixed 20-byte ASCII fields, so each read
                    // always uses up exactly 20 bytes.
                    protocolRev = reader.ReadAscii(20, true);
                    // The order protocol, internal, external fixes which 20-byte string lands in
                    // which property; swapping two reads would swap the properties.
                    internalInkDBRevision = reader.ReadAscii(20, true);
                    externalInkDBRevision = reader.ReadAscii(20, true);
                    // the data after this point is optional, but introduced after
                    // the Gen-4 release of the firmware
                    if (reader.BytesRemaining > 0) 
                    {
                        // This byte is skipped, not stored, so that the schema revision after it
                        // starts on the right offset.
                        reader.ReadByte(); // read the termination byte
                        // A body of exactly 65 bytes stops here, leaving SchemaRevision 0 and both
                        // board fields 0.
                        if (reader.BytesRemaining > 0)
                        {
                            SchemaRevision = reader.ReadUInt32();
                            // Only schema 1 carries board type and version. Schema 0 and any
                            // unknown schema leave both at 0, as the constructor set them.
                            switch (SchemaRevision)
                            {
                                // Only this branch reads the two board bytes, type first and then
                                // version.
                                case 1:
                                    {
                                        BoardType = reader.ReadByte();
                                        BoardVersion = reader.ReadByte();
                                    }
                                    break;
                                // Schema 0 and any unknown schema read nothing more, so bytes
                                // after the schema value stay unread in the reader.
                                case 0:
                                default:
                                    {
 
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Runs even for the short reply, which is why ParseProtocolRev returns early when
                // the revision string is empty.
                ParseProtocolRev();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        // ID 0x09
        public class AcknowledgeMsg: IBinaryReadWrite
        {
            public byte messageID;
            public byte acknowledgeSequenceNum;
            
            public uint encoderRate;
            public uint responseCode;
            public uint encoderCount;

            /// <summary>
            /// Takes a fixed 14 bytes with no length check: two single bytes, then three 4-byte
            /// values in the order the fields are declared.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                messageID = reader.ReadByte();
                acknowledgeSequenceNum = reader.ReadByte();
                encoderRate = reader.ReadUInt32();
                responseCode = reader.ReadUInt32();
                encoderCount = reader.ReadUInt32();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        // ID 0x48
        public class LoggingRequest: IBinaryReadWrite
        {
            /// <summary>
            /// Write sends these two 4-byte values as an 8-byte body, ethernetFilter first.
            /// </summary>
            public uint ethernetFilter;
            public uint standardIoFilter;

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(ethernetFilter);
                writer.Write(standardIoFilter);
            }
        }

        // ID 0x49
        public class ImagerLogMessage : IBinaryReadWrite
        {
            public uint messageType;
            /// <summary>
            /// Counts the ASCII bytes that follow; Read checks it against what remains before the
            /// text is read.
            /// </summary>
            public uint messageLength;
            public string logMessage;
            public ImagerLogMessage()
            {
            }
            public void Read(BrarimexBinaryReader reader)
            {
                // Example: type 1, length 5 and five text bytes make a 13-byte body; a length of 6
                // with only 5 bytes left throws in EnsureAvailable instead of reading past the
                // body.
                messageType = reader.ReadUInt32();
                messageLength = reader.ReadUInt32();
                EnsureAvailable(reader, (long)messageLength);
                // The int cast is reached only after the check, so the length used here is never
                // larger than the bytes remaining at that point.
                logMessage = reader.ReadAscii((int)messageLength, false);
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

         // ID 0x06
        public class RasterBufferReadyForData : IBinaryReadWrite
        {
            public byte ucBufferNum;
            public byte ucNumFPGABuffsRemaining;
            public uint uliPageNumber;
            /// <summary>
            /// The four ink values are read in the order 8000, A000, C000, E000 and kept exactly as
            /// received.
            /// </summary>
            public uint pen8000Ink;
            public uint penA000Ink;
            public uint penC000Ink;
            public uint penE000Ink;
            public uint encoderCount;
            public bool pagePrinted;

            /// <summary>
            /// Fixed layout with no length check: two single bytes, six 4-byte values (26 bytes so
            /// far) and a final boolean.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                ucBufferNum = reader.ReadByte();
                ucNumFPGABuffsRemaining = reader.ReadByte();
                uliPageNumber = reader.ReadUInt32();
                pen8000Ink = reader.ReadUInt32();
                penA000Ink = reader.ReadUInt32();
                penC000Ink = reader.ReadUInt32();
                penE000Ink = reader.ReadUInt32();
                encoderCount = reader.ReadUInt32();
                pagePrinted = reader.ReadBoolean();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        // ID 0x10
        public class WriteFpgaRegister : IBinaryReadWrite
        {
            public uint fpgaAddress;
            public uint fpgaData;
            /// <summary>
            /// Returns 8 because Write sends two 4-byte values; it is a literal, not computed, so
            /// it must change together with Write.
            /// </summary>
            internal int GetSize()
            {
                return 8;
            }
            /// <summary>
            /// Address first, then data, the same order that ReadFpgaRegisterResponse reads them
            /// back.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(fpgaAddress);
                writer.Write(fpgaData);
            }

            public void Read(BrarimexBinaryReader Reader)
            {
            }
        }

        // ID 0x11
        public struct ReadFpgaRegister : IBinaryReadWrite
        {
            /// <summary>
            /// ReadFpgaRegister is a struct, so assigning it copies the address; a copy handed to
            /// Write sends the value it had when copied, not later changes to the original.
            /// </summary>
            public uint fpgaAddress;
            
            public void Write(BrarimexBinaryWriter writer)
            {
                // Write and Read each move one 4-byte address, so the body is 4 bytes in both
                // directions.
                writer.Write(fpgaAddress);
            }

            public void Read(BrarimexBinaryReader Reader)
            {
                fpgaAddress = Reader.ReadUInt32();
            }
        }

        // ID 0x12
        public class ReadFpgaRegisterResponse : IBinaryReadWrite
        {
            public uint fpgaAddress;
            public uint fpgaData;

            /// <summary>
            /// Only received from the controller; calling Write throws.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Reads 8 bytes, address then data, with no length check.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                fpgaAddress = reader.ReadUInt32();
                fpgaData = reader.ReadUInt32();
            }
        }

        // ID 0xa1
        public class ReadBulkData : IBinaryReadWrite
        {
            public uint startAddress;
            /// <summary>
            /// Counted in 4-byte words, not bytes.
            /// </summary>
            public uint readLength;     // in the unit of words
            /// <summary>
            /// Sent as one byte after the two 4-byte values, giving a 9-byte body.
            /// </summary>
            public byte incrementAddress;

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(startAddress);
                writer.Write(readLength);
                writer.Write(incrementAddress);
            }

            /// <summary>
            /// Mirrors Write field for field, so a body written by Write reads back to the same
            /// three values.
            /// </summary>
            public void Read(BrarimexBinaryReader Reader)
            {
                startAddress = Reader.ReadUInt32();
                readLength = Reader.ReadUInt32();
                incrementAddress = Reader.ReadByte();
            }
        }

        // ID 0xa2
        public class ReadBulkDataReturn : IBinaryReadWrite
        {
            public uint startAddress;
            public uint readLength;  // in the unit of words

            /// <summary>
            /// Filled by Read with readLength entries. Write walks it with foreach, so it must be
            /// non-null before writing, though an empty array is accepted and writes no data bytes.
            /// </summary>
            public uint[] data;

            /// <summary>
            /// Each value is turned into bytes with BitConverter, which uses the machine's byte
            /// order, and nothing is written in place of the data when the array is empty.
            /// readLength is written as stored, so it should match data.Length.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(startAddress);
                writer.Write(readLength);

                // Collects every value's 4 bytes first so the data goes out in a single writer
                // call; 3 values give a 12-byte array.
                List<byte> b = new List<byte>();
                foreach (uint dd in data)
                {
                    b.AddRange(BitConverter.GetBytes(dd));
                }

                writer.Write(b.ToArray(), false);
            }

            /// <summary>
            /// readLength counts 4-byte words: 3 words means 12 data bytes follow.
            /// </summary>
            public void Read(BrarimexBinaryReader Reader)
            {
                startAddress = Reader.ReadUInt32();
                readLength = Reader.ReadUInt32();

                // Checks the byte count (words × 4) as a long before the cast to int below, so an
                // oversized length throws instead of wrapping.
                EnsureAvailable(Reader, (long)readLength * 4);
                byte[] dataBytes = Reader.ReadBytes((int)readLength * 4);
                // Example: readLength 3 reads 12 bytes and decodes entries from offsets 0, 4 and
                // 8. A readLength of 0 reads no bytes and yields an empty array.
                data = new uint[readLength];

                for (int i = 0; i < readLength; i++)
                {
                    
                    // BitConverter uses the machine's byte order here as it does in Write, so a
                    // body written and read on the same machine round-trips to the same values.
                    data[i] = BitConverter.ToUInt32(dataBytes, i * 4);
                }

            }
        }


         // ID 0x34
        public class ImagerError: IBinaryReadWrite
        {
            /// <summary>
            /// Private setters mean only Read fills these; a fresh instance has code 0 and null
            /// data.
            /// </summary>
            public UInt32 ErrorCode { get; private set;}
            /// <summary>
            /// After Read this holds null, an ImagerError2, ImagerError9 or ImagerError29 object,
            /// or a string taken from Resources.
            /// </summary>
            public object ErrorData { get; private set; }

            public void Read(BrarimexBinaryReader reader)
            {
                // Read unconditionally, so every error body must start with the 4-byte code.
                ErrorCode = reader.ReadUInt32();

                // Cleared before any check so that reusing one instance never keeps the detail of
                // an earlier error.
                ErrorData = null;

                // Any detail is parsed only if bytes follow the code. A bare code always leaves
                // ErrorData null, even for codes that have a resource text.
                if (reader.BytesRemaining > 0)
                {
                    // Example: code 9 followed by detail bytes builds an ImagerError9 and passes
                    // it this same reader, so that class decides how many bytes it takes.
                    switch (ErrorCode)
                    {
                        // Codes 26 to 28 may carry bytes, but they are left unread and ErrorData
                        // stays null.
                        case 26:
                        case 27:
                        case 28:
                            {
                                
                            }
                            break;
                        // The new object reads from the same reader, so it consumes the detail
                        // bytes itself and leaves the position after them.
                        case 29:
                            {
                                ErrorData = new ImagerError29();
                                ((ImagerError29)ErrorData).Read(reader);
                            }
                            break;
                        case 9:
                            {
                                ErrorData = new ImagerError9();
                                ((ImagerError9)ErrorData).Read(reader);
                            }
                            break;
                        case 2:
                            {
                                ErrorData = new ImagerError2();
                                ((ImagerError2)ErrorData).Read(reader);
                            }
                            break;
                        // Codes 0, 30 and any code above 30 match no inner case, so ErrorData
                        // stays null for them even when bytes follow the code.
                        default:
                            {
                                // For codes with no structured payload, ErrorData becomes the
                                // localized text string instead of an object. Callers must check
                                // the runtime type before casting it.
                                switch (ErrorCode)
                                {
                                    // For these codes the detail bytes after the code are never
                                    // read; only the code's resource text is stored. Code 12 with
                                    // trailing bytes gives ErrorData equal to Resources.Error12.
                                    case 1:
                                        {
                                            ErrorData = Resources.Error01;
                                        }
                                        break;
                                    case 3:
                                        {
                                            ErrorData = Resources.Error03;
                                        }
                                        break;
                                    case 4:
                                        {
                                            ErrorData = Resources.Error04;
                                        }
                                        break;
                                    case 5:
                                        {
                                            ErrorData = Resources.Error05;
                                        }
                                        break;
                                    case 6:
                                        {
                                            ErrorData = Resources.Error06;
                                        }
                                        break;
                                    case 7:
                                        {
                                            ErrorData = Resources.Error07;
                                        }
                                        break;
                                    case 8:
                                        {
                                            ErrorData = Resources.Error08;
                                        }
                                        break;
                                    case 10:
                                        {
                                            ErrorData = Resources.Error10;
                                        }
                                        break;
                                    case 11:
                                        {
                                            ErrorData = Resources.Error11;
                                        }
                                        break;
                                    case 12:
                                        {
                                            ErrorData = Resources.Error12;
                                        }
                                        break;
                                    case 13:
                                        {
                                            ErrorData = Resources.Error13;
                                        }
                                        break;
                                    case 14:
                                        {
                                            ErrorData = Resources.Error14;
                                        }
                                        break;
                                    case 15:
                                        {
                                            ErrorData = Resources.Error15;
                                        }
                                        break;
                                    case 16:
                                        {
                                            ErrorData = Resources.Error16;
                                        }
                                        break;
                                    case 17:
                                        {
                                            ErrorData = Resources.Error17;
                                        }
                                        break;
                                    case 18:
                                        {
                                            ErrorData = Resources.Error18;
                                        }
                                        break;
                                    case 19:
                                        {
                                            ErrorData = Resources.Error19;
                                        }
                                        break;
                                    case 20:
                                        {
                                            ErrorData = Resources.Error20;
                                        }
                                        break;
                                    case 21:
                                        {
                                            ErrorData = Resources.Error21;
                                        }
                                        break;
                                    case 22:
                                        {
                                            ErrorData = Resources.Error22;
                                        }
                                        break;
                                    case 23:
                                        {
                                            ErrorData = Resources.Error23;
                                        }
                                        break;
                                    case 24:
                                        {
                                            ErrorData = Resources.Error24;
                                        }
                                        break;
                                    case 25:
                                        {
                                            ErrorData = Resources.Error25;
                                        }
                                        break;

                                }
                                
                            }
                            break;
                    }
                }
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        // ID 0x68
        public class ImagerWarning : IBinaryReadWrite
        {
            public uint warningCode;
            public string description;
            public void Read(BrarimexBinaryReader reader)
            {
                warningCode = reader.ReadUInt32();
                // Takes every byte left in the body as the description, so this must stay the last
                // field that Read takes.
                description = reader.ReadAscii((int)reader.BytesRemaining, true);
            }
            
            public void Write(BrarimexBinaryWriter writer)
            {
            }

            public override string ToString()
            {
                string returnString = "";
                // The code is used as an index into WARNING_MESSAGES only when it is in range; a
                // larger code is printed as a bare number.
                if (warningCode < WARNING_MESSAGES.Length)
                {
                    // Example: code 3 prints Resources.Warning03 followed by '(warning code: 3)';
                    // code 9 prints Warning00's text with 9, since slot 9 repeats it; code 21 goes
                    // to the else branch because the table has 21 entries, 0 to 20.
                    returnString = String.Format("{0} (warning code: {1})", WARNING_MESSAGES[warningCode], warningCode);
                }
                else
                {
                    returnString = String.Format("Warning code: {0}", warningCode);
                }
                return returnString;
            }
        }
        
        // ID 0x55
        public class PrintRecord: IBinaryReadWrite
        {
            public byte ucBufferNum;
            public uint uliPageNumber;
            public byte ucGeneratePulse_1;
            public byte ucGeneratePulse_2;
            public uint uliByteCount;
            public byte[] recordBytes;
            /// <summary>
            /// Sends an 11-byte prefix (1 + 4 + 1 + 1 + 4) and then recordBytes. uliByteCount is
            /// written as stored, not taken from recordBytes.Length, so 100 record bytes need
            /// uliByteCount set to 100.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(ucBufferNum);
                writer.Write(uliPageNumber);
                writer.Write(ucGeneratePulse_1);
                writer.Write(ucGeneratePulse_2);
                writer.Write(uliByteCount);
                writer.Write(recordBytes, false);
            }
            public void Read( BrarimexBinaryReader reader)
            {
            }
        }

        // ID 0x55
        public class PrintImage : IBinaryReadWrite
        {
            /// <summary>
            /// readonly with an initializer, so every PrintImage sends this same first byte and no
            /// caller can change it after construction.
            /// </summary>
            public readonly byte ucImageDataFlag = 0xf8;
            public uint uiBitsWidth;
            public uint uiBytesWidth;
            public uint uiBitsHeight;
            public byte invertedPixels;
            public byte rotateImage;
            public byte flipVerticalAxis;
            public uint uiDataLength;
            public byte[] ucImageData;
            /// <summary>
            /// Sends a 20-byte prefix before the image data: the flag byte, three 4-byte sizes,
            /// three option bytes and the 4-byte length.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(ucImageDataFlag);
                writer.Write(uiBitsWidth);
                writer.Write(uiBytesWidth);
                writer.Write(uiBitsHeight);
                writer.Write(invertedPixels);
                writer.Write(rotateImage);
                writer.Write(flipVerticalAxis);
                // uiDataLength is written as stored, not taken from ucImageData.Length, so the
                // caller must keep the two in step.
                writer.Write(uiDataLength);
                writer.Write(ucImageData, false);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        // ID 0x56
        public class StartPrint : IBinaryReadWrite
        {
            public string fileName;
            public JobRecord jobRecord;

            /// <summary>
            /// After the 14 name bytes the same reader goes to JobRecord.Read. With no bitmaps that
            /// record is 127 bytes: 87 fixed, 30 for the raster config, 5 for the rip config, none
            /// for fonts and 5 for the bitmap config.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {                
                // The file name is a fixed 14-byte ASCII field.
                fileName = reader.ReadAscii(14, true);
                jobRecord = new JobRecord();
                jobRecord.Read(reader);
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                // When fileName is null, the 14 name bytes are left out altogether, which shifts
                // the job record that follows.
                if (fileName != null)
                {
                    // Example: 'job1' writes 4 bytes and the loop below adds 10 zeros, 14 bytes in
                    // all.
                    writer.WriteAscii(fileName);
                    // Pads with zero bytes up to 14. A name longer than 14 characters is written
                    // in full with no padding, which moves every field after it.
                    for (int i = fileName.Length; i < 14; i++)
                    {
                        writer.Write((byte)0);
                    }
                }
                // With jobRecord null the body ends after the name, while Read always expects a
                // job record after it.
                if (jobRecord != null)
                {
                    jobRecord.Write(writer);
                }
            }
        }
        
        /// <summary>
        /// Layout: a 4-byte schema, 14-byte file name, 64-byte job name, contrast byte, 4-byte
        /// fixed record length, then the four sub-configs in order.
        /// </summary>
        public class JobRecord : IBinaryReadWrite
        {
            public uint uiSchemaRevision;
            public string byteucFilename;
            public string ucPrintJobName;
            public byte ucContrast;
            public uint fixedRecordLength;
            public RasterBufferConfig rasterBufferConfig;
            public RipConfig ripConfig;
            public FontConfig fontConfig;
            public BitmapConfig bitmapConfig;
            public JobRecord()
            {
            }

            /// <summary>
            /// The name fields are dereferenced without a null check, so both must be set before
            /// writing. Sub-configs that are null are skipped, but Read always expects all four.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(uiSchemaRevision);
                writer.WriteAscii(byteucFilename);
                // Example: a 9-character file name gets 5 zero bytes; for 14 or more characters
                // the loop adds nothing.
                for (int i = byteucFilename.Length; i < 14; i++)
                {
                    writer.Write((byte)0);
                }
                writer.WriteAscii(ucPrintJobName);
                // The same padding rule with 64: a 20-character job name gets 44 zero bytes.
                for (int i = ucPrintJobName.Length; i < 64; i++)
                {
                    writer.Write((byte)0);
                }
                writer.Write(ucContrast);

                writer.Write(fixedRecordLength);

                // Each sub-config writes into the same writer, so this order is the wire order and
                // must match the order Read uses.
                if (rasterBufferConfig != null)
                {
                    rasterBufferConfig.Write(writer);
                }
                if (ripConfig != null)
                {
                    ripConfig.Write(writer);
                }
                if (fontConfig != null)
                {
                    fontConfig.Write(writer);
                }
                if (bitmapConfig != null)
                {
                    bitmapConfig.Write(writer);
                }
            }

            public void Read(BrarimexBinaryReader reader)
            {
                // The fixed part is 87 bytes (4 + 14 + 64 + 1 + 4) before the sub-configs.
                uiSchemaRevision = reader.ReadUInt32();
                byteucFilename = reader.ReadAscii(14, true);
                ucPrintJobName = reader.ReadAscii(64, true);
                ucContrast = reader.ReadByte();
                fixedRecordLength = reader.ReadUInt32();

                // FontConfig.Read consumes nothing, so the bitmap config is read straight after
                // the rip config.
                rasterBufferConfig = new RasterBufferConfig();
                // RasterBufferConfig.Read consumes its 30 fixed bytes and none for the regions, so
                // the rip config starts right after those 30 bytes.
                rasterBufferConfig.Read(reader);
                ripConfig = new RipConfig();
                // RipConfig.Read takes 5 bytes, a size and a count.
                ripConfig.Read(reader);
                fontConfig = new FontConfig();
                fontConfig.Read(reader);
                bitmapConfig = new BitmapConfig();
                // BitmapConfig.Read takes a 5-byte header and then one record per bitmap, so this
                // call consumes the rest of the job record.
                bitmapConfig.Read(reader);
            }
        }

        public class BitmapConfig : IBinaryReadWrite
        {
            public uint recordSize;
            public byte numBitmaps;
            public List<BitmapRecord> bitmapRecords;

            public BitmapConfig()
            {
            }

            /// <summary>
            /// The bitmap count is a single byte, so a config holds at most 255 bitmaps.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                // recordSize is read as stored; nothing here compares it with the bytes the
                // records actually take.
                recordSize = reader.ReadUInt32();
                numBitmaps = reader.ReadByte();
                // The list is made new on each Read, so reading twice into one object replaces the
                // records instead of adding to them.
                bitmapRecords = new List<BitmapRecord>();
                for (int i = 0; i < numBitmaps; i++)
                {
                    BitmapRecord bitmap = new BitmapRecord();
                    // Each record reads its own header and raster bytes, so the loop advances by a
                    // different number of bytes for each bitmap.
                    bitmap.Read(reader);
                    bitmapRecords.Add(bitmap);
                }
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(recordSize);
                writer.Write(numBitmaps);
                // numBitmaps is written as stored, not taken from the list, so it must equal
                // bitmapRecords.Count.
                foreach (BitmapRecord bitmapRec in bitmapRecords)
                {
                    bitmapRec.Write(writer);
                }
            }
        }

        public class BitmapHeader : IBinaryReadWrite
        {
            public string ucBitmapName;
            public uint uliTransposedByteWidth;
            public uint uliTransposedBitHeight;
            public uint uliRasterDataSize;
            public byte[] rasterData;
            public BitmapHeader()
            {
            }

            public void Read(BrarimexBinaryReader reader)
            {
                // A 64-byte name and three 4-byte values make a 76-byte prefix before the raster
                // bytes.
                ucBitmapName = reader.ReadAscii(64, true);
                uliTransposedByteWidth = reader.ReadUInt32();
                uliTransposedBitHeight = reader.ReadUInt32();
                uliRasterDataSize = reader.ReadUInt32();
                // The raster size comes from the wire, so it is checked before the bytes are read.
                EnsureAvailable(reader, (long)uliRasterDataSize);
                // Example: uliRasterDataSize 500 with only 400 bytes left throws in
                // EnsureAvailable before ReadBytes runs.
                rasterData = reader.ReadBytes((int)uliRasterDataSize);
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.WriteAscii(ucBitmapName);
                // Pads the name to 64 bytes; a 10-character name gets 54 zeros.
                for (int i = ucBitmapName.Length; i < 64; i++)
                {
                    writer.Write((byte)0);
                }
                writer.Write(uliTransposedByteWidth);
                writer.Write(uliTransposedBitHeight);
                writer.Write(uliRasterDataSize);
                // Writes uliRasterDataSize bytes one at a time; rasterData must hold at least that
                // many or the write throws.
                for (int i = 0; i < uliRasterDataSize; i++)
                {
                    // Bytes in rasterData beyond uliRasterDataSize are not sent.
                    writer.Write(rasterData[i]);
                }
            }
        }

        public class BitmapRecord : IBinaryReadWrite
        {
            public uint uiSchemaRevision;
            public string ucFilename;
            /// <summary>
            /// Filled only by Read. A record built in code has no header, and Write then leaves the
            /// header bytes out.
            /// </summary>
            private BitmapHeader bitmapHeader;

            public BitmapRecord()
            {
            }

            public void Read(BrarimexBinaryReader reader)
            {
                // Each record is 4 + 14 bytes followed by a BitmapHeader, so a record with no
                // raster data is 94 bytes.
                uiSchemaRevision = reader.ReadUInt32();
                ucFilename = reader.ReadAscii(14, true);
                bitmapHeader = new BitmapHeader();
                bitmapHeader.Read(reader);
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(uiSchemaRevision);
                writer.WriteAscii(ucFilename);
                // Pads the file name to 14 bytes as the other fixed names in this file do.
                for (int i = ucFilename.Length; i < 14; i++)
                {
                    writer.Write((byte)0);
                }
                if (bitmapHeader != null)
                {
                    bitmapHeader.Write(writer);
                }
            }
        }

        public class RipConfig : IBinaryReadWrite
        {
            public uint recordSize;
            public byte numLayouts;

            public RipConfig()
            {

            }

            /// <summary>
            /// Read and Write move the same 5 bytes in the same order, size then count.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                recordSize = reader.ReadUInt32();
                numLayouts = reader.ReadByte();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(recordSize);
                writer.Write(numLayouts);
            }
        }

        public class FontConfig : IBinaryReadWrite
        {
            public uint recordSize;
            public byte numFonts;
            public List<FontBlock> fontRecords;
            /// <summary>
            /// Consumes nothing, so JobRecord.Read assumes no font bytes on the wire.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
            }

            /// <summary>
            /// Sends 5 bytes, then every FontBlock in the list once numFonts is above 0; the loop
            /// length comes from the list, not from numFonts.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(recordSize);
                writer.Write(numFonts);
                // When numFonts is 0 the list is never touched, so fontRecords may be null in that
                // case.
                if (numFonts > 0)
                {
                    foreach (FontBlock fontR in fontRecords)
                    {
                        fontR.Write(writer);
                    }
                }
            }
        }

        public class FontBlock : IBinaryReadWrite
        {
            public uint recordLength;
            public List<FontRecord> fontRecords;

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                // recordLength is written as stored and is not computed from the font records that
                // follow; fontRecords must be non-null because foreach walks it.
                writer.Write(recordLength);
                foreach (FontRecord fontRec in fontRecords)
                {
                    fontRec.Write(writer);
                }
            }
        }

        public class FontHeader : IBinaryReadWrite
        {
            public string ucFontName;
            public uint uliNumChars;
            public uint uliFirstChar;
            public uint uliHeight;
            public uint uliAscent;
            public uint uliDescent;
            public byte ucBarcodeFont;

            public void Read(BrarimexBinaryReader reader)
            {
            }

            /// <summary>
            /// Sends 85 bytes when the name fits in 64: the padded name, five 4-byte values and one
            /// byte.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.WriteAscii(ucFontName);
                for (int i = ucFontName.Length; i < 64; i++)
                {
                    writer.Write((byte)0);
                }
                writer.Write(uliNumChars);
                writer.Write(uliFirstChar);
                writer.Write(uliHeight);
                writer.Write(uliAscent);
                writer.Write(uliDescent);
                writer.Write(ucBarcodeFont);
            }
        }

        public class FontRecord : IBinaryReadWrite
        {
            public uint uiSchemaRevision;
            public string ucFilename;
            private FontHeader fontHeader;
            private List<FontChar> fontCharacters = new List<FontChar>();

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                // Order on the wire: schema, 14-byte name, the header if set, then each character
                // block.
                writer.Write(uiSchemaRevision);
                // Uses Write rather than WriteAscii, unlike the other fixed 14-byte names in this
                // file.
                writer.Write(ucFilename);
                for (int i = ucFilename.Length; i < 14; i++)
                {
                    writer.Write((byte)0);
                }
                if (fontHeader != null)
                {
                    fontHeader.Write(writer);
                }
                // fontCharacters is private and starts empty, so this loop writes no characters
                // unless the list has been filled.
                foreach (FontChar fontChar in fontCharacters)
                {
                    fontChar.Write(writer);
                }
            }
        }

        public class FontChar : IBinaryReadWrite
        {
            public uint uliHeight;
            public uint uliWidth;
            public uint uliLeftOffset;
            public uint uliTopOffset;
            public uint uliDelta;
            public uint uliBitmapSize;

            public void Read(BrarimexBinaryReader reader)
            {
            }

            /// <summary>
            /// Six 4-byte values, 24 bytes; uliBitmapSize is written, but no bitmap bytes are
            /// written by this class.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(uliHeight);
                writer.Write(uliWidth);
                writer.Write(uliLeftOffset);
                writer.Write(uliTopOffset);
                writer.Write(uliDelta);
                writer.Write(uliBitmapSize);
            }
        }

        public class RasterBufferConfig : IBinaryReadWrite
        {
            /// <summary>
            /// The fixed part read and written here is 30 bytes: the 4-byte size, the buffer-count
            /// byte, five 4-byte values, the prefill byte and the 4-byte region count.
            /// </summary>
            public uint recordSize;
            public byte ucNumBuffs;
            public uint uliBuffSize;
            public uint uliLongWordsInLine;
            public uint uliNumberLinesInImage;
            public uint uiHorizDpi;
            public uint uiVertDpi;
            public byte ucBufferPrefill;
            public uint uliNumClearRegions;
            public List<BufferClearRegion> clearRegions;
            public List<PulseConfig> bufferPulseConfigs;
            /// <summary>
            /// Reads only up to the clear regions; the pulse configs that Write appends are not
            /// read back.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                recordSize = reader.ReadUInt32();
                ucNumBuffs = reader.ReadByte();
                uliBuffSize = reader.ReadUInt32();
                uliLongWordsInLine = reader.ReadUInt32();
                uliNumberLinesInImage = reader.ReadUInt32();
                uiHorizDpi = reader.ReadUInt32();
                uiVertDpi = reader.ReadUInt32();
                ucBufferPrefill = reader.ReadByte();
                uliNumClearRegions = reader.ReadUInt32();
                // Each clear region is three 4-byte values, so the count is checked against 12
                // bytes per region before any allocation.
                EnsureAvailable(reader, (long)uliNumClearRegions * 12);
                // Capacity comes from the checked count; for example 2 regions need at least 24
                // bytes left or EnsureAvailable throws first.
                clearRegions = new List<BufferClearRegion>((int)uliNumClearRegions);
                for (int i = 0; i < uliNumClearRegions; i++)
                {
                    BufferClearRegion clearRegion = new BufferClearRegion();
                    // BufferClearRegion.Read consumes nothing, so the bytes for each region stay
                    // in the reader.
                    clearRegion.Read(reader);
                    clearRegions.Add(clearRegion);
                }
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(recordSize);
                writer.Write(ucNumBuffs);
                writer.Write(uliBuffSize);
                writer.Write(uliLongWordsInLine);
                writer.Write(uliNumberLinesInImage);
                writer.Write(uiHorizDpi);
                writer.Write(uiVertDpi);
                writer.Write(ucBufferPrefill);
                writer.Write(uliNumClearRegions);
                // The count is written as stored, so it should equal clearRegions.Count.
                if (uliNumClearRegions > 0)
                {
                    // Each region adds 12 bytes, so 3 regions add 36.
                    foreach (BufferClearRegion clearRegion in clearRegions)
                    {
                        clearRegion.Write(writer);
                    }
                }
                // Pulse configs are optional and carry no count of their own; the receiver has to
                // know how many to expect.
                if (bufferPulseConfigs != null)
                {
                    // Each pulse config adds 2 bytes after the regions.
                    foreach (PulseConfig pulseConfig in bufferPulseConfigs)
                    {
                        pulseConfig.Write(writer);
                    }
                }
            }
        }

        public class BufferClearRegion : IBinaryReadWrite
        {
            public uint uliNumBytesToClear;
            public uint uliStartByteNumber;
            public uint uliSkipBytes;

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                // Count, start, skip: 12 bytes in this order.
                writer.Write(uliNumBytesToClear);
                writer.Write(uliStartByteNumber);
                writer.Write(uliSkipBytes);
            }
        }

        public class PulseConfig : IBinaryReadWrite
        {
            public byte ucTriggerGen1;
            public byte ucTriggerGen2;

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                // Two single bytes, generator 1 then generator 2.
                writer.Write(ucTriggerGen1);
                writer.Write(ucTriggerGen2);
            }
        }

        /// <summary>
        /// Has no Read or Write and does not implement IBinaryReadWrite; it only groups the fields
        /// of one buffer.
        /// </summary>
        public struct FixedPrintBufferReady
        {
            public byte ucBufferNum;
            public uint uliPageNumber;
            public byte ucGeneratePulse;
            public uint uliPulseDuration;
            public uint uliPulseDelay;
            public byte ucOutputChannelNumber;
        }

        /// <summary>
        /// Has a Read with the same signature as IBinaryReadWrite but does not declare that
        /// interface, so code that takes an IBinaryReadWrite cannot accept it.
        /// </summary>
        public class ImagerStatusUpdate
        {
            public byte Input_Image_Buffer_Status;
            public byte Input_Image_Buffer_Write_Error;
            public byte Motor_Control_Voltage_Status;
            public byte Pen_0_Underrun;
            public byte Pen_1_Underrun;
            public byte Pen_2_Underrun;
            public byte Pen_3_Underrun;
            public byte Pen_0_Error;
            public byte Pen_1_Error;
            public byte Pen_2_Error;
            public byte Pen_3_Error;
            public byte Pen_0_Print_Buffer_Done;
            public byte Pen_1_Print_Buffer_Done;
            public byte Pen_2_Print_Buffer_Done;
            public byte Pen_3_Print_Buffer_Done;
            public byte Pen_0_Print_Status;
            public byte Pen_1_Print_Status;
            public byte Pen_2_Print_Status;
            public byte Pen_3_Print_Status;
            public byte Input_0_Status;
            public byte Input_1_Status;
            public byte Input_2_Status;
            public byte Input_3_Status;
            public byte Input_4_Status;
            public byte Input_5_Status;
            public byte Input_0_Debounced_Status;
            public byte Input_1_Debounced_Status;
            public byte Input_2_Debounced_Status;
            public byte Input_3_Debounced_Status;
            public byte Input_4_Debounced_Status;
            public byte Input_5_Debounced_Status;
            public byte Pen_0_Status_Word;
            public byte Pen_1_Status_Word;
            public byte Pen_2__Status_Word;
            public byte Pen_3_Status_Word;
            public uint PageNumber;
            public uint BufferNumber;

            /// <summary>
            /// Field order is the wire order: 35 single bytes followed by two 4-byte values.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                Input_Image_Buffer_Status = reader.ReadByte();
                Input_Image_Buffer_Write_Error = reader.ReadByte();
                Motor_Control_Voltage_Status = reader.ReadByte();
                Pen_0_Underrun = reader.ReadByte();
                Pen_1_Underrun = reader.ReadByte();
                Pen_2_Underrun = reader.ReadByte();
                Pen_3_Underrun = reader.ReadByte();
                Pen_0_Error = reader.ReadByte();
                Pen_1_Error = reader.ReadByte();
                Pen_2_Error = reader.ReadByte();
                Pen_3_Error = reader.ReadByte();
                Pen_0_Print_Buffer_Done = reader.ReadByte();
                Pen_1_Print_Buffer_Done = reader.ReadByte();
                Pen_2_Print_Buffer_Done = reader.ReadByte();
                Pen_3_Print_Buffer_Done = reader.ReadByte();
                Pen_0_Print_Status = reader.ReadByte();
                Pen_1_Print_Status = reader.ReadByte();
                Pen_2_Print_Status = reader.ReadByte();
                Pen_3_Print_Status = reader.ReadByte();
                Input_0_Status = reader.ReadByte();
                Input_1_Status = reader.ReadByte();
                Input_2_Status = reader.ReadByte();
                Input_3_Status = reader.ReadByte();
                Input_4_Status = reader.ReadByte();
                Input_5_Status = reader.ReadByte();
                Input_0_Debounced_Status = reader.ReadByte();
                Input_1_Debounced_Status = reader.ReadByte();
                Input_2_Debounced_Status = reader.ReadByte();
                Input_3_Debounced_Status = reader.ReadByte();
                Input_4_Debounced_Status = reader.ReadByte();
                Input_5_Debounced_Status = reader.ReadByte();
                Pen_0_Status_Word = reader.ReadByte();
                Pen_1_Status_Word = reader.ReadByte();
                Pen_2__Status_Word = reader.ReadByte();
                Pen_3_Status_Word = reader.ReadByte();
                // The body is 43 bytes in all: 35 single bytes, then PageNumber and BufferNumber.
                PageNumber = reader.ReadUInt32();
                BufferNumber = reader.ReadUInt32();
            }
        }
         // ID 0x8E
        public class ImagerStatus:IBinaryReadWrite
        {
            public uint schemaRevisionNumber;
            public string jobName;
            public uint jobStartTime;
            public uint currentTime;
            public byte imagerState;
            public uint pagesPrinted;
            public uint encoderRate;
            public uint elapsedTimeSincePurge;
            public uint imager_Warning_Code;
            public uint imager_Error_Code;
            /// <summary>
            /// The four spares are read only to keep the following fields at their offsets; nothing
            /// here interprets them.
            /// </summary>
            public uint imager_Spare_1;
            public uint imager_Spare_2;
            public uint imager_Spare_3;
            public uint imager_Spare_4;
            public List<PenStatus> pens;
            public byte numberInputsReported;
            /// <summary>
            /// Always read as one 4-byte value whatever numberInputsReported says; the same holds
            /// for outputs and numberOutputsReported.
            /// </summary>
            public uint inputs;
            public byte numberOutputsReported;
            public uint outputs;
            public uint[] stackLightOutputs;

            /// <summary>
            /// Read fills exactly four pen entries and four stack-light values, sized here.
            /// Changing either count changes how many bytes Read consumes.
            /// </summary>
            public ImagerStatus()
            {
                pens = new List<PenStatus>();
                for (int i = 0; i < 4; i++)
                {
                    pens.Add(new PenStatus());
                }
                stackLightOutputs = new uint[4];
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }

            public void Read(BrarimexBinaryReader reader)
            {
                // Fixed total of 271 bytes: 113 up to the last spare, 4 × 33 for the pens, 10 for
                // the input and output fields and 16 for the stack lights.
                schemaRevisionNumber = reader.ReadUInt32();
                // The job name is a fixed 64-byte ASCII field.
                jobName = reader.ReadAscii(64, true);
                jobStartTime = reader.ReadUInt32();
                currentTime = reader.ReadUInt32();
                imagerState = reader.ReadByte();
                pagesPrinted = reader.ReadUInt32();
                encoderRate = reader.ReadUInt32();
                elapsedTimeSincePurge = reader.ReadUInt32();
                imager_Warning_Code = reader.ReadUInt32();
                imager_Error_Code = reader.ReadUInt32();
                imager_Spare_1 = reader.ReadUInt32();
                imager_Spare_2 = reader.ReadUInt32();
                imager_Spare_3 = reader.ReadUInt32();
                imager_Spare_4 = reader.ReadUInt32();
                for (int i = 0; i < pens.Count; i++)
                {
                    // Fills the four PenStatus objects the constructor made, so a second Read
                    // overwrites them in place instead of adding pens.
                    pens[i].Read(reader);
                }
                numberInputsReported = reader.ReadByte();
                inputs = reader.ReadUInt32();
                numberOutputsReported = reader.ReadByte();
                outputs = reader.ReadUInt32();
                for (int i = 0; i < stackLightOutputs.Length; i++ )
                {
                    stackLightOutputs[i] = reader.ReadUInt32();
                }
            }
        }

        public class PenStatus: IBinaryReadWrite
        {
            public byte enableStatus;
            public byte ink_Level_Low;
            public byte ink_Level_Error;
            public byte test_Status;
            /// <summary>
            /// The pixel count arrives as two 4-byte halves, low then high.
            /// </summary>
            public uint pixelsPrinted_L;
            /// <summary>
            /// Nothing here joins the halves; shifting pixelsPrinted_H left 32 bits and adding
            /// pixelsPrinted_L gives one count, so H 1 and L 5 give 4294967301.
            /// </summary>
            public uint pixelsPrinted_H;
            public uint good_Nozzles;
            public byte penDriverNotResponding;
            public uint spare_1;
            public uint spare_2;
            public uint spare_3;
            public uint spare_4;

            public void Write(BrarimexBinaryWriter writer)
            {
            }

            /// <summary>
            /// Reads 33 bytes: four single bytes, three 4-byte values, one byte and four 4-byte
            /// spares.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                enableStatus = reader.ReadByte();
                ink_Level_Low = reader.ReadByte();
                ink_Level_Error = reader.ReadByte();
                test_Status = reader.ReadByte();
                pixelsPrinted_L = reader.ReadUInt32();
                pixelsPrinted_H = reader.ReadUInt32();
                good_Nozzles = reader.ReadUInt32();
                penDriverNotResponding = reader.ReadByte();
                spare_1 = reader.ReadUInt32();
                spare_2 = reader.ReadUInt32();
                spare_3 = reader.ReadUInt32();
                spare_4 = reader.ReadUInt32();
            }
        }

        public class SetPenConfiguration: IBinaryReadWrite
        {
            public byte penId;
            public bool trackInk;
            /// <summary>
            /// Thresholds are written high half first (_H then _L), the reverse of the
            /// low-then-high order in which PenStatus reads its pixel count.
            /// </summary>
            public uint warningThreshold_H;
            public uint warningThreshold_L;
            public uint errorThreshold_H;
            public uint errorThreshold_L;
            public bool autoReset;
            public bool autoCal;
            public bool powerEnable;
            public bool purgeEnable;
            public bool sparseSpitEnable;
            public bool warmingPulseEnable;
            public bool pixelCountEnable;
            public uint regulatorTrim;
            public uint temperatureA2DThreshold;
            public uint firePulseLength;
            public uint warmingPulseLength;
            public uint subFireInterval;
            public uint encoderSubTick;
            public uint sensorTriggerOffset;
            public uint printMode;
            public uint columnOffset;
            public bool printDirection;
            public uint powerUpDelay;
            public byte penVoltageReprogram;
            public uint warningPercent_X10;
            public uint errorPercent_X10;
            public byte PixelSize_pl;
            public UInt16 CartridgeCapacity_ml;
            public Int16 PercentInkRemaining_X10;

            /// <summary>
            /// Only the fields up to penVoltageReprogram are sent. The percent, pixel-size,
            /// capacity and remaining-ink fields are never written.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                // With one-byte booleans the body is 67 bytes: penId, nine booleans, four
                // threshold halves, ten 4-byte settings and penVoltageReprogram.
                writer.Write(penId);
                writer.Write(trackInk);
                writer.Write(warningThreshold_H);
                writer.Write(warningThreshold_L);
                writer.Write(errorThreshold_H);
                writer.Write(errorThreshold_L);
                writer.Write(autoReset);
                writer.Write(autoCal);
                writer.Write(powerEnable);
                writer.Write(purgeEnable);
                writer.Write(sparseSpitEnable);
                writer.Write(warmingPulseEnable);
                writer.Write(pixelCountEnable);
                writer.Write(regulatorTrim);
                writer.Write(temperatureA2DThreshold);
                writer.Write(firePulseLength);
                writer.Write(warmingPulseLength);
                writer.Write(subFireInterval);
                writer.Write(encoderSubTick);
                writer.Write(sensorTriggerOffset);
                writer.Write(printMode);
                writer.Write(columnOffset);
                writer.Write(printDirection);
                writer.Write(powerUpDelay);
                writer.Write(penVoltageReprogram);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }
        // ID 0x38
        public class LoadStitchTable : IBinaryReadWrite
        {
            /// <summary>
            /// StitchTable is a struct, so this field is never null, but its table array starts
            /// null until set.
            /// </summary>
            public StitchTable stitchTable;

            public void Write(BrarimexBinaryWriter writer)
            {
                // penId goes out first as one byte, ahead of the length and table.
                writer.Write(stitchTable.penId);
                // Writes the length and then the table through a single writer call; the table
                // must not be null.
                writer.Write(stitchTable.tableLength, stitchTable.table);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class ImagerConfigurationTips: IBinaryReadWrite
        {
            public EncoderConfig encoderConfig;
            public SensorConfig sensorConfig;
            public IOConfig ioConfig;
            public bool earlyPageTermination;
            public bool synchClockToHost;
            public byte systemType;
            public byte timeOffset;
            public byte encoderEnableInput;
            public byte sensorEnableInput;
            public byte encoderResampleModeSelect;
            public byte encoderResampleMode;
            public List<InputEventConfig> inputEvtCfgs;
            public List<OutputEventConfig> outputEvtCfgs;
            public List<PulseOutputConfig> outputPulseCfgs;
            public bool autoCenterEnable;
            /// <summary>
            /// The list sizes are fixed here, and Write sends every entry: 15 input events, 18
            /// output events and 2 pulse outputs. With the sizes of those classes that is 15×8,
            /// 18×3 and 2×13 bytes.
            /// </summary>
            public ImagerConfigurationTips()
            {
                encoderConfig = new EncoderConfig();
                sensorConfig = new SensorConfig();
                ioConfig = new IOConfig();
                inputEvtCfgs = new List<InputEventConfig>();
                for (int i = 0; i < 15; i++)
                {
                    inputEvtCfgs.Add(new InputEventConfig());
                }
                outputEvtCfgs = new List<OutputEventConfig>();
                for (int i = 0; i < 18; i++)
                {
                    outputEvtCfgs.Add(new OutputEventConfig());
                }
                outputPulseCfgs = new List<PulseOutputConfig>();
                for (int i = 0; i < 2; i++)
                {
                    outputPulseCfgs.Add(new PulseOutputConfig());
                }
            }

            /// <summary>
            /// With one-byte booleans the message is 238 bytes: encoder 9, sensor 8, I/O 12, eight
            /// flag and setting bytes, then 120, 54 and 26 for the three lists and one final byte.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                // The three sub-blocks go first, in this order, before any flag or list.
                encoderConfig.Write(writer);
                sensorConfig.Write(writer);
                ioConfig.Write(writer);
                writer.Write(earlyPageTermination);
                writer.Write(synchClockToHost);
                writer.Write(systemType);
                writer.Write(timeOffset);
                writer.Write(encoderEnableInput);
                writer.Write(sensorEnableInput);
                writer.Write(encoderResampleModeSelect);
                writer.Write(encoderResampleMode);
                foreach (InputEventConfig evtCfg in inputEvtCfgs)
                {
                    evtCfg.Write(writer);
                }
                foreach (OutputEventConfig outCfg in outputEvtCfgs)
                {
                    outCfg.Write(writer);
                }
                foreach (PulseOutputConfig pulseCfg in outputPulseCfgs)
                {
                    pulseCfg.Write(writer);
                }
                // autoCenterEnable comes after all list entries, so its offset depends on the list
                // sizes.
                writer.Write(autoCenterEnable);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class EncoderConfig : IBinaryReadWrite
        {
            public byte modeSelect;
            /// <summary>
            /// Two bytes on the wire.
            /// </summary>
            public UInt16 encoderDPI;
            public byte encoder_A_InputSelect;
            public byte encoder_B_InputSelect;
            public uint encoderFreeRunDivider;

            /// <summary>
            /// 9 bytes: mode byte, 2-byte DPI, two input-select bytes, then the 4-byte divider.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(modeSelect);
                writer.Write(encoderDPI);
                writer.Write(encoder_A_InputSelect);
                writer.Write(encoder_B_InputSelect);
                writer.Write(encoderFreeRunDivider);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class SensorConfig : IBinaryReadWrite
        {
            public bool inputInvert;
            public byte resolutionSelect;
            public bool leadingEdgeSelect;
            public byte sensorInputSelect;
            public uint sensorFreeRunLoopCount;

            /// <summary>
            /// Two booleans interleaved with two bytes, then a 4-byte count: 8 bytes with one-byte
            /// booleans.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(inputInvert);
                writer.Write(resolutionSelect);
                writer.Write(leadingEdgeSelect);
                writer.Write(sensorInputSelect);
                writer.Write(sensorFreeRunLoopCount);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class IOConfig : IBinaryReadWrite
        {
            public byte input_0_DebounceSelect;
            public byte input_1_DebounceSelect;
            public byte input_2_DebounceSelect;
            public byte input_3_DebounceSelect;
            public byte input_4_DebounceSelect;
            public byte input_5_DebounceSelect;
            public bool output_1_RelayEnable;
            public bool output_2_RelayEnable;
            public byte sparseSpitIncrement;
            public byte lockout;
            public byte hardwareDebugBits;
            public byte externalIO;

            /// <summary>
            /// Six debounce bytes for inputs 0 to 5, two relay booleans, then four single bytes: 12
            /// bytes with one-byte booleans.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(input_0_DebounceSelect);
                writer.Write(input_1_DebounceSelect);
                writer.Write(input_2_DebounceSelect);
                writer.Write(input_3_DebounceSelect);
                writer.Write(input_4_DebounceSelect);
                writer.Write(input_5_DebounceSelect);
                writer.Write(output_1_RelayEnable);
                writer.Write(output_2_RelayEnable);
                writer.Write(sparseSpitIncrement);
                writer.Write(lockout);
                writer.Write(hardwareDebugBits);
                writer.Write(externalIO);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class RipTriggerCfg : IBinaryReadWrite
        {
            public byte inputSelect;
            public byte edgeSelect;
            /// <summary>
            /// Sends inputSelect then edgeSelect, 2 bytes.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(inputSelect);
                writer.Write(edgeSelect);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class InputEventConfig : IBinaryReadWrite
        {
            public byte[] low_high_action;
            public byte[] high_low_action;
            /// <summary>
            /// Both arrays start all zero, so a fresh entry writes 8 zero bytes.
            /// </summary>
            public InputEventConfig()
            {
                low_high_action = new byte[4];
                high_low_action = new byte[4];
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                // Each array goes out as raw bytes with no length prefix, so both must stay 4
                // bytes long.
                writer.Write(low_high_action, false);
                writer.Write(high_low_action, false);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class OutputEventConfig : IBinaryReadWrite
        {
            public byte output_event;
            public byte polarity;
            public byte pulse;
            /// <summary>
            /// Sets all three to 0, which matches the field defaults, so a fresh entry writes 3
            /// zero bytes.
            /// </summary>
            public OutputEventConfig()
            {
                output_event = 0;
                polarity = 0;
                pulse = 0;
            }

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(output_event);
                writer.Write(polarity);
                writer.Write(pulse);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class PulseOutputConfig : IBinaryReadWrite
        {
            public byte ucDelayMode;
            public byte ucPulseMode;
            public uint uliDelayDuration;
            public uint uliPulseDuration;
            public byte ucDelayMultiplier;
            public byte ucPulseMultiplier;
            public byte ucOutputAssign;

            /// <summary>
            /// 13 bytes: two mode bytes, two 4-byte durations, then three single bytes.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(ucDelayMode);
                writer.Write(ucPulseMode);
                writer.Write(uliDelayDuration);
                writer.Write(uliPulseDuration);
                writer.Write(ucDelayMultiplier);
                writer.Write(ucPulseMultiplier);
                writer.Write(ucOutputAssign);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        /// <summary>
        /// Same as PulseOutputConfig but with a leading channel byte, so it is 14 bytes instead of
        /// 13.
        /// </summary>
        public class PulseOutputConfigOld : IBinaryReadWrite
        {
            public byte ucChannelNumber;
            public byte ucDelayMode;
            public byte ucPulseMode;
            public uint uliDelayDuration;
            public uint uliPulseDuration;
            public byte ucDelayMultiplier;
            public byte ucPulseMultiplier;
            public byte ucOutputAssign;

            public void Write(BrarimexBinaryWriter writer)
            {
                // The channel byte comes first; the remaining 13 bytes follow in the same order as
                // PulseOutputConfig.
                writer.Write(ucChannelNumber);
                writer.Write(ucDelayMode);
                writer.Write(ucPulseMode);
                writer.Write(uliDelayDuration);
                writer.Write(uliPulseDuration);
                writer.Write(ucDelayMultiplier);
                writer.Write(ucPulseMultiplier);
                writer.Write(ucOutputAssign);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        // ID 0x42
        public class SetOutputChannel : IBinaryReadWrite
        {
            /// <summary>
            /// Fields are declared below the methods; Write sends channel then value, 2 bytes.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(outputChannelNum);
                writer.Write(outputValue);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public byte outputChannelNum;
            public byte outputValue;
        }

        public class TriggerPulseGenerator : IBinaryReadWrite
        {
            public void Write(BrarimexBinaryWriter writer)
            {
                // A single channel byte is the whole body.
                writer.Write(outputChannelNum);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
            public byte outputChannelNum;
        }

        // ID 0x92
        public class ShiftPenOffset : IBinaryReadWrite
        {
            public void Write(BrarimexBinaryWriter writer)
            {
                // 5 bytes: the stall byte, then the signed 4-byte shift.
                writer.Write(penStallId);
                writer.Write(penSensorOffsetShift);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public byte penStallId;
            /// <summary>
            /// A signed 4-byte value, so a negative shift is allowed.
            /// </summary>
            public int penSensorOffsetShift;
        }

        // ID 0x40
        public class SaveConfiguration : IBinaryReadWrite
        {
            public void Write(BrarimexBinaryWriter writer)
            {
                // Three booleans in this order: config data, raster buffers, auto run.
                writer.Write(saveConfigData);
                writer.Write(saveRasterBuffers);
                writer.Write(autoRun);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }

            public bool saveConfigData;
            public bool saveRasterBuffers;
            public bool autoRun;
        }

        public struct StitchTable
        {
            public byte penId;
            /// <summary>
            /// LoadStitchTable passes this with the table in one call and does not derive it from
            /// table.Length, so the caller keeps the two in step.
            /// </summary>
            public uint tableLength;
            /// <summary>
            /// These attributes only shape the struct when it is marshalled. LoadStitchTable writes
            /// the table through the writer and ignores them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024, ArraySubType = UnmanagedType.U2)]
            public UInt16[] table;
        }

        /// <summary>
        /// Has no Read or Write; the MarshalAs attributes give a 4-byte marshalled layout of three
        /// unsigned bytes and one signed byte, in declared order.
        /// </summary>
        public struct PenCalibrateCommand
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte penID;
            [MarshalAs(UnmanagedType.U1)]
            public byte autoSaveCalibration;
            [MarshalAs(UnmanagedType.U1)]
            public byte firePulseLength;
            [MarshalAs(UnmanagedType.I1)]
            public sbyte tempOffset;
        }

        /// <summary>
        /// Marshalled as three 4-byte values then four single bytes in declared order, 16 bytes.
        /// </summary>
        public struct PenCalibrateResult
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint CalPoints;
            [MarshalAs(UnmanagedType.U4)]
            public uint CartridgeID;
            [MarshalAs(UnmanagedType.U4)]
            public uint R10X;
            [MarshalAs(UnmanagedType.U1)]
            public byte PenID;
            [MarshalAs(UnmanagedType.U1)]
            public byte FiringVoltageSaved;
            [MarshalAs(UnmanagedType.U1)]
            public byte VTrim;
            [MarshalAs(UnmanagedType.U1)]
            public byte CalStatus;
        }

        /// <summary>
        /// Two 4-byte values, 8 bytes when marshalled.
        /// </summary>
        public struct PenCalibrationPoint
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint Temp;
            [MarshalAs(UnmanagedType.U4)]
            public uint CalVtrim;
        }

        public class Utc : IBinaryReadWrite
        {
            public uint utcTime;
            public void Write(BrarimexBinaryWriter writer)
            {
                // A single 4-byte value is the whole body.
                writer.Write(utcTime);
            }
            public void Read(BrarimexBinaryReader reader)
            {

            }
        }

        public class Filename : IBinaryReadWrite
        {
            public string fileName;
            public void Write(BrarimexBinaryWriter writer)
            {
                // Uses Write rather than WriteAscii, so the encoding is whatever the writer's
                // string overload produces.
                writer.Write(fileName);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }
        // ID 0x66
        public class IoStates: IBinaryReadWrite
        {
            public byte numInputsReported;
            public byte numOutputsReported;
            public byte[] inputs;
            public byte[] outputs;
            public IoStates()
            {
            }
            public void Write(BrarimexBinaryWriter writer)
            {
            }
            /// <summary>
            /// Both counts come first, then all inputs, then all outputs; counts 2 and 3 make a
            /// 7-byte body.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                this.numInputsReported = reader.ReadByte();
                this.numOutputsReported = reader.ReadByte();
                // The counts are single bytes, so each array holds at most 255 entries.
                this.inputs = new byte[this.numInputsReported];
                // Arrays are made new on every Read, so earlier states are dropped; a count of 0
                // gives an empty array.
                this.outputs = new byte[this.numOutputsReported];
                for (int i = 0; i < this.numInputsReported; i++ )//read input states
                {
                    this.inputs[i] = reader.ReadByte();
                }
                for (int i = 0; i < this.numOutputsReported; i++)//read output states
                {
                    this.outputs[i] = reader.ReadByte();
                }
            }
        }
        
        public class PrintJobsList: IBinaryReadWrite
        {
            public struct PrintJobId
            {
                public string fileName;          //14 ASCII characters C file_name[14]
                public uint fileSize;          //4 bytes I4 file_size
                public string printJobName;      //64 ASCII characters C print_job_name[64]
            }

            public byte numPrintJobs;
            public List<PrintJobId> printJobs; //vector of Print Job ID 

            public PrintJobsList()
            {
                numPrintJobs = 0;
                printJobs = new List<PrintJobId>();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }

            /// <summary>
            /// printJobs is not cleared, so reading twice into the same object adds the entries
            /// again.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                // Each entry is 82 bytes (14 + 4 + 64), so 3 jobs make a 247-byte body with the
                // count byte.
                numPrintJobs = reader.ReadByte();
                // A byte counter is enough because numPrintJobs is a byte; for 255 jobs the loop
                // stops when i reaches 255.
                for (byte i = 0; i < numPrintJobs; i++)
                {
                    PrintJobId pj;
                    pj.fileName = reader.ReadAscii(14, true);
                    pj.fileSize = reader.ReadUInt32();
                    pj.printJobName = reader.ReadAscii(64, true);
                    printJobs.Add(pj);
                }
            }
        }

        // ID 0x98
        public class ReplaceAlphaCodeTable : IBinaryReadWrite
        {
            public struct ShiftCode
            {
                public string shiftName;
                public byte hour;
                public byte minutes;
            }

            public struct RollOverTime
            {
                public byte hour;
                public byte minute;
            }

            public byte storeToFlash;
            public string[] hour;
            public string[] minute;
            public string[] day;
            public string[] dayOfYear;
            public string[] date;
            public string[] week;
            public string[] month;
            public string[] year;
            public byte firstDayOfWeek;
            /// <summary>
            /// Entries are structs, so all six exist from construction with a null name and zero
            /// times until set.
            /// </summary>
            public ShiftCode[] shiftCodes;
            /// <summary>
            /// A struct, so it is never null and writes two zero bytes unless set.
            /// </summary>
            public RollOverTime rollOverTime;

            /// <summary>
            /// Write sends every slot of every table, so these sizes fix the message length. Each
            /// string slot takes 3 or 11 bytes, padded with '\0'.
            /// </summary>
            public ReplaceAlphaCodeTable()
            {
                hour = new string[24];
                minute = new string[60];
                day = new string[7];
                // 366 slots, one per day of a leap year; like the other tables, every slot is
                // written whether or not it is filled.
                dayOfYear = new string[366];
                date = new string[31];
                week = new string[53];
                month = new string[12];
                year = new string[99];
                // Each of the 6 shift codes is an 11-byte name plus an hour byte and a minute
                // byte, 13 bytes each.
                shiftCodes = new ShiftCode[6];
            }

            /// <summary>
            /// The body is 2190 bytes: 1 flag byte, 633 slots of 3 bytes and 19 slots of 11 bytes
            /// for the tables, 1 byte for the first day, 78 for the shift codes and 2 for the
            /// roll-over time.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(storeToFlash);
                writer.WriteAsciiFixedLength(hour, 3, '\0', true);
                writer.WriteAsciiFixedLength(minute, 3, '\0', true);
                writer.WriteAsciiFixedLength(day, 11, '\0', true);
                writer.WriteAsciiFixedLength(dayOfYear, 3, '\0', true);
                writer.WriteAsciiFixedLength(date, 3, '\0', true);
                writer.WriteAsciiFixedLength(week, 3, '\0', true);
                writer.WriteAsciiFixedLength(month, 11, '\0', true);
                writer.WriteAsciiFixedLength(year, 3, '\0', true);
                writer.Write(firstDayOfWeek);
                for (int i = 0; i < shiftCodes.Length; i++)
                {
                    // Each shift code is the padded 11-byte name, then the hour, then the minutes.
                    writer.WriteAsciiFixedLength(shiftCodes[i].shiftName, 11, '\0', true);
                    writer.Write(shiftCodes[i].hour);
                    writer.Write(shiftCodes[i].minutes);
                }
                writer.Write(rollOverTime.hour);
                writer.Write(rollOverTime.minute);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class StopPrinting : IBinaryReadWrite
        {
            public byte stop_arg;
            public StopPrinting()
            {
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                // One byte; a new instance sends 0.
                writer.Write(this.stop_arg);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class SensorInputEnable : IBinaryReadWrite
        {
            /// <summary>
            /// Starts at 1, unlike StopPrinting, so a new instance sends 1 unless changed.
            /// </summary>
            public byte stop_arg = 1;
            public SensorInputEnable()
            {
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(this.stop_arg);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class StackLightControl : IBinaryReadWrite
        {
            public byte outputSelect;
            public byte requestedState;
            public StackLightControl()
            {
            }
            public void Write(BrarimexBinaryWriter writer)
            {
                // Output select first, then requested state: 2 bytes.
                writer.Write(outputSelect);
                writer.Write(requestedState);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        // ID 0x83
        public class PenIdsResponse: IBinaryReadWrite
        {
            public uint numberCartridges;
            public struct PenCartridgeId
            {
                public uint penId;
                public uint penR10X;
            }
            /// <summary>
            /// Exposed read-only through PenIds; the list is made only in the constructor, so a
            /// second Read appends to the entries already there.
            /// </summary>
            private List<PenCartridgeId> penIds;

            public PenIdsResponse()
            {
                numberCartridges = 0;
                penIds = new List<PenCartridgeId>();
            }
            public List<PenCartridgeId> PenIds { get { return this.penIds; } }
            public void Write(BrarimexBinaryWriter writer)
            {
            }
            public void Read(BrarimexBinaryReader reader)
            {
                // A 4-byte count is used without a check against the remaining bytes; each entry
                // is 8 bytes.
                numberCartridges = reader.ReadUInt32();
                // Example: a count of 2 reads 16 more bytes, two pairs of penId and penR10X.
                for (int i = 0; i < numberCartridges; i++)
                {
                    PenCartridgeId pcid = new PenCartridgeId();
                    pcid.penId = reader.ReadUInt32();
                    pcid.penR10X = reader.ReadUInt32();
                    this.penIds.Add(pcid);
                }
            }
        }

        public class StitchTableParams : IBinaryReadWrite
        {
            public class StitchTableVariables : IBinaryReadWrite
            {
                public byte printDirection;
                public uint leadingJetsToDisable;
                public uint trailingJetsToDisable;
                public uint horizontalResolution;
                public uint firstImagePixel;
                public byte firstImageSubPixel;
                public byte numOfColumns;
                public byte columnSelect;
                public byte pixelOrdering;
                public byte flags;

                /// <summary>
                /// Each pen block is 22 bytes: one byte, four 4-byte values and five single bytes,
                /// so the four blocks make 88.
                /// </summary>
                public void Write(BrarimexBinaryWriter writer)
                {
                    writer.Write(printDirection);
                    writer.Write(leadingJetsToDisable);
                    writer.Write(trailingJetsToDisable);
                    writer.Write(horizontalResolution);
                    writer.Write(firstImagePixel);
                    writer.Write(firstImageSubPixel);
                    writer.Write(numOfColumns);
                    writer.Write(columnSelect);
                    writer.Write(pixelOrdering);
                    writer.Write(flags);
                }

                public void Read(BrarimexBinaryReader reader)
                {
                }
            }

            public StitchTableVariables penA;
            public StitchTableVariables penB;
            public StitchTableVariables penC;
            public StitchTableVariables penD;

            public StitchTableParams()
            {
                penA = new StitchTableVariables();
                penB = new StitchTableVariables();
                penC = new StitchTableVariables();
                penD = new StitchTableVariables();
            }

            /// <summary>
            /// The order A, B, C, D is the wire order.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                penA.Write(writer);
                penB.Write(writer);
                penC.Write(writer);
                penD.Write(writer);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class SerialConfig : IBinaryReadWrite
        {
            public Byte port;
            public UInt32 baud;
            public Byte stopBits;
            public Byte bits;
            public ParityMode parity;

            /// <summary>
            /// With these defaults Write sends an 11-byte block: port 0, baud 115200, stop bits 1,
            /// data bits 8 and parity 0 as a 4-byte int.
            /// </summary>
            public SerialConfig()
            {
                port = 0;
                baud = 115200;
                stopBits = 1;
                bits = 8;
                parity = ParityMode.eParityNone;
            }
            
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(port);
                writer.Write(baud);
                writer.Write(stopBits);
                writer.Write(bits);
                // Parity is written as a 4-byte int, not as a byte.
                writer.Write((int)parity);
            }
            public void Read(BrarimexBinaryReader reader)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// Values are 0, 1 and 2 in declared order; Write sends the number, so reordering
            /// members changes what goes on the wire.
            /// </summary>
            public enum ParityMode: int
            {
                eParityNone,
                eParityOdd,
                eParityEven,
            }

        }

        public class ProtocolCfg : IBinaryReadWrite
        {
            public enum V4ProtocolEnum
            {
                /// <summary>
                /// Written as a 4-byte int through the cast in Write.
                /// </summary>
                UNDEFINED = -1,
                RAW = 0,
                V4_BINARY,
                V4_ASCII
            };
            /// <summary>
            /// Subclass constructors set this after the base constructor has run, so their value
            /// replaces V4_BINARY; RawProtocolCfg ends up with RAW.
            /// </summary>
            public V4ProtocolEnum type;
            public UInt32 schema;
            public UInt32 bufferSize;
            public UInt32 timeout;

            /// <summary>
            /// Defaults: binary type, schema 1, buffer size 8192, timeout 10.
            /// </summary>
            public ProtocolCfg()
            {
                type = V4ProtocolEnum.V4_BINARY;
                schema = 1;
                bufferSize = 8192;
                timeout = 10;
            }

            /// <summary>
            /// 16 bytes: type cast to int (RAW 0, V4_BINARY 1, V4_ASCII 2, UNDEFINED -1), then
            /// schema, buffer size and timeout.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write((int)type);
                writer.Write(schema);
                writer.Write(bufferSize);
                writer.Write(timeout);
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        /// <summary>
        /// The base Write sends 16 bytes, and the 342 zero bytes pad the block after that.
        /// BinaryProtocolCfg uses one command byte plus 341 padding bytes, so both blocks come to
        /// the same size.
        /// </summary>
        public class RawProtocolCfg : V4Messages.ProtocolCfg, IBinaryReadWrite
        {
            public Byte[] extraBytes;
            public RawProtocolCfg()
            {
                type = V4Messages.ProtocolCfg.V4ProtocolEnum.RAW;
                extraBytes = new Byte[342];
                for (int i = 0; i < extraBytes.Length; i++)
                {
                    extraBytes[i] = 0;
                }
            }

            /// <summary>
            /// Explicit implementation, so only a call through IBinaryReadWrite adds the padding;
            /// this.Write resolves to the base method and sends just the 16 common bytes.
            /// </summary>
            void IBinaryReadWrite.Write(BrarimexBinaryWriter writer)
            {
                this.Write(writer);
                writer.Write(extraBytes, false);
            }

            void IBinaryReadWrite.Read(BrarimexBinaryReader reader)
            {
                this.Read(reader);
            }
        }

        public class BinaryProtocolCfg : V4Messages.ProtocolCfg, IBinaryReadWrite
        {
            public Byte commandMode;
            public Byte[] extraBytes;
            public BinaryProtocolCfg()
            {
                type = V4Messages.ProtocolCfg.V4ProtocolEnum.V4_BINARY;
                bufferSize = 8192;
                commandMode = 0x01;
                extraBytes = new Byte[341];
                for (int i = 0; i < extraBytes.Length; i++)
                {
                    extraBytes[i] = 0;
                }
            }

            void IBinaryReadWrite.Write(BrarimexBinaryWriter writer)
            {
                // 16 base bytes, the command byte and 341 zeros make 358 bytes.
                this.Write(writer);
                writer.Write(commandMode);
                writer.Write(extraBytes, false);
            }

            void IBinaryReadWrite.Read(BrarimexBinaryReader reader)
            {
                this.Read(reader);
            }
        }

        public class ASCIIProtocolCfg : V4Messages.ProtocolCfg, IBinaryReadWrite
        {
            public Byte  preambleDef;
            public Byte  postambleDef;
            public Byte  lineTerm1Def;
            public Byte  lineTerm2Def;
            public Byte  endOfPageDef;

            /// <summary>
            /// A single byte on the wire, not a boolean.
            /// </summary>
            public Byte  verbose;       // if true, positive ack responses are sent when
                               // bytes are written into the buffer If false, negative acks
                               // responses are sent only when something bad happens.

            // the following provide for outputting extra bytes when certain strings are detected
            // up to 4 strings with up to 80 chars each can be detected.
            public Byte[,] matchString;        // the 80 char strings to match
            public UInt32[] matchEvent;          // the OUTPUT_EVENT to generate.

            public ASCIIProtocolCfg()
            {
                type = V4Messages.ProtocolCfg.V4ProtocolEnum.V4_ASCII;
                // Overrides the 8192 default from ProtocolCfg.
                bufferSize = 1028;
                preambleDef= 2;
                postambleDef= 3;
                lineTerm1Def= 13;
                lineTerm2Def= 10;
                endOfPageDef= 12;

                verbose=0;

                // A rectangular [4, 80] array; Write sends it row by row, all 80 bytes of string 0
                // before string 1.
                matchString = new Byte[4, 80];
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 80; j++)
                    {
                        matchString[i, j] = 0;
                    }
                }

                matchEvent = new UInt32[4];
                for (int i = 0; i < 4; i++)
                {
                    matchEvent[i] = 0;
                }
            }

            /// <summary>
            /// After the 16 common bytes come 6 single bytes, 4×80 match bytes and 4×4 event bytes:
            /// 358 bytes in all.
            /// </summary>
            void IBinaryReadWrite.Write(BrarimexBinaryWriter writer)
            {
                this.Write(writer);
                writer.Write(preambleDef);
                writer.Write(postambleDef);
                writer.Write(lineTerm1Def);
                writer.Write(lineTerm2Def);
                writer.Write(endOfPageDef);
                writer.Write(verbose);
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 80; j++)
                    {
                        writer.Write(matchString[i,j]);
                    }
                }
                for (int i = 0; i < 4; i++)
                {
                    // Each event goes out as 4 bytes, so the four take 16.
                    writer.Write(matchEvent[i]);
                }
   
            }

            void IBinaryReadWrite.Read(BrarimexBinaryReader reader)
            {
                this.Read(reader);
            }
        }

        public abstract class MsgDirectCfgBase: IBinaryReadWrite
        {
            public UInt32 printControl;
            public UInt32 status1;
            public UInt32 debug;
            public UInt32 status2;
            public UInt32 ioEvents;
            public UInt32 penStatus;

            public MsgDirectCfgBase()
            {
                printControl = 0;
                status1 = 0;
                debug = 0;
                status2 = 0;
                ioEvents = 0;
                penStatus = 0;
            }

            /// <summary>
            /// 24 bytes: six 4-byte values in declared order.
            /// </summary>
            public virtual void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(printControl);
                writer.Write(status1);
                writer.Write(debug);
                writer.Write(status2);
                writer.Write(ioEvents);
                writer.Write(penStatus);
            }

            public virtual void Read(BrarimexBinaryReader reader)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public class MsgDirectCfg: MsgDirectCfgBase
        {
            public UInt32 smartcard;
            public MsgDirectCfg()
            {
                smartcard = 0;
            }
            /// <summary>
            /// This hides the base Write instead of overriding it, so the smartcard field is
            /// written only when the declared type is MsgDirectCfg, as in PortConfiguration.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                base.Write(writer);
                writer.Write(smartcard);
            }
        }

        /// <summary>
        /// Adds no fields and no Write, so writing one sends only the 24 base bytes.
        /// </summary>
        public class MsgDirectCfg_0 : MsgDirectCfgBase
        {
            public MsgDirectCfg_0()
            {
            }
        }

        public abstract class PortConfigBase : IBinaryReadWrite
        {
            /// <summary>
            /// Matches the four entries the constructor adds, but both Write methods loop over
            /// protocol.Count, not this constant.
            /// </summary>
            public const int NUM_PROTOCOLS = 4;
            public byte storeToFlash;
            public uint schema;
            public SerialConfig serialAConfig;
            public SerialConfig serialBConfig;
            public uint masterEthernetBufferSize;
            public List<ProtocolCfg> protocol;
            public byte disableUDPMsgs;

            /// <summary>
            /// The four protocol entries and their order are part of the layout: binary, ASCII, a
            /// second binary, then raw. Both Write methods send them in list order.
            /// </summary>
            public PortConfigBase()
            {
                storeToFlash = 0;
                serialAConfig = new SerialConfig();
                serialAConfig.baud = 115200;
                serialAConfig.stopBits = 1;
                serialAConfig.bits = 8;
                serialAConfig.parity = SerialConfig.ParityMode.eParityNone;
                serialBConfig = new SerialConfig();
                // Serial B keeps SerialConfig's defaults except the port, so the two serial blocks
                // differ only in port, 0 and 1.
                serialBConfig.port = 1;
                // 2097152 bytes is 2 MiB.
                masterEthernetBufferSize = 2097152;
                protocol = new List<ProtocolCfg>();
                BinaryProtocolCfg binaryCfg = new BinaryProtocolCfg();
                binaryCfg.commandMode = 1;
                // Overrides the 8192 set by BinaryProtocolCfg, so the first binary entry uses
                // 4096.
                binaryCfg.bufferSize = 4096;
                protocol.Add(binaryCfg);
                ASCIIProtocolCfg asciiCfg = new ASCIIProtocolCfg();
                asciiCfg.bufferSize = 1028;
                protocol.Add(asciiCfg);
                BinaryProtocolCfg secondBinaryCfg = new BinaryProtocolCfg();
                secondBinaryCfg.type = ProtocolCfg.V4ProtocolEnum.V4_BINARY;
                // The second binary entry uses 1028, the same buffer size as the ASCII entry.
                secondBinaryCfg.bufferSize = 1028;
                protocol.Add(secondBinaryCfg);
                protocol.Add(new RawProtocolCfg());
                disableUDPMsgs = 0;
            }

            public abstract void Write(BrarimexBinaryWriter writer);

            public virtual void Read(BrarimexBinaryReader reader)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public class PortConfiguration : PortConfigBase
        {
            public MsgDirectCfg msgRedirect;

            /// <summary>
            /// Schema 2 differs from schema 1 by the smartcard field in the redirect block.
            /// </summary>
            public PortConfiguration()
            {
                schema = 2;
                msgRedirect = new MsgDirectCfg();
                msgRedirect.printControl = 14;
                msgRedirect.status1 = 2;
                msgRedirect.debug = 2;
                msgRedirect.status2 = 2;
                msgRedirect.ioEvents = 2;
                msgRedirect.penStatus = 2;
                msgRedirect.smartcard = 16;
            }

            /// <summary>
            /// Total 1492 bytes: 1 + 4 for the flash flag and schema, 11 + 11 for the serial
            /// blocks, 4 for the buffer size, 4 × 358 for the protocols, 28 for the redirect block
            /// and 1 final byte.
            /// </summary>
            public override void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(storeToFlash);
                writer.Write(schema);
                serialAConfig.Write(writer);
                serialBConfig.Write(writer);
                writer.Write(masterEthernetBufferSize);
                // The cast to IBinaryReadWrite is what reaches each subclass's explicit Write and
                // its padding; calling protocol[i].Write directly would send only the 16 base
                // bytes of each entry.
                for (int i = 0; i < protocol.Count; i++)
                {
                    ((IBinaryReadWrite)protocol[i]).Write(writer);
                }
                msgRedirect.Write(writer);
                writer.Write(disableUDPMsgs);
            }
        }

        /// <summary>
        /// Schema 1 layout: the same as PortConfiguration except that the redirect block has no
        /// smartcard field.
        /// </summary>
        public class PortConfiguration_0 : PortConfigBase
        {
            public MsgDirectCfg_0 msgRedirect;

            public PortConfiguration_0()
            {
                schema = 1;
                msgRedirect = new MsgDirectCfg_0();
                msgRedirect.printControl = 14;
                msgRedirect.status1 = 2;
                msgRedirect.debug = 2;
                msgRedirect.status2 = 2;
                msgRedirect.ioEvents = 2;
                msgRedirect.penStatus = 2;
            }

            /// <summary>
            /// Same sequence as PortConfiguration.Write, but the 24-byte redirect block makes the
            /// total 1488 bytes.
            /// </summary>
            public override void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(storeToFlash);
                writer.Write(schema);
                serialAConfig.Write(writer);
                serialBConfig.Write(writer);
                writer.Write(masterEthernetBufferSize);
                for (int i = 0; i < protocol.Count; i++)
                {
                    ((IBinaryReadWrite)protocol[i]).Write(writer);
                }
                // MsgDirectCfg_0 has no Write of its own, so the inherited MsgDirectCfgBase.Write
                // sends 24 bytes.
                msgRedirect.Write(writer);
                writer.Write(disableUDPMsgs);
            }
        }

        // ID 135 = 0x87
        public class PageLoadedNotification : IBinaryReadWrite
        {
            public uint encoderCount;
            public uint ucNumBuffersRemaining;
            public uint uliPageNumber;

            public PageLoadedNotification()
            {
            }

            /// <summary>
            /// Three 4-byte values in this order: encoder count, buffers remaining, page number; 12
            /// bytes.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                encoderCount = reader.ReadUInt32();
                ucNumBuffersRemaining = reader.ReadUInt32();
                uliPageNumber = reader.ReadUInt32();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        public const int MAX_NUM_ITEMS_IN_PIXEL_MAP = 1024;

        public enum DataBaseSchema : int
        {
            SCHEMA1 = 0,
        }

        /// <summary>
        /// This message is streamed from a file instead of being written through Write.
        /// GetDataLength gives the total size, and FillBuffer supplies each chunk.
        /// </summary>
        public class LoadEmbeddedDatabase: IBinaryReadWrite, ILongMessageBuilder
        {
            public string dataFile;
            public void Read(BrarimexBinaryReader reader)
            {
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }

            /// <summary>
            /// Reads the size from the file system on each call, so it reflects the file as it is
            /// at that moment.
            /// </summary>
            public int GetDataLength()
            {
                FileInfo fi = new FileInfo(dataFile);
                // The cast truncates files over 2 GB.
                return (int)fi.Length;
            }

            /// <summary>
            /// Reads up to buffer.Length bytes from startPosition and returns how many were read.
            /// It returns 0 at end of file, and also when the file cannot be opened, because the
            /// exception is swallowed. The file is opened and closed on every call.
            /// </summary>
            public int FillBuffer(byte[] buffer, int startPosition)
            {
                FileStream fs = null;
                int bytesRead = 0;
                try
                {
                    fs = new FileStream(dataFile, FileMode.Open, FileAccess.Read);
                    fs.Seek(startPosition, SeekOrigin.Begin);
                    // Example: a 10000-byte file with a 4096-byte buffer gives 4096, 4096 and 1808
                    // for start positions 0, 4096 and 8192; a start at or beyond the end gives 0.
                    bytesRead = fs.Read(buffer, 0, buffer.Length);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // fs stays null when the FileStream constructor throws, which is why Close is
                    // guarded.
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }

                return bytesRead;
            }
        }

        public class RequestEmbeddedDatabaseResponse : IBinaryReadWrite
        {
            public Byte[] data;
            int partialMessageSequenceNumber;
            bool endPartialMessage;

            /// <summary>
            /// There is no parameterless constructor, so each instance needs a sequence number and
            /// an end flag.
            /// </summary>
            public RequestEmbeddedDatabaseResponse(int sequenceNumber, bool endMessage)
            {
                partialMessageSequenceNumber = sequenceNumber;
                endPartialMessage = endMessage;
            }

            public void Read(BrarimexBinaryReader reader)
            {
                // The chunk is everything left in the message body.
                this.data = reader.ReadBytes((int)reader.BytesRemaining);
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        // Message ID = 160 = 0xA0
        public class RequestRecordCountResponse: IBinaryReadWrite
        {
            public uint recordCount;

            public void Read(BrarimexBinaryReader reader)
            {
                // A single 4-byte count is the whole body.
                recordCount = reader.ReadUInt32();
            }

            public void Write(BrarimexBinaryWriter writer)
            {
            }
        }

        // ID 0x43
        public class InputControl:IBinaryReadWrite
        {
            public InputControl()
            {
                inputIndex = 0;
                changeDirection = 0;
            }
            public byte inputIndex;
            public byte changeDirection;

            /// <summary>
            /// 2 bytes: input index then direction.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(inputIndex);
                writer.Write(changeDirection);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        // ID 0x47
        public class InputLevelChanged: IBinaryReadWrite
        {
            public uint encoderTicks;
            public uint utcTime;
            public uint usecs;
            public byte numInputsReported;
            public InputStatus[] inputStates;

            public void Write(BrarimexBinaryWriter writer)
            {
            }

            /// <summary>
            /// A 13-byte fixed part (three 4-byte values and the count byte), then one InputStatus
            /// per reported input.
            /// </summary>
            public void Read(BrarimexBinaryReader reader)
            {
                encoderTicks = reader.ReadUInt32();
                utcTime = reader.ReadUInt32();
                usecs = reader.ReadUInt32();
                numInputsReported = reader.ReadByte();
                // The count is one byte, and each input entry takes 2 bytes when the boolean is
                // one byte.
                inputStates = new InputStatus[numInputsReported];
                for (int i = 0; i < numInputsReported; i++)
                {
                    InputStatus iStatus = new InputStatus();
                    iStatus.Read(reader);
                    inputStates[i] = iStatus;
                }
            }
        }

        public class InputStatus : IBinaryReadWrite
        {
            public bool inputChanged;
            public byte inputstate;

            public void Write(BrarimexBinaryWriter writer)
            {
            }
            public void Read(BrarimexBinaryReader reader)
            {
                // The boolean first, then the state byte.
                inputChanged = reader.ReadBoolean();
                inputstate = reader.ReadByte();
            }
        }
        
        // Message ID = 172 = 0xAC
        public class LoadInkManagementTables : IBinaryReadWrite
        {
            public uint schemaRevision;
            public byte storeTable;
            public byte[] vTrimOffset = new byte[4];
            public uint[] pagePrintThreshold = new uint[4];
            public uint[] penIdleTimeout = new uint[4];

            /// <summary>
            /// 41 bytes: 4-byte schema, store byte, 4 trim bytes, then four 4-byte thresholds and
            /// four 4-byte timeouts.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(schemaRevision);
                writer.Write(storeTable);
                // Raw bytes with no length prefix, so the array must stay 4 bytes long.
                writer.Write(vTrimOffset, false);
                for (int i = 0; i < 4; i++)
                {
                    writer.Write(pagePrintThreshold[i]);
                }
                for (int i = 0; i < 4; i ++)
                {
                    writer.Write(penIdleTimeout[i]);
                }
            }

            public void Read(BrarimexBinaryReader reader)
            {
                schemaRevision = reader.ReadUInt32();
                storeTable = reader.ReadByte();
                // ReadBytes replaces the array, so a short read leaves fewer than 4 entries.
                vTrimOffset = reader.ReadBytes(4);
                for (int i = 0; i < 4; i++)
                {
                    // The uint arrays are filled in place, so they keep their length of 4 whatever
                    // arrives.
                    pagePrintThreshold[i] = reader.ReadUInt32();
                }
                for (int i = 0; i < 4; i++)
                {
                    penIdleTimeout[i] = reader.ReadUInt32();
                }
            }
        }


        // Message ID = 178 = 0xB2
        public class LoadInkDatabase : IBinaryReadWrite
        {
            public uint schemaRevision;
            public string contents;

            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(schemaRevision);
                // This method writes no length field; the text follows the 4-byte schema directly.
                writer.WriteAscii(contents);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                throw new System.NotImplementedException("LoadInkDatabase command has no reader implemented");
            }
        }

        public class ImagePreview : IBinaryReadWrite
        {
            /// <summary>
            /// readonly and never set, so it always goes out as 0.
            /// </summary>
            public readonly uint Schema;
            public uint Next_Buffer;
            public uint Page_ID;
            public uint BufferModulo;
            public byte SendOnStaticChanges;
            public byte BufferFormat;
            public byte ImagerPolarity;
            public byte FormatData;

            /// <summary>
            /// 20 bytes: four 4-byte values then four single bytes.
            /// </summary>
            public void Write(BrarimexBinaryWriter writer)
            {
                writer.Write(Schema);
                writer.Write(Next_Buffer);
                writer.Write(Page_ID);
                writer.Write(BufferModulo);
                writer.Write(SendOnStaticChanges);
                writer.Write(BufferFormat);
                writer.Write(ImagerPolarity);
                writer.Write(FormatData);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                throw new System.NotImplementedException("IMAGE_PREVIEW command has no reader implemented");
            }
        }

        public class ImagePreviewData : IBinaryReadWrite
        {
            public uint SchemaRevision;
            public uint PageNumber;
            public uint Format;
            /// <summary>
            /// Read as signed values, unlike the unsigned fields around them.
            /// </summary>
            public int M_Width_Pixels;
            public int M_Height_Pixels;
            public uint ByteCount;
            public byte[] ImageData;

            public void Write(BrarimexBinaryWriter writer)
            {
                throw new System.NotImplementedException("IMAGE_PREVIEW_DATA command has no writer implemented");
            }

            public void Read(BrarimexBinaryReader reader)
            {
                // A 24-byte prefix of six 4-byte values comes before the image bytes.
                SchemaRevision = reader.ReadUInt32();
                PageNumber = reader.ReadUInt32();
                Format = reader.ReadUInt32();
                M_Width_Pixels = reader.ReadInt32();
                M_Height_Pixels = reader.ReadInt32();
                ByteCount = reader.ReadUInt32();
                // The byte count comes from the wire, so it is checked before reading.
                EnsureAvailable(reader, (long)ByteCount);
                ImageData = reader.ReadBytes((int)ByteCount);
            }
        }

        // Message ID = 0x19
        public class PurgeDone : IBinaryReadWrite
        {
            public PurgeDone()
            {
            }
            public void Write(BrarimexBinaryWriter writer)
            {
            }
            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class SetPenInkLevel : IBinaryReadWrite
        {
            public Byte PenID;
            public UInt32 Ucount;
            public UInt32 Lcount;

            public void Write(BrarimexBinaryWriter writer)
            {
                // 9 bytes: PenID, then Ucount, then Lcount; Read takes them back in the same
                // order.
                writer.Write(PenID);
                writer.Write(Ucount);
                writer.Write(Lcount);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                PenID = reader.ReadByte();
                Ucount = reader.ReadUInt32();
                Lcount = reader.ReadUInt32();
            }
        }

        // Message ID 0xAB
        public class LoadXmlJob: IBinaryReadWrite
        {
            public byte[] jobConfig;

            public void Write(BrarimexBinaryWriter writer)
            {
                // The byte array is the whole body; nothing here counts or checks it.
                writer.Write(jobConfig, false);
            }

            public void Read(BrarimexBinaryReader reader)
            {
            }
        }

        public class BiDirectionalConfiguration : IBinaryReadWrite
        {
            public bool modeEnable;
            /// <summary>
            /// Two bytes on the wire.
            /// </summary>
            public UInt16 inputSelect;
            public bool reverseStateSelect;
            public UInt32 Pen_A_SensorDelay;
            public UInt32 Pen_B_SensorDelay;
            public UInt32 Pen_C_SensorDelay;
            public UInt32 Pen_D_SensorDelay;
                        

            public void Write(BrarimexBinaryWriter writer)
            {
                // With one-byte booleans, 20 bytes: a flag, the 2-byte input select, a flag, then
                // the four delays for pens A to D.
                writer.Write(modeEnable);
                writer.Write(inputSelect);
                writer.Write(reverseStateSelect);
                writer.Write(Pen_A_SensorDelay);
                writer.Write(Pen_B_SensorDelay);
                writer.Write(Pen_C_SensorDelay);
                writer.Write(Pen_D_SensorDelay);
            }

            public void Read(BrarimexBinaryReader reader)
            {
                
            }
        }
    }
}
