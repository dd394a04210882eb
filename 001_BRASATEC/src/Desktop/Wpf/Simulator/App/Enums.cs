namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The different sorts of simulator pop-ups.
    /// </summary>
    public enum SimulatorPermission
    {
        /// <summary>The project properties tab in the File menu.</summary>
        [System.ComponentModel.Description("Project Data tab on the File menu")]
        ProjectData = 0,

        /// <summary>The utility runs option in the project properties tab.</summary>
        [System.ComponentModel.Description("Project Data Utility Runs")]
        ProjectDataUtilityRuns = 1,

        /// <summary>Ability to create a new project.</summary>
        [System.ComponentModel.Description("Ability to create new projects")]
        NewProject = 2,

        /// <summary>The utility run settings having to do with utility runs.</summary>
        [System.ComponentModel.Description("Utility sets")]
        UtilityRun = 3,

        /// <summary>Attribute auxillary information.</summary>
        [System.ComponentModel.Description("Attribute information")]
        AttributeInfo = 4,

        /// <summary>Prohibitions menu item.</summary>
        [System.ComponentModel.Description("Design constraints")]
        Prohibitions = 5,

        /// <summary>Conditional pricing tool in the info menu.</summary>
        [System.ComponentModel.Description("Conditional pricing")]
        ConditionalPrice = 6,

        /// <summary>Pricing information tab in the info menu.</summary>
        [System.ComponentModel.Description("Revenues & costs information")]
        PricingInfo = 7,

        /// <summary>The utility report button.</summary>
        [System.ComponentModel.Description("Utility Report")]
        UtilityReport = 8,

        /// <summary>The create excel report button.</summary>
        [System.ComponentModel.Description("Create Excel report")]
        ExcelReport = 9,

        /// <summary>The create powerpoint report button.</summary>
        [System.ComponentModel.Description("Create PowerPoint report")]
        PowerPointReport = 10,

        /// <summary>The create client simulations button.</summary>
        [System.ComponentModel.Description("Create client simulator package")]
        ClientSimulations = 11,

        /// <summary>The simulation method tool.</summary>
        [System.ComponentModel.Description("Simulation method")]
        SimulationMethod = 12,

        /// <summary>Advanced simulation method settings.</summary>
        [System.ComponentModel.Description("Simulation method settings")]
        SimulationMethodSettings = 13,

        /// <summary>The range behavior tool.</summary>
        [System.ComponentModel.Description("Range behavior")]
        RangeBehavior = 14,

        /// <summary>Advanced range behavior settings.</summary>
        [System.ComponentModel.Description("Range behavior settings")]
        RangeBehaviorSettings = 15,

        /// <summary>Whether the user has the ability to have a none option.</summary>
        [System.ComponentModel.Description("Include the none option")]
        NoneOption = 16,

        /// <summary>Metric customization popup.</summary>
        [System.ComponentModel.Description("Metrics")]
        Metrics = 17,

        /// <summary>Netted shares editor.</summary>
        [System.ComponentModel.Description("Netted shares")]
        NettedShares = 18,

        /// <summary>Individual results settings.</summary>
        [System.ComponentModel.Description("Individual results")]
        IndividualResults = 19,

        /// <summary>Segment editor.</summary>
        [System.ComponentModel.Description("Segments")]
        Segments = 20,

        /// <summary>Weights editor.</summary>
        [System.ComponentModel.Description("Weights")]
        Weighting = 21,

        /// <summary>Product availability</summary>
        [System.ComponentModel.Description("Product availability")]
        ProductAvailability = 22,

        /// <summary>Product awareness</summary>
        [System.ComponentModel.Description("Product awareness")]
        ProductAwareness = 23,

        /// <summary>Share adjustment</summary>
        [System.ComponentModel.Description("Share adjustment")]
        ShareAdjustment = 24,

        /// <summary>Exponent</summary>
        [System.ComponentModel.Description("Exponent")]
        Exponent = 25,
    }

    /// <summary>
    /// Each setting has a default, a minimum and a maximum, and every default here lies within its
    /// own inclusive range. Keep that true when editing any value, so a default is always a value
    /// the limits accept.
    /// </summary>
    internal static class WtpLimits
    {
        /// <summary>
        /// The default of 1000 is 1,000 times the minimum and one thousandth of the maximum.
        /// </summary>
        public const int NumberOfCompetitiveSets_Default = 1000;
        public const int NumberOfCompetitiveSets_Min = 1;
        /// <summary>
        /// All the large maximums stay well within the range of int, so these constants can be
        /// stored in int fields without overflow.
        /// </summary>
        public const int NumberOfCompetitiveSets_Max = 1000000;

        public const int BootstrapSamples_Default = 300;
        /// <summary>
        /// At least 30 bootstrap samples are required; the default of 300 is ten times that floor.
        /// </summary>
        public const int BootstrapSamples_Min = 30;
        public const int BootstrapSamples_Max = 1000000;

        /// <summary>
        /// The default of 30 matches the bootstrap sample minimum, but nothing here ties the two
        /// values together, so changing one leaves the other as it is.
        /// </summary>
        public const int CompetitiveSetsPerBootstrap_Default = 30;
        public const int CompetitiveSetsPerBootstrap_Min = 1;
        public const int CompetitiveSetsPerBootstrap_Max = 1000000;

        public const int RandomSeed_Default = 1;
        /// <summary>
        /// Zero is inside the accepted range, so no code path may treat a zero seed as "no seed".
        /// </summary>
        public const int RandomSeed_Min = 0;
        public const int RandomSeed_Max = 10000;

        public const int ExtrapolationAttemptCount_Default = 100;
        public const int ExtrapolationAttemptCount_Min = 1;
        /// <summary>
        /// The default and the maximum are both 100, so the default attempt count cannot be raised
        /// further, and any change to the maximum must keep it at or above the default.
        /// </summary>
        public const int ExtrapolationAttemptCount_Max = 100;

        public const int RejectionFaultLimitMultiple_Default = 100;
        /// <summary>
        /// Zero is an accepted value here, unlike the count limits, which all start at 1 or more.
        /// </summary>
        public const int RejectionFaultLimitMultiple_Min = 0;
        public const int RejectionFaultLimitMultiple_Max = 1000;
    }
}
