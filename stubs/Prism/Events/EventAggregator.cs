// Stand-in for Prism.Events.EventAggregator (Prism library): keeps one event object per event type.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Holds one instance of each event type, so every publisher and subscriber of a type share it.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        /// <summary>
        /// Returns the single instance of the event type, creating it on first use.
        /// </summary>
        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                if (!events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }

                return (TEventType)existing;
            }
        }
    }
}
