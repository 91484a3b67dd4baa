using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarimex.Messaging
{
    /// <summary>
    /// Singleton class that acts as the facade for all events in the system.
    ///  The events are handled in a decoupled manor and are subscribe base. 
    /// </summary>
    public class EventManager
    {
        /// <summary>
        /// Built by the static initializer on first use of the class, so the constructor, and with
        /// it MessageManager.Initialize and its hidden window, runs on whichever thread first
        /// touches EventManager.
        /// </summary>
        private static EventManager m_instance = new EventManager();

        private Dictionary<Guid, Registration> m_objects;
        private Subscriptions m_subscriptions;

        private EventManager()
        {
            // Must come before any registration because _Register opens queues through
            // MessageManager.Current. Later Initialize calls do nothing.
            MessageManager.Initialize();
            m_objects = new Dictionary<Guid, Registration>(32);
            m_subscriptions = new Subscriptions();
        }

        /// <summary>
        /// Returns true if the event manager has been initialized
        /// </summary>
        public static bool IsInitialized
        {
            get { return m_instance != null; }
        }

        /// <summary>
        /// This registers an object with the system so that it can subscribe and post events. When an object
        /// subscribes to nn event, you can provide a delegate that is called when the information asscicated
        /// with the event is available.
        /// 
        /// You should register all objects BEFORE hand because if you wait until you need a message subscription, the event manager 
        ///     will automatically registers the system for you.
        /// </summary>
        /// <param name="theObject">Object to register</param>
        public static void Register(object theObject)
        {
            // Controls default to delivery on the UI thread through the hidden window, and every
            // other object gets its own worker thread. Guid.Empty makes _Register generate a fresh
            // guid.
            m_instance._Register(theObject, Guid.Empty, (theObject is System.Windows.Forms.Control) ? true : false, null);
        }
        /// <summary>
        /// uiThread replaces the Control test, so a non-control can ask for UI-thread delivery and
        /// a control can ask for a worker thread.
        /// </summary>
        public static void Register(object theObject, bool uiThread)
        {
            m_instance._Register(theObject, Guid.Empty, uiThread, null);
        }

        
        /// <summary>
        /// A non-empty guid becomes the object's key and queue name. A guid already in use makes
        /// OpenQueue throw ArgumentException before anything is stored.
        /// </summary>
        public static void Register(object theObject, Guid guid)
        {
            m_instance._Register(theObject, guid,((theObject is System.Windows.Forms.Control)) ? true : false,null);
        }

        /// <summary>
        /// Unregister an object from eventing.
        /// </summary>
        /// <param name="theObject">Object to unregister</param>
        public static void Unregister(object theObject)
        {
            m_instance._Unregister(theObject);
        }


        public static void Unregister(Guid guid)
        {
            m_instance._Unregister(guid);
        }

        /// <summary>
        /// Subscribes to an event.  
        /// </summary>
        /// <param name="eventSource">The guid of the object is source of the event.</param>
        /// <param name="eventType">The message/event type send.  For example if you call:  obj.Post(new MyEvent(someData)); 
        ///   Your source code would call Subscribe(Guid.Empty,typeof(MyEvent), guidToYourObject, new ProceesEventHandler);
        ///   Note the "Guid.Empty" tells the EventManager that you want to be notified of MyEvent regardless
        ///   of who posted it.</param>
        /// <param name="subscriber">Guid to object that is subscribing to an event.</param>
        /// <param name="eventHandler">Event delegate that is called when the message is PROCESSED.  Messages are processed when 
        ///      the messagePump executes and processed MessageMapper.
        /// </param>
        public static void Subscribe(Guid eventSource, Type eventType, Guid subscriber, ProcessEventHandler eventHandler)
        {
            m_instance._Subscribe(eventSource, eventType, subscriber, eventHandler);
        }
        /// <summary>
        /// Unlike the Guid overload, this one registers an unregistered subscriber on demand
        /// instead of ignoring it.
        /// </summary>
        public static void Subscribe(Guid eventSource, Type eventType, object subscriber, ProcessEventHandler eventHandler)
        {
            m_instance._Subscribe(eventSource, eventType, subscriber, eventHandler);
        }

        /// <summary>
        /// All subscribed objects are notified that an event of the given type has been "posted".  All objects
        /// that subscribed are process the message by executing the delegate (ProcessEventHandler) asscociated with the subscription.
        /// The delegate causes the object to execute code ("handle the event").  Note that the message is subscriber thread (MessageQueue)
        /// and the message is "received in the subscriber's thread context.  Thus handling of the post event WILL be in a different thread
        /// context then the call to FireEvent.
        /// </summary>
        /// <param name="source">Guid of the object that is the source of the event.</param>
        /// <param name="eventData">The instance-data structure --an object containing optional information
        ///    based on the state of the source that is passed by the EventManager to the subscribers.  An
        ///    EventData structure is user defined and is usually derived from EventBase</param>
        public static void FireEvent(Guid source, object eventData)
        {
            // With no instance the event is dropped rather than throwing.
            if (m_instance != null)
            {
                m_instance._FireEvent(source, eventData);
            }
        }

        /// <summary>
        /// Unsubscribes the object from the event.
        /// </summary>
        /// <param name="eventSource">The objectr producing the event.</param>
        /// <param name="eventType">The type of the event being posted</param>
        /// <param name="theObject">The object no longer wanting to be notified of the event.</param>
        public static void UnSubscribe(Guid eventSource, Type eventType, object theObject)
        {
            m_instance._UnSubscribe(eventSource, eventType, theObject);
        }
        public static void UnSubscribe(Guid eventSource, Type eventType, Guid subscriberGuid)
        {
            m_instance._UnSubscribe(eventSource, eventType, subscriberGuid);
        }

        /// <summary>
        /// Clears every handler and subscription of the object but leaves it registered with its
        /// queue open. Unregister is still needed to close the queue.
        /// </summary>
        public static void UnSubscribeAll(object theObject)
        {
            m_instance._UnSubscribeAll(theObject);
        }

        /// <summary>
        /// Returns true if the software is subscribed to an event
        /// </summary>
        /// <param name="eventSource"></param>
        /// <param name="eventType"></param>
        /// <param name="subscriber"></param>
        /// <returns></returns>
        public static bool IsSubscribed(Guid eventSource, Type eventType, object subscriber)
        {
            // True needs a handler for the type in this object's mapper and an entry for the
            // source/type pair. The entry check looks only at whether the pair exists, not at
            // which subscribers it lists.
            return m_instance._IsSubscribed(eventSource, eventType, subscriber);
        }

        #region Registration

        private Guid _Register(object theObject, Guid guid, bool uiThread, string optionalThreadName)
        {
            Registration registration;

            // Check, open and add all run under one lock, so two threads cannot register the same
            // object or guid at once.
            lock (m_objects)
            {
                // Objects are matched by reference, so two equal but distinct objects register
                // separately. The scan is linear in the number of registered objects.
                foreach (Registration reg in m_objects.Values)
                {
                    if (reg.TheObject == theObject)
                    {
                        throw new Exception("Object has already been registered");
                    }
                }

                if (guid == Guid.Empty)
                {
                    guid = Guid.NewGuid();
                }
                registration = new Registration(theObject, guid);
                // The queue is named by the guid's string form. Post and CloseQueue find it by
                // that same string.
                MessageManager.Current.OpenQueue(guid.ToString(), registration.MessageMapper, uiThread, optionalThreadName);
                // Added only after OpenQueue succeeds, so a throw leaves no half-made
                // registration.
                m_objects.Add(guid, registration);
            }

            return guid;
        }




        /// <summary>
        /// Returns Guid.Empty for an unregistered object. No registration is ever keyed by Empty,
        /// so callers' TryGetValue on the result simply fails.
        /// </summary>
        private Guid GetGuid(object theObject)
        {
            Guid guid = Guid.Empty;

            lock (m_objects)
            {
                foreach (Registration reg in m_objects.Values)
                {
                    if (reg.TheObject == theObject)
                    {
                        guid = reg.Guid;
                        break;
                    }
                }

            }

            return guid;
        }

        private void _Unregister(object theObject)
        {
            lock (m_objects)
            {
                // GetGuid locks m_objects again. Monitor locks are re-entrant, so this does not
                // block.
                Guid guid = GetGuid(theObject);
                if (guid != Guid.Empty)
                {
                    // Subscriptions naming this guid stay in m_subscriptions. Later posts to them
                    // find no queue and are dropped by Post.
                    MessageManager.Current.CloseQueue(guid.ToString());
                    m_objects.Remove(guid);
                }
            }
        }

        private void _Unregister(Guid guid)
        {
            lock (m_objects)
            {
                // Empty never keys a registration. An unknown guid does nothing because CloseQueue
                // and Remove ignore missing keys.
                if (guid != Guid.Empty)
                {
                    MessageManager.Current.CloseQueue(guid.ToString());
                    m_objects.Remove(guid);
                }
            }
        }



        #endregion

        #region FireEvent

        private void _FireEvent(Guid eventSource, object eventData)
        {
            List<Subscription> subScriptions;

            //
            // First fire any event to those subscribers that are subscribed to receive 
            //   events with the given source
            //
            if (eventSource != Guid.Empty)
            {
                // eventData must not be null, since GetType is called on it. Matching uses the
                // exact runtime type, so subscriptions to a base class or interface do not match.
                subScriptions = m_subscriptions.GetSubscriptions(eventSource, eventData.GetType());
                lock (subScriptions)
                {
                    subScriptions = subScriptions.ToList();
                }
                try
                {
                    foreach (Subscription subScription in subScriptions)
                    {
                        // The same eventData instance goes to every subscriber, each on its own
                        // thread. A subscriber listed for both this source and any source receives
                        // it twice.
                        MessageManager.Current.Post(subScription.Subscriber.ToString(), eventData, eventSource);
                    }
                }
                catch (Exception )
                {
                }

            }


            //
            // Then fire any events to the the subscribers that are receiving
            //  events from any source
            //

            subScriptions = m_subscriptions.GetSubscriptions(Guid.Empty, eventData.GetType());
            lock (subScriptions)
            {
                subScriptions = subScriptions.ToList();
            }
            try
            {
                for (int x = 0; x < subScriptions.Count; x++)
                {
                    MessageManager.Current.Post(subScriptions[x].Subscriber.ToString(), eventData, eventSource);
                }
            }
            catch (Exception )
            {
            }
        }
        #endregion

        #region Subscribe/UnSubscriber

        private void _Subscribe(Guid eventSource, Type eventType, Guid subscriber, ProcessEventHandler eventHandler)
        {
            Registration registration;
            bool found;
            lock (m_objects)
            {
                found = m_objects.TryGetValue(subscriber, out registration);
            }
            // An unregistered guid is ignored, and neither a handler nor a subscription is added.
            if (found)
            {
                // MessageMapper keeps the first handler per type. A later Subscribe for the same
                // type, even from another source, keeps the original handler.
                registration.MessageMapper.Add(eventType, eventHandler);
                m_subscriptions.AddSubscription(eventSource, eventType, subscriber);
            }
        }

        private void _Subscribe(Guid eventSource, Type eventType, object subscriber, ProcessEventHandler eventHandler)
        {
            Registration registration = null;
            Guid subscriberGuid = GetGuid(subscriber);


            lock (m_objects)
            {
                if (!m_objects.TryGetValue(subscriberGuid, out registration))
                {
                    //
                    // Echeck if the object is a Window, then if true, 
                    //    process the event in the windows' thread
                    //
                    bool uiThread = (subscriber is System.Windows.Forms.Control) ? true : false;
                    // The on-demand registration gets a new guid. For a worker queue, the thread is
                    // named after the event type of this first subscription.
                    subscriberGuid = _Register(subscriber, Guid.NewGuid(), uiThread, eventType.Name);
                    registration = m_objects[subscriberGuid];
                }
            }
            if (registration != null)
            {
                registration.MessageMapper.Add(eventType, eventHandler);
                m_subscriptions.AddSubscription(eventSource, eventType, subscriberGuid);
            }
        }

        private void _UnSubscribe(Guid eventSource, Type eventType, object subscriber)
        {
            Guid subscriberGuid = GetGuid(subscriber);
            _UnSubscribe(eventSource, eventType, subscriberGuid);
        }

        private void _UnSubscribe(Guid eventSource, Type eventType, Guid subscriberGuid)
        {
            Registration registration;
            bool found;
            lock (m_objects)
            {
                found = m_objects.TryGetValue(subscriberGuid, out registration);
            }
            if (found)
            {
                // The handler is keyed by type alone, so this removes it for every source. Other
                // subscriptions of this object to the same type stay listed, but their events find
                // no handler and are dropped.
                registration.MessageMapper.Remove(eventType);
                m_subscriptions.RemoveSubscription(eventSource, eventType, subscriberGuid);
            }

        }

        private void _UnSubscribeAll(object subscriber)
        {
            Registration registration;
            Guid subscriberGuid = GetGuid(subscriber);
            if (m_objects.TryGetValue(subscriberGuid, out registration))
            {
                registration.MessageMapper.RemoveAll();
                m_subscriptions.RemoveSubscription(subscriberGuid);
            }
        }

        private bool _IsSubscribed(Guid eventSource, Type eventType, object subscriber)
        {
            Registration registration = null;
            Guid subscriberGuid = GetGuid(subscriber);

            if (m_objects.TryGetValue(subscriberGuid, out registration))
            {
                if (registration.MessageMapper.Contains(eventType) && m_subscriptions.HasSubscriptions(eventSource, eventType))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion


        #region Helper Classes
        /// <summary>
        /// One per registered object. It owns the MessageMapper that the object's queue dispatches
        /// to.
        /// </summary>
        private class Registration
        {
            private object m_object;
            private MessageMapper m_messageMapper;
            private Guid m_guid;
            public object TheObject { get { return m_object; } }
            public MessageMapper MessageMapper { get { return m_messageMapper; } }
            public Guid Guid { get { return m_guid; } }
            public Registration(object theObject, Guid guid)
            {
                m_object = theObject;
                m_guid = guid;
                m_messageMapper = new MessageMapper();
            }
        }

        private class Subscription
        {
            private Guid m_subscriber;
            public Guid Subscriber { get { return m_subscriber; } }
            public Subscription(Guid subscriber)
            {
                m_subscriber = subscriber;
            }
        }

        /// <summary>
        /// Manages and provides lookup on subscriptions
        /// </summary>
        private class Subscriptions
        {
            private Dictionary<Key, Data> m_map;
            /// <summary>
            /// Compared by source and type. The hash is computed once, since both fields never
            /// change after construction.
            /// </summary>
            private class Key
            {
                private Guid m_eventSource;
                private Type m_eventType;
                private int m_hashCode;

                public override int GetHashCode()
                {
                    return m_hashCode;
                }

                public override bool Equals(object obj)
                {
                    // The dictionary only compares keys with other Keys, so the cast holds there.
                    Key theKey = (Key)obj;
                    return (m_eventSource == theKey.m_eventSource && m_eventType == theKey.m_eventType) ? true : false;
                }
                public Key(Guid eventSource, Type eventType)
                {
                    m_eventSource = eventSource;
                    m_eventType = eventType;
                    m_hashCode = m_eventSource.GetHashCode() ^ m_eventType.GetHashCode();
                }
                public override string ToString()
                {
                    return m_eventType.Name;
                }

            }

            private class Data
            {
                private List<Subscription> m_subscribers;
                public List<Subscription> SubScribers { get { return m_subscribers; } }

                public Data()
                {
                    m_subscribers = new List<Subscription>(8);
                }
                public override string ToString()
                {
                    return String.Format("{0} subscribers", m_subscribers.Count);
                }
            }


            public Subscriptions()
            {
                m_map = new Dictionary<Key, Data>(4);
            }
            /// <summary>
            /// Returns the number of subscribers under the key after the call. A subscriber already
            /// listed is not added twice.
            /// </summary>
            public int AddSubscription(Guid eventSource, Type eventType, Guid subscriber)
            {
                Key key = new Key(eventSource, eventType);
                Data data;

                // The map lock covers only finding or creating the entry. The list has its own
                // lock, so work on one key does not hold up the others.
                lock (m_map)
                {
                    if (!m_map.ContainsKey(key))
                    {
                        data = new Data();
                        m_map.Add(key, data);
                    }
                    else
                    {
                        data = m_map[key];
                    }
                }


                bool exists = false;
                lock (data.SubScribers)
                {
                    foreach (Subscription subs in data.SubScribers)
                    {
                        if (subscriber == subs.Subscriber)
                        {
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        data.SubScribers.Add(new Subscription(subscriber));
                    }
                }
                return data.SubScribers.Count;

            }
            public void RemoveSubscription(Guid eventSource, Type eventType, Guid subscriber)
            {
                Key key = new Key(eventSource, eventType);
                Data data;
                Subscription subs2Remove;
                if (m_map.ContainsKey(key))
                {
                    data = m_map[key];
                    subs2Remove = null;

                    lock (data.SubScribers)
                    {
                        foreach (Subscription subs in data.SubScribers)
                        {
                            if (subscriber == subs.Subscriber)
                            {
                                subs2Remove = subs;
                                break;
                            }
                        }
                        if (subs2Remove != null)
                        {
                            data.SubScribers.Remove(subs2Remove);
                        }
                    }
                }
            }

            //
            // Removes all subscription of this object.  This method
            // search thru all types of events.  Used when an object
            // is about to be deleted
            public void RemoveSubscription(Guid subscriber)
            {
                // Entries are copied under the map lock, so each list is then walked holding only
                // its own lock.
                Data[] datas = new Data[m_map.Count];
                Subscription subs2Remove;
                lock (m_map)
                {
                    m_map.Values.CopyTo(datas, 0);
                }
                foreach (Data data in datas)
                {
                    subs2Remove = null;

                    lock (data.SubScribers)
                    {
                        foreach (Subscription subs in data.SubScribers)
                        {
                            if (subscriber == subs.Subscriber)
                            {
                                subs2Remove = subs;
                                break;
                            }
                        }
                        if (subs2Remove != null)
                        {
                            data.SubScribers.Remove(subs2Remove);
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the stored list itself, not a copy. An unknown key yields a new empty list
            /// that is not stored.
            /// </summary>
            public List<Subscription> GetSubscriptions(Guid eventSource, Type eventType)
            {
                List<Subscription> subScriptions;

                Key key = new Key(eventSource, eventType);
                lock (m_map)
                {
                    if (m_map.ContainsKey(key))
                    {
                        Data data = m_map[key];
                        subScriptions = data.SubScribers;
                    }
                    else
                    {
                        subScriptions = new List<Subscription>(8);
                    }
                }

                return subScriptions;
            }
            /// <summary>
            /// Keys are never removed from m_map, so this stays true after the pair's last
            /// subscriber is removed.
            /// </summary>
            public bool HasSubscriptions(Guid eventSource, Type eventType)
            {
                Key key = new Key(eventSource, eventType);
                return m_map.ContainsKey(key);
            }
        }

        /// <summary>
        /// Receives the posted event object as is, on the subscriber's queue thread.
        /// </summary>
        public delegate void ProcessEventHandler(object eventData);
    }
    #endregion
}
