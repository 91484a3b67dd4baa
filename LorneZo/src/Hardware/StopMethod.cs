/*
 * Stop methods held as byte values; StopLegacy, value 0, is the only one defined.
 */
namespace LorneZo.Hardware
{
    public enum StopMethod : byte
    {
        StopLegacy = 0
    }
}
