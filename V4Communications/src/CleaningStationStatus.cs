/*
 * Status codes numbered 0 to 12 with no gaps. 1 is the no-error acknowledgement, 0 means no
 * status, and 2 to 12 each name a read, write, axis, calibration, homing or interlock failure.
 */
namespace V4Communications
{
    public enum CleaningStationStatus
    {
        None = 0,
        ID_CLEAN_PIC_ACK_NO_ERR = 1,
        ID_CLEAN_PIC_READ_ERROR = 2,
        ID_CLEAN_PIC_WRITE_ERROR = 3,
        ID_CLEAN_PIC_ACK_HORZ_ERR = 4,
        ID_CLEAN_PIC_ACK_VERT_ERR = 5,
        ID_CLEAN_PIC_ACK_TRAY_ERR = 6,
        ID_CLEAN_CALIBRATION_FAIL_NO_PENS = 7,
        ID_CLEAN_CALIBRATION_FAIL_INSUFFICIENT_VERT_TRAVEL = 8,
        ID_CLEAN_CALIBRATION_FAIL_EXCESS_VERT_TRAVEL = 9,
        ID_CLEAN_VERTICAL_HOME_ERROR = 10,
        ID_CLEAN_CALIBRATION_RETRY_COUNT_EXCEEDED = 11,
        ID_CLEAN_INTERLOCK_OPEN = 12,
    }
}
