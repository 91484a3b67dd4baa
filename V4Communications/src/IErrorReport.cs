/*
 * Contract for an error report that can render itself as a short string.
 */
namespace V4Communications
{
    public interface IErrorReport
    {
        string ToShortString();
    }
}
