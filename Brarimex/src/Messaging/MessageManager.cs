/*
 * Owns every named message queue and routes messages to them by a name compared without regard to
 * case. Initialize must run before Current is used, and EventManager calls it from its
 * constructor. OpenQueue creates either a queue served by one shared hidden form, for UI-bound
 * receivers, or a queue with its own worker thread. Post and CloseQueue find queues under the same
 * lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brarimex.Utilities;

namespace Brarimex.Messaging
{
    public class MessageManager
    {

        static private MessageManager m_instance;


        private Dictionary<string, MessageQueue> m_queues;
        private HiddenForm m_hiddenForm;
        /// <summary>
        /// Show raises the form's Load, where the form stores the window handle it posts to; Hide
        /// then takes it from view.
        /// </summary>
        private MessageManager()
        {
            m_hiddenForm = new HiddenForm();
            m_hiddenForm.Show();
            m_hiddenForm.Hide();

            m_queues = new Dictionary<string, MessageQueue>(StringComparer.OrdinalIgnoreCase);

        }

        /// <summary>
        /// Later calls keep the first instance; Current returns null until this has run.
        /// </summary>
        public static void Initialize()
        {
            if (m_instance == null)
            {
                m_instance = new MessageManager();
            }
        }

        static public MessageManager Current
        {
            get
            {
                return m_instance;
            }
        }


        /// <summary>
        /// Never creates a hidden-form queue.
        /// </summary>
        public void OpenQueue(string queueName, MessageMapper messageMapper, string optionalThreadName)
        {
            OpenQueue(queueName, messageMapper, false, optionalThreadName);
        }

        public void OpenQueue(string queueName, MessageMapper messageMapper, bool uiThread, string optionalThreadName)
        {
            MessageQueue messageQueue;

            lock (m_queues)
            {


                // Names clash regardless of case, so opening "ab" after "AB" throws.
                if (m_queues.ContainsKey(queueName))
                {
                    throw new ArgumentException(String.Format("A queue with the name {0} already exists", queueName));
                }
                if (uiThread)
                {
                    messageQueue = new HiddenWindowMessageQueue(m_hiddenForm, messageMapper);
                }
                else
                {
                    // The worker thread is named optionalThreadName when one is given, else the
                    // queue name; EventManager passes the event type's name when it registers an
                    // object on first subscribe.
                    messageQueue = new ThreadMessageQueue(messageMapper, string.IsNullOrEmpty(optionalThreadName) ? queueName : optionalThreadName);
                }
                m_queues.Add(queueName, messageQueue);
            }
        }

        public void CloseQueue(string queueName)
        {
            MessageQueue messageQueue;

            lock (m_queues)
            {

                if (m_queues.TryGetValue(queueName, out messageQueue))
                {
                    // Removed under the lock Post also takes, so no post can reach a queue being
                    // torn down. Disposal runs after the lock is released, so a handler the worker
                    // is still running can post while the worker is joined.
                    m_queues.Remove(queueName);
                }
            }
            if (messageQueue != null)
            {
                messageQueue.Dispose();
            }
        }

        public void Post(string queueName, object message, Guid eventSource)
        {
            MessageQueue messageQueue;

            lock (m_queues)
            {
                // An unknown name is dropped silently, so posting to a closed queue does nothing.
                if (m_queues.TryGetValue(queueName, out messageQueue))
                {
                    // The stamp happens before queuing, so the handler sees the poster's Guid; the
                    // same object posted to several subscribers is stamped each time.
                    if (message is ISourceAware)
                    {
                        (message as ISourceAware).Guid = eventSource;
                    }
                    messageQueue.AddMessage(message);
                }
            }

        }

        public void SetQueuePriority(string queueName, ThreadPriority priority)
        {
            MessageQueue messageQueue;

            lock (m_queues)
            {

                // Unlike Post, an unknown name throws here.
                if (m_queues.TryGetValue(queueName, out messageQueue))
                {
                    messageQueue.SetPriority(priority);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("MessageManager: No message queue named: {0}", queueName));
                }
            }
        }

    }

}
