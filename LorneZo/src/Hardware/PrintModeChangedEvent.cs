/*
 * Immutable message holding one PrintMode value, set once by the constructor and only read
 * afterward.
 */
namespace LorneZo.Hardware
{
    public class PrintModeChangedEvent
    {
        private PrintMode m_printMode;

        public PrintMode PrintMode { get { return m_printMode; } }

        public PrintModeChangedEvent(PrintMode printMode)
        {
            m_printMode = printMode;
        }
    }
}
