namespace BRASATEC.Desktop.Application.Telemetry
{
    /// <summary>
    /// The user's choice about sharing usage data.
    /// </summary>
    public enum AllowTelemetryOption
    {
        /// <summary>
        /// The user has not chosen yet.
        /// </summary>
        Undefined,

        /// <summary>
        /// Usage data may be shared.
        /// </summary>
        Yes,

        /// <summary>
        /// Usage data is not shared.
        /// </summary>
        No
    }
}
