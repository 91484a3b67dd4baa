using System;

using LorneZo;
using LorneZo.Hardware;

namespace LorneZo.Configuration
{
    /// <summary>
    /// Tips configuration changes event.
    /// </summary>
    public class TipsConfigChangedEvent
    {
        /// <summary>
        /// Event data naming the changed tips unit.
        /// </summary>
        Guid m_tipsId;

        /// <summary>
        /// Get id of changed tips.
        /// </summary>
        public Guid TipsId
        {
            get
            {
                return m_tipsId;
            }
        }

        /// <summary>
        /// TipsConfigChangedEvent
        /// </summary>
        /// <param name="tipsId">Tips id</param>
        public TipsConfigChangedEvent(Guid tipsId)
        {
            m_tipsId = tipsId;
            // Side effect: creating the event stamps the current configuration's edit time, and it
            // requires TipsController.Current to be set.
            TipsController.Current.Configuration.EditDate = DateTime.Now;
        }
    }
}
