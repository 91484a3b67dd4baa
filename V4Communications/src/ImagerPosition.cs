/*
 * Unknown takes 0 implicitly, so it is the default position.
 */
namespace V4Communications
{
    public enum ImagerPosition
    {
        Unknown,
        Print = 0x01,
        Park = 0x02
    }
}
