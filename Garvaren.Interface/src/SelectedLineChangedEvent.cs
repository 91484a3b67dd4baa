/*
 * Wraps one ISerializer set by the constructor and exposed read-only as SelectedLine; the
 * constructor stores the reference it is given.
 */
using Brarimex.Utilities;

namespace Garvaren.Interface
{
    public class SelectedLineChangedEvent
    {
        private ISerializer m_selectedLine;
        public ISerializer SelectedLine
        {
            get { return m_selectedLine; }
        }

        public SelectedLineChangedEvent(ISerializer selectedLine)
        {
            m_selectedLine = selectedLine;
        }
    }
}
