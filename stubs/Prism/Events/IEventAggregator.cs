// Stand-in for Prism.Events.IEventAggregator (Prism library): the hub that hands out one shared event object per event type.
namespace Prism.Events
{
    /// <summary>
    /// Gives access to the events of an application, one instance per event type.
    /// </summary>
    public interface IEventAggregator
    {
        /// <summary>
        /// Returns the single instance of the event type, creating it on first use.
        /// </summary>
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
