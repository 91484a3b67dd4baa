/*
 * AnyChangeNotify (0x03) equals HighToLowNotify (0x01) combined with LowToHighNotify (0x02),
 * though the enum is not marked Flags.
 */
namespace V4Communications
{
    public enum InputChangeNotificationType
    {
        CancelInputNotify = 0x00,
        HighToLowNotify = 0x01,
        LowToHighNotify = 0x02,
        AnyChangeNotify = 0x03,
    }
}
