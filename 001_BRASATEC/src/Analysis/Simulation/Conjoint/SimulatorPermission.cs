/*
 * Lists the simulator features that can be granted or withheld one by one, each member tagged with
 * a DescriptionAttribute whose text is the readable label, retrievable by reflection.
 */
using System.ComponentModel;

namespace BRASATEC.Analysis.Simulation.Conjoint {

    /// <summary>
    /// No member has an explicit value, so ProjectData is 0 and Exponent is 25; inserting or
    /// reordering members renumbers every later one, which matters anywhere these values are stored
    /// as integers.
    /// </summary>
    public enum SimulatorPermission {
        [Description("Project Data tab on the File menu")]
        ProjectData,
        [Description("Project Data Utility Runs")]
        ProjectDataUtilityRuns,
        [Description("Ability to create new projects")]
        NewProject,
        [Description("Utility sets")]
        UtilityRun,
        [Description("Attribute information")]
        AttributeInfo,
        /// <summary>
        /// The label "Design constraints" does not echo the member name, as also with Weighting
        /// below, so text and name must be searched separately.
        /// </summary>
        [Description("Design constraints")]
        Prohibitions,
        [Description("Conditional pricing")]
        ConditionalPrice,
        [Description("Revenues & costs information")]
        PricingInfo,
        [Description("Utility Report")]
        UtilityReport,
        [Description("Create Excel report")]
        ExcelReport,
        [Description("Create PowerPoint report")]
        PowerPointReport,
        [Description("Create client simulator package")]
        ClientSimulations,
        [Description("Simulation method")]
        SimulationMethod,
        [Description("Simulation method settings")]
        SimulationMethodSettings,
        [Description("Range behavior")]
        RangeBehavior,
        [Description("Range behavior settings")]
        RangeBehaviorSettings,
        [Description("Include the none option")]
        NoneOption,
        [Description("Metrics")]
        Metrics,
        [Description("Netted shares")]
        NettedShares,
        [Description("Individual results")]
        IndividualResults,
        [Description("Segments")]
        Segments,
        [Description("Weights")]
        Weighting,
        [Description("Product availability")]
        ProductAvailability,
        [Description("Product awareness")]
        ProductAwareness,
        [Description("Share adjustment")]
        ShareAdjustment,
        [Description("Exponent")]
        Exponent,
    }

}
