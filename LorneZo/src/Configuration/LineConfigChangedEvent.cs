using System;

namespace LorneZo.Configuration
{
    /// <summary>
    /// Line configuration changes event.
    /// </summary>
    public class LineConfigChangedEvent
    {
        /// <summary>
        /// Immutable event data naming a line whose configuration changed and what the receiver
        /// should do about it.
        /// </summary>
        Guid m_lineId;
        bool m_restartLine;
        bool m_sendHWConfiguration;

        /// <summary>
        /// Get id of changed line.
        /// </summary>
        public Guid LineId
        {
            get
            {
                return m_lineId;
            }
        }

        /// <summary>
        /// True to restart the line to make the changes active.
        /// </summary>
        public bool RestartLine
        {
            get
            {
                return m_restartLine;
            }
        }

        /// <summary>
        /// true to send the new configuration to the device, handled by the TIPSController.
        /// </summary>
        public bool SendHWConfiguration
        {
            get
            {
                return m_sendHWConfiguration;
            }
        }

        /// <summary>
        /// LineConfigChangedEvent
        /// </summary>
        /// <param name="lineId">Line id</param>
        /// <param name="restartLine">True to restart the line to active changes</param>
        public LineConfigChangedEvent(Guid lineId, bool restartLine)
        {
            m_lineId = lineId;
            m_restartLine = restartLine;
            // The two-argument form never requests a hardware send; use the three-argument
            // constructor for that.
            m_sendHWConfiguration = false;
        }

        /// <summary>
        /// LineConfigChangedEvent
        /// </summary>
        /// <param name="lineId">Line id</param>
        /// <param name="restartLine">True to restart the line to active changes</param>
        /// <param name="sendConfig">True to send the new configuration to the device, handled by the TIPSController.</param>
        public LineConfigChangedEvent(Guid lineId, bool restartLine, bool sendConfig)
        {
            m_lineId = lineId;
            m_restartLine = restartLine;
            m_sendHWConfiguration = sendConfig;
        }
    }
}
