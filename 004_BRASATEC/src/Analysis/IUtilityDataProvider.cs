using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// The base contract of every utility provider.
    /// </summary>
    public interface IUtilityDataProvider
    {
        /// <summary>
        /// Type of utilities the provider presents.
        /// </summary>
        UtilityType UtilityType { get; }

        /// <summary>
        /// The number of utilities in each set, the none parameter included.
        /// </summary>
        int UtilityCount { get; }
    }

    /// <summary>
    /// A provider that knows the attribute model its utilities were estimated with.
    /// </summary>
    public interface IUtilityAttributeModelProvider
    {
        IAttributeModel GetAttributeModel();

        /// <summary>
        /// True when the last utility of each set belongs to the none option.
        /// </summary>
        bool ContainsNoneParameter { get; }
    }

    /// <summary>
    /// A provider that presents one set of utilities per respondent.
    /// </summary>
    public interface IIndividualUtilities : IUtilityDataProvider, IUtilityAttributeModelProvider
    {
        int RespondentCount { get; }

        /// <summary>
        /// The respondent at a zero-based position in the provider's order.
        /// </summary>
        UtilityRecord GetRespondent(int idx);
    }

    /// <summary>
    /// A provider that presents a single set of utilities.
    /// </summary>
    public interface IAggregateUtilities : IUtilityDataProvider, IUtilityAttributeModelProvider
    {
        double[] Utilities { get; }
    }
}
