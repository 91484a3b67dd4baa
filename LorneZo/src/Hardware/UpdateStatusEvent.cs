using System;
using Brarimex.Messaging;

namespace LorneZo.Hardware
{
    /// <summary>
    /// Event emitted when some UI-related status has to be updated.
    /// </summary>
    public class UpdateStatusEvent : ISourceAware
    {
        /// <summary>
        /// Sets the source identity required by ISourceAware.
        /// </summary>
        public Guid Guid { get; set; }
    }
}
