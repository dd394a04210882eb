using System.Collections.Generic;

namespace BRASATEC.Desktop.Application.Telemetry
{
    /// <summary>
    /// Records usage events of the application.
    /// </summary>
    public interface ITelemetry
    {
        /// <summary>
        /// Records one named event with its properties and measurements.
        /// </summary>
        void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics);
    }
}
