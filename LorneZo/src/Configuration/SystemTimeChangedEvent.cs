using System;

namespace LorneZo.Configuration
{
    /// <summary>
    /// Tips system time changes event.
    /// </summary>
    public class SystemTimeChangedEvent
    {
        /// <summary>
        /// Immutable event data carrying the system id whose time changed.
        /// </summary>
        private Guid m_sytemId;

        /// <summary>
        /// Get id of the Tips System.
        /// </summary>
        public Guid SystemId
        {
            get { return m_sytemId; }
        }

        /// <summary>
        /// SystemTimeChangedEvent
        /// </summary>
        /// <param name="tipsId">Tips Id</param>
        public SystemTimeChangedEvent(Guid tipsId)
        {
            m_sytemId = tipsId;
        }
    }
}
