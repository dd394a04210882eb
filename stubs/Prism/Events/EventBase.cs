// Stand-in for Prism.Events.EventBase (Prism library): the subscriber list shared by all events.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>
    /// Keeps the subscribers of an event.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<Delegate> subscriptions = new List<Delegate>();

        /// <summary>
        /// Adds a subscriber; it stays until the event object is gone.
        /// </summary>
        protected void InternalSubscribe(Delegate subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));

            lock (subscriptions)
            {
                subscriptions.Add(subscriber);
            }
        }

        /// <summary>
        /// Returns a copy of the subscribers in the order they subscribed, so a subscriber may
        /// subscribe others while the copy is being walked.
        /// </summary>
        protected Delegate[] GetSubscribers()
        {
            lock (subscriptions)
            {
                return subscriptions.ToArray();
            }
        }
    }
}
