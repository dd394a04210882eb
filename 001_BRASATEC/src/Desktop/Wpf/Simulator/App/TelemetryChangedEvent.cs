using Prism.Events;
using BRASATEC.Desktop.Application.Telemetry;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    #region Event Definitions

    /// <summary>
    /// Event fired when telemetry option changed
    /// </summary>
    internal class TelemetryChangedEvent : PubSubEvent<AllowTelemetryOption> { }


    #endregion Event Definitions
}
