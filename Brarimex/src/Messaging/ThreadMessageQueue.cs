/*
 * Runs one background worker thread per queue that hands queued messages to a MessageMapper.
 * AddMessage enqueues under a lock on the queue and signals an auto-reset event. The worker waits
 * on that event and a kill event, drains everything queued into a local list, then runs the
 * handlers outside the lock, so producers aren't held up by slow handlers. Messages are handled
 * one at a time in posting order. Dispose signals the kill event, waits up to 2000 ms for the
 * worker, then closes both events and discards whatever is still queued.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using Brarimex.Threading;
using Brarimex.Utilities;


namespace Brarimex.Messaging
{
    internal class ThreadMessageQueue : MessageQueue, IDisposable
    {
        private Thread m_thread;
        /// <summary>
        /// Auto-reset is enough because each wake drains the whole queue; a message added while a
        /// batch runs sets the event again and gets the next wake.
        /// </summary>
        private AutoResetEvent m_newMessageEvent;
        private AutoResetEvent m_killThreadEvent;
        /// <summary>
        /// Also the lock object that guards the queue contents and the body of Dispose.
        /// </summary>
        private Queue<object> m_queue = null;
        private MessageMapper m_messageMapper;
        private bool m_isDisposed = false;
        private string m_queueName;


        /// <summary>
        /// A null mapper is refused here because the worker calls it for every message.
        /// </summary>
        public ThreadMessageQueue(MessageMapper messageMapper, string name)
        {
            if (messageMapper == null)
            {
                throw new ArgumentNullException("messageMapper", "The messageMapper parameter cannot be null");
            }

            // Used only in log text; for example name "Foo" logs as "ThreadMessageQ_Foo", while
            // the thread itself is named "Foo".
            m_queueName = string.Format("ThreadMessageQ_{0}", name);
            m_isDisposed = false;
            m_messageMapper = messageMapper;
            m_newMessageEvent = new AutoResetEvent(false);
            m_killThreadEvent = new AutoResetEvent(false);
            m_queue = new Queue<object>(16);


            // The thread starts at once, so the queue can take messages as soon as the constructor
            // returns.
            m_thread = new Thread(QueueThread);
            m_thread.Name = name;
            // A background thread doesn't keep the process alive at exit.
            m_thread.IsBackground = true;
            m_thread.Priority = ThreadPriority.AboveNormal;
            m_thread.Start();
        }

        public override void Dispose()
        {
            base.Dispose();

            lock (m_queue)
            {
                // A second call finds the flag set and does nothing.
                if (!m_isDisposed)
                {
                    m_isDisposed = true;

                    // Close our thread
                    m_killThreadEvent.Set();
                    if (m_thread != null)
                    {
                        // The worker sees the kill event only between batches. A handler still
                        // running after 2000 ms leads to Abort. The lock is released while waiting
                        // so the worker can take it to drain the queue.
                        bool joined;
                        Monitor.Exit(m_queue);
                        try
                        {
                            joined = m_thread.Join(2000);
                        }
                        finally
                        {
                            Monitor.Enter(m_queue);
                        }
                        if (!joined)
                        {
                            try
                            {
                                m_thread.Abort();
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                            }

                        }
                        m_thread = null;
                    }
                    // Close our event
                    m_newMessageEvent.Close();
                    m_killThreadEvent.Close();
                    m_newMessageEvent = null;
                    m_killThreadEvent = null;
                    m_thread = null;
                    // Messages still queued here are discarded without being handled.
                    m_queue.Clear();
                }
            }
        }
        private void QueueThread()
        {
            WaitHandle[] handles = new WaitHandle[2];
            bool exitFlag = false;

            // Index 0 is the new-message event and index 1 the kill event, matching the cases of
            // the switch below.
            handles[0] = m_newMessageEvent;
            handles[1] = m_killThreadEvent;


            try
            {
                while (!exitFlag)
                {
                    int index = ThreadUtil.WaitAny(handles);
                    switch (index)
                    {
                        case 1:
                            {
                                // Kill our thread;
                                Logger.AddLog(Brarimex.Utilities.LogType.INFO, "ThreadMessageQueue", "Thread {0} was told to quit.", m_queueName);
                                exitFlag = true;
                            }
                            break;
                        case 0:
                            {
                                // A fresh list on each wake; only the drain holds the lock, and
                                // handlers run after it is released.
                                List<object> messages = new List<object>();
                                object message;
                                lock (m_queue)
                                {
                                    // Takes every message queued so far, including ones whose
                                    // signal has not yet woken the worker, so a later wake may
                                    // find the queue empty and run no handlers.
                                    while (m_queue.Count > 0)
                                    {
                                        message = m_queue.Dequeue();
                                        messages.Add(message);
                                    }
                                }
                                foreach (object obj in messages)
                                {
                                    // Null messages are logged and skipped rather than passed to
                                    // the mapper.
                                    if (obj == null)
                                    {
                                        Logger.AddLog(Brarimex.Utilities.LogType.INFO, "ThreadMessageQueue", "Removed null message from queue {0}. Count= {1}", m_queueName, m_queue.Count);
                                    }
                                    if (obj != null)
                                    {
                                        // A handler exception is logged for that message and the
                                        // batch goes on, so one failing handler doesn't end the
                                        // worker.
                                        try
                                        {
                                            m_messageMapper.ProcessMessage(obj);
                                        }
                                        catch (Exception handlerExp)
                                        {
                                            Logger.AddLog(Brarimex.Utilities.LogType.EXCEPTION, "ThreadMessageQueue", "Thread {0} exception {1}.", m_queueName, handlerExp.ToString());
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
                Logger.AddLog(Brarimex.Utilities.LogType.INFO, "ThreadMessageQueue", "Thread {0} exited.", m_queueName);
            }
            catch (Exception exp)
            {
                // An exception escaping the loop ends it. The thread logs it and exits, and
                // messages posted afterwards are queued without being handled.
                Logger.AddLog(Brarimex.Utilities.LogType.EXCEPTION, "ThreadMessageQueue", "Thread {0} exception {1}.", m_queueName, exp.ToString());
            }
        }


        public override void AddMessage(object message)
        {
            if (m_isDisposed)
            {
                throw new ObjectDisposedException("ThreadMessageQueue");
            }

            // The message and its signal go in under the lock the worker drains with, so a drain
            // never misses a message whose Set it has already consumed.
            lock (m_queue)
            {
                m_queue.Enqueue(message);
                m_newMessageEvent.Set();
            }
        }

        /// <summary>
        /// Changes the running worker's priority; after Dispose the flag check throws first.
        /// </summary>
        public override void SetPriority(ThreadPriority priority)
        {
            if (m_isDisposed)
            {
                throw new ObjectDisposedException("ThreadMessageQueue");
            }

            if (m_thread != null)
            {
                m_thread.Priority = priority;
            }

        }
    }
}
