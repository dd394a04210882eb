using System;
using System.Collections.Generic;

namespace BRASATEC.Desktop.Application.Telemetry
{
    /// <summary>
    /// Usage data recorder. The telemetry server is not part of this project: this is a plain
    /// stand-in that sends nothing.
    /// </summary>
    public class Telemetry : ITelemetry, IDisposable
    {
        /// <summary>
        /// The product the events belong to.
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// Events are recorded only while this is set.
        /// </summary>
        public bool Enabled { get; set; }

        public void TrackEvent(string eventName, IDictionary<string, string> properties, IDictionary<string, double> metrics)
        {
            // No telemetry server: nothing is sent.
        }

        public void Dispose()
        {
            Enabled = false;
        }
    }
}
