using System;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Implemented by methods that need the project's attribute info set before use.
    /// </summary>
    public interface IRequireProjectInfo
    {
        IAttributeInfo AttributeInfo
        { get; set; }
    }

    public interface ISimulationMethod
    {
        /// <summary>
        /// Checks whether or not a simulation method allows the selected individual adjustment.
        /// 
        /// Individual adjustments multiply all of the utilities per person.  Not all simulation
        /// rules may allow individual adjustment utility multipliers.
        /// </summary>
        bool AllowsUtilityType(UtilityType enumType);

        bool AllowsExponent { get; }

        bool AllowsExtrapolation { get; }

        bool AllowsPricing { get; }


        bool RequiresStaticProduct { get; }

        /// <summary>
        /// Initial processing.
        /// </summary>
        void InitialProcessing(ScenarioOption[] aoProducts, int iCaseCount);

        /// <summary>
        /// Computing the shares of preference for individual respondents. Utilities
        /// have already been calculated for all of the product scenarios. The steps to
        /// exponentiate and normalize utilities vary per simulation method.
        /// </summary>
        /// <param name="iNumProducts">Number of products to be analyzed.</param>
        /// <param name="dNoneWeight">None option weight.</param>
        /// <param name="adShares">Array of shares of preference.</param>
        /// <param name="dCaseWeight">Person's weight.</param>
        void CaseLoopProcessing(int iNumProducts, double dNoneWeight, double[] adShares, double dCaseWeight);

        /// <summary>
        /// Post-case processing. Further computing of statistics.
        /// </summary>
        void PostCaseLoopProcessing();

        /// <summary>
        /// Final processing. Computing statistics and rounding.
        /// </summary>
        void FinalProcessing();

        /// <summary>
        /// Rescaling factor to use for reporting.
        /// </summary>
        double GetDisplayRescaleFactor();
    }

    /// <summary>
    /// Base method whose processing steps are all no-ops, so the shares passed in come back
    /// unchanged.
    /// </summary>
    public abstract class SimulationMethodDefault : ISimulationMethod, IRequireProjectInfo
    {
        public Data.Conjoint.IAttributeInfo AttributeInfo
        {
            get;
            set;
        }

        public IConditionalPriceInfo ConditionalPriceInfo
        {
            get;
            set;
        }

        public bool NoneOption
        {
            get;
            set;
        }

        public bool AllowsUtilityType(UtilityType enumType)
        {
            // Only these three utility types are accepted. Every other UtilityType is rejected.
            return (enumType == UtilityType.ExperimentBase ||
                enumType == UtilityType.Common ||
                enumType == UtilityType.Constant);
        }

        public bool AllowsExponent { get { return true; } }
        public bool AllowsExtrapolation { get { return true; } }
        public bool AllowsPricing { get { return true; } }
        /// <summary>
        /// A static product is required only when there is no None option.
        /// </summary>
        public bool RequiresStaticProduct { get { return !this.NoneOption; } }

        public void InitialProcessing(ScenarioOption[] aoProducts, int iCaseCount)
        {
        }

        public void CaseLoopProcessing(int iNumProducts, double dNoneWeight, double[] adShares, double dCaseWeight)
        {
        }

        public void PostCaseLoopProcessing()
        {
        }

        public void FinalProcessing()
        {
        }

        public double GetDisplayRescaleFactor()
        {
            // Shares are fractions, so the factor 100 shows them as percentages. For example, 0.25
            // is shown as 25.
            return 100.0;
        }
    }
}
