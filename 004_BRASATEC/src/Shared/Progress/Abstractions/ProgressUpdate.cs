namespace BRASATEC.Shared.Progress.Abstractions
{
    /// <summary>
    /// One report of a long task's progress.
    /// </summary>
    public class ProgressUpdate
    {
        public ProgressUpdate(double? fraction, string message, string detail)
        {
            Fraction = fraction;
            Message = message;
            Detail = detail;
        }

        /// <summary>
        /// How much is done, from 0 to 1; null when it is not known.
        /// </summary>
        public double? Fraction { get; }

        public string Message { get; }

        public string Detail { get; }
    }
}
