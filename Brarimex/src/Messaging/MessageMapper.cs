using System;
using System.Collections.Generic;


namespace Brarimex.Messaging
{
    /// <summary>
    /// Maps the "type" of message to an event delegate. This class provides an association
    /// between the message (event) that is sent and the code that processes the event.
    /// </summary>
    /// 
    /// This class is how we avoid using the "switch" statement on event types and instead
    /// break up the processing code into delegate methods.
    /// 
    public class MessageMapper
    {
        /// <summary>
        /// One handler per exact message type.
        /// </summary>
        private Dictionary<System.Type, EventManager.ProcessEventHandler> m_handlers;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MessageMapper()
        {
            m_handlers = new Dictionary<System.Type, EventManager.ProcessEventHandler>();
        }

        /// <summary>
        /// Adds an expected message handler for this object
        /// </summary>
        /// <param name="messageType">The message type that is associated with the event delegate</param>
        /// <param name="handler">An event delegate that is executed when the associated message type is received</param>
        public void Add(System.Type messageType, EventManager.ProcessEventHandler handler)
        {
            // The first handler for a type wins. A second Add is ignored rather than replacing or
            // chaining.
            if (!m_handlers.ContainsKey(messageType))
            {
                m_handlers.Add(messageType, handler);
            }

        }

        /// <summary>
        /// Remove this message and delegate
        /// </summary>
        /// <param name="messageType">The message to remove</param>
        public void Remove(System.Type messageType)
        {
            // Removing an absent type does nothing.
            m_handlers.Remove(messageType);
        }

        internal void RemoveAll()
        {
            m_handlers.Clear();
        }
        /// <summary>
        /// Parses messages and executes the attached delegate
        /// </summary>
        /// <param name="message">The message to process</param>
        public void ProcessMessage(object message)
        {
            EventManager.ProcessEventHandler pEvent;
            // The lookup uses the exact runtime type, and message must be non-null. Types without
            // a handler are dropped silently.
            if (m_handlers.TryGetValue(message.GetType(), out pEvent))
            {
                pEvent(message);
            }
        }

        /// <summary>
        /// Returns true if a message has been registered in this MessageMap
        /// </summary>
        /// <param name="messageType">The type of message</param>
        /// <returns>True if it exists</returns>
        public bool Contains(System.Type messageType)
        {
            return m_handlers.ContainsKey(messageType);
        }
    }
}
