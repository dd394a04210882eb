// Stand-in for Prism.Events.PubSubEvent<TPayload> (Prism library): an event that carries a payload.
using System;

namespace Prism.Events
{
    /// <summary>
    /// An event that hands a payload to its subscribers.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Adds an action that receives the payload of every publish.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            InternalSubscribe(action);
        }

        /// <summary>
        /// Runs every subscribed action with the payload on the publisher's thread.
        /// </summary>
        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in GetSubscribers())
            {
                action(payload);
            }
        }
    }
}
