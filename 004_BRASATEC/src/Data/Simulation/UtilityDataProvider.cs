using System;
using System.Xml.Serialization;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Type of a data provider
    /// </summary>
    public enum UtilityProviderType
    { File, Interface }


    /// <summary>
    /// The base contract every utility provider implements. The CSV and HBU providers here all
    /// report File as their ProviderType.
    /// </summary>
    public interface IUtilityDataProvider : BRASATEC.Analysis.IUtilityDataProvider
    {
        /// <summary>
        /// String that identifies this provider.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Whether the provider uses a file or an interface.
        /// </summary>
        UtilityProviderType ProviderType { get; }

        /// <summary>
        /// True if utility sets include a fit statistic per utility set.
        /// </summary>
        bool SupportsFitStatistic { get; }
    }
}
