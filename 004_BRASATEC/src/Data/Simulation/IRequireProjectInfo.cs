using BRASATEC.Data.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by any simulation scenario
    /// that needs access to attribute information from
    /// the original project
    /// </summary>
    public interface IRequireProjectInfo
    {
        /// <summary>
        /// Attribute information from the original project
        /// </summary>
        IAttributeInfo AttributeInfo { get; set; }

        /// <summary>
        /// Conditional pricing information from the original project
        /// </summary>
        IConditionalPriceInfo ConditionalPriceInfo { get; set; }

        /// <summary>
        /// Whether the original project used a none option
        /// </summary>
        bool NoneOption { get; set; }
    }
}
