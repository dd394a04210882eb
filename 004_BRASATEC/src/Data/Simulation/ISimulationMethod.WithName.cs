using BRASATEC.Analysis;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by a specific simulation method in the C# implementation
    /// </summary>
    public interface ISimulationMethod
    {
        /// <summary>
        /// The name of the method.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns true when the specified type of utility is allowed
        /// with this simulation method.
        /// </summary>
        bool AllowsUtilityType(UtilityType enumType);

        /// <summary>
        /// Whether the method will display the Exponent option
        /// </summary>
        bool AllowsExponent { get; }

        /// <summary>
        /// Whether the method will display the Extrapolation option
        /// </summary>
        bool AllowsExtrapolation { get; }

        /// <summary>
        /// Whether the method will display the Pricing option
        /// </summary>
        bool AllowsPricing { get; }

        /// <summary>
        /// Indicates that a simulation method requires a single point per iteration
        /// For example, maximum difference scores only "preferences shares" for a
        /// a single set of choices.
        /// </summary>
        bool RequiresStaticProduct { get; }

        /// <summary>
        /// Processing before the iterations start
        /// </summary>
        /// <param name="aoProducts">The product definitions to be simulated</param>
        /// <param name="iCaseCount">The number of cases to be simulated</param>
        void InitialProcessing(ScenarioOption[] aoProducts, int iCaseCount);

        /// <summary>
        /// Process the results for one iteration. There is one iteration per case in the input utilities.
        /// </summary>
        void CaseLoopProcessing(int iNumProducts, double dNoneWeight, double[] adShares, double dCaseWeight);

        /// <summary>
        /// Any processing that needs to occur after the iterations
        /// has completed, but before applying import to multiple sets.
        /// </summary>
        void PostCaseLoopProcessing();

        /// <summary>
        /// Performs manipulations at the end of the simulation
        /// </summary>
        void FinalProcessing();

        /// <summary>
        /// Returns the display factor
        /// </summary>
        double GetDisplayRescaleFactor();
    }
}
