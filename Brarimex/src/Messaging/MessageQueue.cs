/*
 * Base for the queues MessageManager keeps by name; Dispose does nothing unless overridden.
 */
using System;
using System.Threading;

namespace Brarimex.Messaging
{
    internal abstract class MessageQueue : IDisposable
    {
        public abstract void AddMessage(object message);
        public abstract void SetPriority(System.Threading.ThreadPriority priority);
        public virtual void Dispose() { }
    }
}
