/*
 * Holds a connected flag and a name, both set only in the constructor and read through getters;
 * CeName returns the constructor's name argument.
 */
using Brarimex.Utilities;

namespace Garvaren.Interface
{
    public class UpdateConnectionInfoEvent
    {
        private bool m_connected;
        public bool Connected
        {
            get { return m_connected; }
        }
        private string m_ceName;
        public string CeName
        {
            get { return m_ceName; }
        }

        public UpdateConnectionInfoEvent(bool connected, string name)
        {
            m_connected = connected;
            m_ceName = name;
        }
    }
}
