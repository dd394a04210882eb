using Prism.Events;
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    ///     The class used to mostly handle the subscribing, publishing, and events that happen in the program.
    /// </summary>
    internal class SystemEvents : EventAggregator
    {
        #region Private Constructors

        /// <summary>
        ///     The constructor for the event class.
        /// </summary>
        private SystemEvents() { }

        #endregion Private Constructors

        #region Public Properties

        /// <summary>
        ///    Gets the singleton instance of the SystemEvents class.
        /// </summary>
        public static SystemEvents Events { get; } = new SystemEvents();

        #endregion Public Properties
    }
    
    #region Event Definitions

    /// <summary>
    /// Event fired when a new project/data set is loaded.
    /// </summary>
    internal class ProjectLoadedEvent : PubSubEvent { }

    /// <summary>
    /// Event fired when the current project/data set is closed.
    /// </summary>
    internal class ProjectClosedEvent : PubSubEvent { }

    /// <summary>
    /// Event fired when the demographics are changed.
    /// </summary>
    internal class DemographicsChangedEvent : PubSubEvent<bool> { }
    
    /// <summary>
    ///  Event fired when the product licensing is changed.
    /// </summary>
    internal class LicensingTierChangedEvent : PubSubEvent { }
    
    /// <summary>
    ///     Event fired when the confidence interval setting is changed.
    /// </summary>
    internal class ConfidenceIntervalChangedEvent : PubSubEvent { }
    
    /// <summary>
    /// Event fired when shared exponent is changed
    /// </summary>
    internal class SharedExponentChangedEvent : PubSubEvent<double> { }
    #endregion Event Definitions
}
