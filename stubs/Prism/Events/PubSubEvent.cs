// Stand-in for Prism.Events.PubSubEvent (Prism library): an event without a payload.
using System;

namespace Prism.Events
{
    /// <summary>
    /// An event that carries no payload.
    /// </summary>
    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Adds an action that runs on every publish.
        /// </summary>
        public void Subscribe(Action action)
        {
            InternalSubscribe(action);
        }

        /// <summary>
        /// Runs every subscribed action on the publisher's thread.
        /// </summary>
        public void Publish()
        {
            foreach (Action action in GetSubscribers())
            {
                action();
            }
        }
    }
}
