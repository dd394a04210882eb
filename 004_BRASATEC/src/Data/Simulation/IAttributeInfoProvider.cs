using BRASATEC.Data.Conjoint;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Any provider that offers attribute information.
    /// </summary>
    internal interface IAttributeInfoProvider
    {
        /// <summary>
        /// True if attribute names exist.  False, if there are only numbers.
        /// </summary>
        bool SupportsAttributeLabels { get; }

        /// <summary>
        /// True if level names exist.  False, if there are only numbers and/or only codes.
        /// </summary>
        bool SupportsLevelLabels { get; }

        /// <summary>
        /// True if level values exist without any other information.
        /// </summary>
        bool SupportsLevelValues { get; }

        /// <summary>
        /// True if this provider's attributes can be referenced by codes other than A#L#.
        /// </summary>
        bool SupportsEffects { get; }

        /// <summary>
        /// Returns a class that contains all the attribute information.
        /// </summary>
        /// <returns></returns>
        IAttributeInfo GetAttributeInfo();
    }
}
