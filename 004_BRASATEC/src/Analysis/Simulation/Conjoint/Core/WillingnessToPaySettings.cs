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
        public bool UseCustomReferenceLevels { get; set; }
        /// <summary>
        /// Reference level values by attribute index, for the attributes given one; double.Epsilon
        /// marks "N/A".
        /// </summary>
        public SerializableDictionary<int, double> CustomReferenceLevels { get; set; }
        public int NumberOfCompetitiveSets { get; set; }
        public bool UseBootstrapSamples { get; set; }
        public int BootstrapSampleCount { get; set; }
        public int BootstrapCompetitiveSetsPerSample { get; set; }
        public int RandomSeed { get; set; }
        public int ExtrapolationAttemptCount { get; set; }
        public WtpExtrapolationStrategy ExtrapolationStrategy { get; set; }
        public int RejectionFaultLimitMultiple { get; set; }
        public int BinarySearchMaxIterations { get; set; }
        /// <summary>
        /// A fraction; the settings dialog shows it as a percentage, so the default 0.0001 reads
        /// 0.01 there.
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
