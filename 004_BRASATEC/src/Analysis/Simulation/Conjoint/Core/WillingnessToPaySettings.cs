using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;

namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// Settings of a scenario's willingness-to-pay run: the product whose price is solved for,
    /// the reference levels, the competitive sets drawn (or bootstrap samples of them) and how
    /// draws that extrapolate are handled. The defaults are the values the WTP settings dialog
    /// restores.
    /// </summary>
    public class WillingnessToPaySettings
    {
        /// <summary>
        /// The index of the scenario product whose willingness to pay is measured.
        /// </summary>
        public int WtpProductIndex { get; set; }
        /// <summary>
        /// Whether CustomReferenceLevels are used; otherwise each attribute's reference level is
        /// its range's default.
        /// </summary>
        public bool UseCustomReferenceLevels { get; set; }
        /// <summary>
        /// Reference level values by attribute index, for the attributes given one; double.Epsilon
        /// marks "N/A". The price attribute's entry is the reference price.
        /// </summary>
        public SerializableDictionary<int, double> CustomReferenceLevels { get; set; }
        /// <summary>
        /// The competitive sets drawn without bootstrap samples.
        /// </summary>
        public int NumberOfCompetitiveSets { get; set; }
        /// <summary>
        /// Whether BootstrapSampleCount samples of the respondents, drawn with replacement, each
        /// with BootstrapCompetitiveSetsPerSample competitive sets, give the standard error.
        /// </summary>
        public bool UseBootstrapSamples { get; set; }
        public int BootstrapSampleCount { get; set; }
        public int BootstrapCompetitiveSetsPerSample { get; set; }
        /// <summary>
        /// Seeds the draws of the competitive sets and bootstrap samples.
        /// </summary>
        public int RandomSeed { get; set; }
        /// <summary>
        /// How many steps beyond the price levels, each the size of the end step, a draw may go
        /// to find its price.
        /// </summary>
        public int ExtrapolationAttemptCount { get; set; }
        public WtpExtrapolationStrategy ExtrapolationStrategy { get; set; }
        /// <summary>
        /// For rejection sampling, the draws that may be discarded for one level, as a multiple of
        /// the draws wanted.
        /// </summary>
        public int RejectionFaultLimitMultiple { get; set; }
        public int BinarySearchMaxIterations { get; set; }
        /// <summary>
        /// How far the share found by binary search may lie from the reference share, as a
        /// fraction (a share difference); the settings dialog shows it as a percentage, so the
        /// default 0.0001 reads 0.01 there.
        /// </summary>
        public double BinarySearchTolerance { get; set; }

        public WillingnessToPaySettings()
        {
            WtpProductIndex = 0;
            UseCustomReferenceLevels = false;
            CustomReferenceLevels = new SerializableDictionary<int, double>();
            NumberOfCompetitiveSets = 1000;
            UseBootstrapSamples = false;
            BootstrapSampleCount = 300;
            BootstrapCompetitiveSetsPerSample = 30;
            RandomSeed = 1;
            ExtrapolationAttemptCount = 100;
            ExtrapolationStrategy = WtpExtrapolationStrategy.Standard;
            RejectionFaultLimitMultiple = 100;
            BinarySearchMaxIterations = 10;
            BinarySearchTolerance = 0.0001;
        }

        /// <summary>
        /// Copies the reference levels into a new dictionary, so the copy shares nothing with the
        /// original.
        /// </summary>
        public WillingnessToPaySettings Clone()
        {
            return new WillingnessToPaySettings()
            {
                WtpProductIndex = this.WtpProductIndex,
                UseCustomReferenceLevels = this.UseCustomReferenceLevels,
                CustomReferenceLevels = this.CustomReferenceLevels.Copy(),
                NumberOfCompetitiveSets = this.NumberOfCompetitiveSets,
                UseBootstrapSamples = this.UseBootstrapSamples,
                BootstrapSampleCount = this.BootstrapSampleCount,
                BootstrapCompetitiveSetsPerSample = this.BootstrapCompetitiveSetsPerSample,
                RandomSeed = this.RandomSeed,
                ExtrapolationAttemptCount = this.ExtrapolationAttemptCount,
                ExtrapolationStrategy = this.ExtrapolationStrategy,
                RejectionFaultLimitMultiple = this.RejectionFaultLimitMultiple,
                BinarySearchMaxIterations = this.BinarySearchMaxIterations,
                BinarySearchTolerance = this.BinarySearchTolerance
            };
        }
    }
}
