namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Any provider that presents a single set of utilities.
    /// </summary>
    public interface IAggregateUtilities : IUtilityDataProvider
    {
        /// <summary>
        /// In the CSV provider, there is one value per column, with blanks as NaN.
        /// </summary>
        double[] Utilities { get;  }
    }
}
