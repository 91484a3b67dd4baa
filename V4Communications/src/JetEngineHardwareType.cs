/*
 * Values are implicit from 0: Unknown is 0, V4Hardware 1, V5Hardware 2 and V7Hardware 3.
 */
namespace V4Communications
{
    public enum JetEngineHardwareType
    {
        Unknown,
        V4Hardware,
        V5Hardware,
        V7Hardware
    }
}
