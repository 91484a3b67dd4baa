/*
 * Log message record whose constructor sets type, entity and text once; the properties have only
 * getters and just read those values back.
 */
using Garvaren.Interface.Enums;

namespace Garvaren.Interface
{
    public class LogMessageToGUIEvent
    {
        private string m_entity;
        public string Entity
        {
            get { return m_entity; }
        }
        private string m_logMessage;
        public string LogMessage
        {
            get { return m_logMessage; }
        }
        private GUILogType m_logType;
        public GUILogType LogType
        {
            get { return m_logType; }
        }

        /// <summary>
        /// logType may combine flags, e.g. LOG_TO_UI | LOG_LEVEL_WARNING = 17.
        /// </summary>
        public LogMessageToGUIEvent(GUILogType logType, string entity, string message)
        {
            m_logType = logType;
            m_entity = entity;
            m_logMessage = message;
        }
    }
}
