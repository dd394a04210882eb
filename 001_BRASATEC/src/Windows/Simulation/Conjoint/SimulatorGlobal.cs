/*
 * Holds app-wide state: one shared Prism event aggregator with the event types sent through it,
 * and static slots for the license manager, settings, telemetry and simulator configuration.
 */
namespace BRASATEC.Windows.Simulation.Conjoint {
    using Prism.Events;
    using BRASATEC.Desktop.Application.Telemetry;
    using BRASATEC.Desktop.Licensing.LicenseManager;

    internal class SystemEvents : EventAggregator {
        /// <summary>
        /// The private constructor leaves Events as the only instance, so publishers and
        /// subscribers meet on the same aggregator.
        /// </summary>
        private SystemEvents() { }
        public static SystemEvents Events { get; } = new SystemEvents();
    }

    internal class ProjectLoadedEvent : PubSubEvent { }

    internal class ProjectClosedEvent : PubSubEvent { }

    internal class DemographicsChangedEvent : PubSubEvent<bool> { }

    internal class LicensingTierChangedEvent : PubSubEvent { }

    internal class ConfidenceIntervalChangedEvent : PubSubEvent { }

    internal class SharedExponentChangedEvent : PubSubEvent<double> { }

    internal class TelemetryChangedEvent : PubSubEvent<AllowTelemetryOption> { }

    public static class GlobalApplicationProperties {
        /// <summary>
        /// These three stay null until assigned; only SimulatorConfiguration has a default
        /// instance.
        /// </summary>
        public static ILicenseManager LicenseManager { get; set; }
        public static ISimulatorApplicationSettings AppSettings { get; set; }
        public static ITelemetry Telemetry { get; set; }
        public static BRASATEC.Analysis.Simulation.Conjoint.Abstractions.ISimulatorConfiguration SimulatorConfiguration { get; set; } = new SimulatorConfiguration();
    }
}
