/*
 * Hands each message, with this queue's MessageMapper, to the shared hidden form, which queues it
 * and later runs the mapper on the form's own thread.
 */
using System;
using System.Threading;
using Brarimex.Utilities;

namespace Brarimex.Messaging
{
    internal class HiddenWindowMessageQueue : MessageQueue,IDisposable
    {
        private HiddenForm m_hiddenForm;
        private MessageMapper m_messageMapper;

        public HiddenWindowMessageQueue(HiddenForm hiddenForm, MessageMapper messageMapper)
        {
            m_hiddenForm = hiddenForm;
            m_messageMapper = messageMapper;
        }

        public new void Dispose()
        {
            base.Dispose();
            m_messageMapper = null;
            m_hiddenForm = null;
        }

        /// <summary>
        /// Processes nothing here: the form wraps the message with the mapper, queues it and posts
        /// a window message that wakes its handler.
        /// </summary>
        public override void AddMessage(object message)
        {
            m_hiddenForm.EnqueueMessageFromThread(m_messageMapper,message);
        }

        public override void SetPriority(ThreadPriority priority)
        {
            // Throws because handling runs on the shared hidden form's thread, which this queue
            // doesn't own.
            throw new Exception("SetPriority is not supported for hidden window message queue");
        }
    }
}
