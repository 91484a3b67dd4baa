/*
 * Unknown is -1, so the default value 0 is Idle, not Unknown.
 */
namespace V4Communications
{
    public enum ImagerState 
    {
        Unknown = -1,
        Idle = 0x00,
        ReadyToPrint = 0x01,
        Printing = 0x02,
        Error = 0x03
    }
}
