namespace Brarimex.Constants
{
    /// <summary>
    /// Substring functions: LEFT(n), RIGHT(n), MID(start) and MID2(start,length).
    /// </summary>
    public enum SSTYPE
    {
        LEFT,
        RIGHT,
        MID,
        MID2
    }
}
