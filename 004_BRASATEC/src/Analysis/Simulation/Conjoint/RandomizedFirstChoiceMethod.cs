/*
 * Estimates each respondent's product shares by repeated first-choice simulation with random error
 * added to the utilities. Initialize must run first. It fixes the iteration count, builds an error
 * mask from the coded products, sets per-product attribute error multipliers (calibrated or fixed)
 * and groups identical products. On each iteration, AdjustShares draws normal error per parameter
 * (shared across products for correlated attributes) and projects it through the mask onto each
 * product. It optionally adds Gumbel product error, applies external effects and awards the draw
 * to the highest-utility products; the averaged draws become the respondent's shares.
 * FinalProcessing applies aggregate external effects and reports the settings used.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    using BRASATEC;
    using BRASATEC.Data;
    using BRASATEC.Data.Conjoint;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class RandomizedFirstChoiceMethod : ISimulationMethod
    {
        /// <summary>
        /// Options that steer the iteration count and error sizes. A null
        /// AttributesUsingCorrelatedError stands for every attribute, and Initialize replaces it
        /// with the full index list.
        /// </summary>
        public class RFCSettings
        {
            public bool AutoComputeIterations { get; set; }
            public int IterationsPerRespondent { get; set; }
            public bool AutoCalibrateAttributeError { get; set; }
            public double AttributeErrorMultiplier { get; set; }
            public int[] AttributesUsingCorrelatedError { get; set; }
            public bool ApplyProductError { get; set; }
            public double ProductErrorMultiplier { get; set; }

            public RFCSettings()
            {
                // With these defaults Initialize chooses the iteration count and calibrates
                // attribute error. The fixed values below apply only when the matching Auto flag
                // is off, and product error stays off.
                AutoComputeIterations = true;
                IterationsPerRespondent = 500;
                AutoCalibrateAttributeError = true;
                AttributeErrorMultiplier = 0;
                AttributesUsingCorrelatedError = null;
                ApplyProductError = false;
                ProductErrorMultiplier = 0;
            }

            public RFCSettings Clone()
            {
                var p = new RFCSettings()
                {
                    AutoComputeIterations = this.AutoComputeIterations,
                    IterationsPerRespondent = this.IterationsPerRespondent,
                    AutoCalibrateAttributeError = this.AutoCalibrateAttributeError,
                    AttributeErrorMultiplier = this.AttributeErrorMultiplier,
                    ApplyProductError = this.ApplyProductError,
                    ProductErrorMultiplier = this.ProductErrorMultiplier
                };
                // A null correlated-attribute list stays null in the clone, so it still means
                // every attribute once initialized.
                if (this.AttributesUsingCorrelatedError != null)
                {
                    p.AttributesUsingCorrelatedError = this.AttributesUsingCorrelatedError.Copy();
                }
                return p;
            }
        }

        /// <summary>
        /// Scale applied to incoming utilities before error is added; Initialize replaces it with
        /// the caller's value.
        /// </summary>
        private double exponent = 1;

        private IAttributeModel AttributeModel;
        /// <summary>
        /// True only when the exercise has a none parameter and the caller asked to estimate it.
        /// The none product is then treated as the last option, and the none parameter as the last
        /// column.
        /// </summary>
        private bool bNoneOption;
        private RFCSettings settings = new RFCSettings();
        private ConjointScenarioSettings scenariosettings;
        /// <summary>
        /// Uncoded option values, one row per product; double.Epsilon marks an attribute that does
        /// not apply to a product.
        /// </summary>
        private double[][] options;

        public RandomizedFirstChoiceMethod(IConjointExerciseInfo exercise, IAttributeModel model, bool estimatenone, ConjointScenarioSettings settings)
        {
            this.scenariosettings = settings;

            this.settings = settings.RFCSettings;
            this.AttributeModel = model;
            this.bNoneOption = exercise.NoneParameter && estimatenone;
        }


        public SimulationMethod Type => SimulationMethod.RandomizedFirstChoice;

        public IEnumerable<UtilityType> AllowedUtilityTypes
        {
            get
            {
                return new[]
                {
                    UtilityType.Raw,
                    UtilityType.Probability,
                    UtilityType.ShareOfPreference
                };
            }
        }

        public bool AllowsExponent => true;

        public bool AllowsExtrapolation => false;

        private int iOptionCount;
        private int iParameterCount;
        /// <summary>
        /// Draws per respondent; AdjustShares divides the summed draws by this value.
        /// </summary>
        private int iIterationsPerResp;
        /// <summary>
        /// One multiplier per product, scaling every normal draw written into that product's
        /// column.
        /// </summary>
        private double[] adAttributeErrorMultipliers;
        /// <summary>
        /// Same shape as the coded options, with a row per product and a column per parameter; it
        /// weights how much of each parameter's draw reaches that product.
        /// </summary>
        private double[][] aadInterpolatedErrorMask;
        private IExternalEffects externaleffects;
        /// <summary>
        /// Groups of product indices whose coded rows are equal; each group holds at least two
        /// indices.
        /// </summary>
        private List<int[]> duplicateoptions = new List<int[]>();

        /// <summary>
        /// Must be called before AdjustShares, which reads the iteration count, multipliers, mask,
        /// duplicate groups and external effects built here.
        /// </summary>
        public void Initialize(double[][] options, double[][] codedoptions, int recordcount, double exponent, bool individualresults)
        {
            System.Diagnostics.Trace.WriteLine("RFC Begin Initialization");

            // A zero record count would divide by zero in the automatic iteration count.
            if (recordcount == 0)
            {
                throw new Exception("Record count is zero.");
            }

            this.exponent = exponent;

            this.options = options;
            this.iOptionCount = codedoptions.RowCount();
            this.iParameterCount = codedoptions.ColumnCount();

            // The target total draw count grows with the product count and is spread over
            // respondents, rounded up to a multiple of 25. For 8 products and 400 records, 250000
            // / 400 / 25 = 25, and 25 × 25 gives 625. With 1000 records the result is 250, which
            // is raised to 500 when individual results are wanted. Very large record counts still
            // get at least 25.
            if (settings.AutoComputeIterations)
            {
                double ideal = 5000000;
                if (iOptionCount < 10)
                {
                    ideal = 250000;
                }
                else if (iOptionCount < 25)
                {
                    ideal = 750000;
                }
                else if (iOptionCount < 50)
                {
                    ideal = 1500000;
                }
                else if (iOptionCount < 100)
                {
                    ideal = 2500000;
                }

                this.iIterationsPerResp = Convert.ToInt32(Math.Ceiling(ideal / recordcount / 25d)) * 25;
                if(individualresults)
                {
                    this.iIterationsPerResp = Math.Max(this.iIterationsPerResp, 500);
                }
            }
            else
            {
                this.iIterationsPerResp = settings.IterationsPerRespondent;
            }

            System.Diagnostics.Trace.WriteLine($"Respondent count: {recordcount}");
            System.Diagnostics.Trace.WriteLine($"Exponent: {this.exponent}");
            System.Diagnostics.Trace.WriteLine($"Option count: {iOptionCount}");
            System.Diagnostics.Trace.WriteLine($"Parameter count: {iParameterCount}");
            System.Diagnostics.Trace.WriteLine($"Iterations Per Respondent: {iIterationsPerResp}");

            var esettings = scenariosettings.ExternalEffectsSettings.Clone();
            // The trip count is capped at 3 on the cloned settings before external effects are
            // built for every option.
            esettings.MultiStoreSettings.TripCount = Math.Min(3, esettings.MultiStoreSettings.TripCount);
            this.externaleffects = ExternalEffectsProcessor.Create(esettings, this.options.Length, this.AttributeModel, bNoneOption, this.Type);

            // The mask starts from the coded products and is rewritten column by column. count
            // tracks the parameter column while walking attributes, so it must advance exactly as
            // iAttPos does in AdjustShares.
            aadInterpolatedErrorMask = codedoptions.Copy();
            //Process the error mask for piecewise monotone and monotone with zero constrained.
            double one=0, two=0, three=0;
            for (int i = 0; i < aadInterpolatedErrorMask.RowCount(); i++)
            {
                int count = 0;
                for (int j=0; j<this.AttributeModel.AttributeCount; j++)
                {
                    var codingMethod = this.AttributeModel.GetAttributeCodingMethod(j);
                    // Piecewise and monotone attributes take one column each and always get full
                    // error weight.
                    if (codingMethod == AttributeCodingMethod.Pw
                        || codingMethod == AttributeCodingMethod.Mono
                        || codingMethod == AttributeCodingMethod.MonoZc)
                    {
                        aadInterpolatedErrorMask[i][count++] = 1.0d;
                        continue;
                    }

                    // Other coding methods get no error, but the count still moves past their
                    // columns.
                    if (codingMethod != AttributeCodingMethod.Categorical)
                    {
                        count += codingMethod.GetParameterCount(this.AttributeModel.GetAttributeLevelCount(j), true);
                        continue;
                    }

                    // Categorical columns keep 0 or 1 as coded, so error reaches only the levels a
                    // product has. A fractional value starts a pair with the next column's value,
                    // and both are divided by their Euclidean length so that their squares sum to
                    // 1. For example, 0.25 and 0.75 become 0.316 and 0.949. one, two and three
                    // carry the pair over to the next fractional column and are reset after it.
                    for (int k=0; k<this.AttributeModel.GetAttributeLevelCount(j); k++)
                    {
                        if(aadInterpolatedErrorMask[i][count]>0 && aadInterpolatedErrorMask[i][count] < 1d)
                        {
                            if(one==0 && two==0)
                            {
                                one = aadInterpolatedErrorMask[i][count];
                                two = aadInterpolatedErrorMask[i][count + 1];
                                three = Math.Sqrt(one * one + two * two);

                                aadInterpolatedErrorMask[i][count] = one / three;
                            }
                            else
                            {
                                aadInterpolatedErrorMask[i][count] = two / three;
                                one = 0;
                                two = 0;
                            }
                        }

                        ++count;
                    }
                }
            }

            if (settings.AutoCalibrateAttributeError)
            {
                this.AutoCalibrateAttributeMultiplier();
            }
            else
            {
                // Manual multipliers give every product one value, so each product must have the
                // same number of NA attributes.
                var naperprod = options.Select(o => o.Count(x => x == double.Epsilon)).ToArray();
                if (naperprod.Any(x => x != naperprod.First()))
                {
                    throw new Exception("Randomized First Choice cannot use custom attribute multipliers when using alternative-specific designs with differing numbers of NA values in each product.");
                }

                adAttributeErrorMultipliers = new double[iOptionCount];
                adAttributeErrorMultipliers.Initialize(settings.AttributeErrorMultiplier);

                if (settings.AttributesUsingCorrelatedError == null)
                {
                    settings.AttributesUsingCorrelatedError = Enumerable.Range(0, this.AttributeModel.AttributeCount).ToArray(); //all
                }
            }

            System.Diagnostics.Trace.WriteLine($"Error Mask: {aadInterpolatedErrorMask.FormatString()}");
            System.Diagnostics.Trace.WriteLine($"Attribute error multipliers: {adAttributeErrorMultipliers.FormatString()}");

            // A row starts a group only if no earlier group holds it. The last row never starts
            // one because no rows follow it. If rows 0, 2 and 5 are equal, they form the group [0,
            // 2, 5].
            duplicateoptions.Clear();
            for (int i = 0; i < codedoptions.RowCount() - 1; i++)
            {
                if (!duplicateoptions.Any(x => x.Contains(i)))
                {
                    var dups = new List<int>();
                    dups.Add(i);
                    for (int j = i + 1; j < codedoptions.RowCount(); j++)
                    {
                        if (codedoptions[i].CompareTo(codedoptions[j]))
                        {
                            dups.Add(j);
                        }
                    }
                    if(dups.Count() >= 2)
                    {
                        duplicateoptions.Add(dups.ToArray());
                    }
                }
            }
            System.Diagnostics.Trace.WriteLine("RFC End Initialization");
        }

        /// <summary>
        /// Replaces the respondent's utilities with simulated shares. Each result is the mean, over
        /// iIterationsPerResp draws, of that product's first-choice share, or of its externally
        /// adjusted value when multistore is on. weight is not used here.
        /// </summary>
        public void AdjustShares(string id, double weight, ref double[] shares)
        {
            System.Diagnostics.Trace.WriteLine("RFC start share prediction for " + id + "=>" + shares.FormatString());

            IRandomNumberGenerator rand = new BRASATEC.Data.XorShiftRandomGenerator();
            // The seed depends only on id. Its bytes are folded as acc × 10 + byte modulo 1000000
            // starting from 1, then reduced into 1..10000. For id "A" (byte 65) acc is 75 and the
            // seed is 76, so the same respondent gets the same draws on every run.
            var seed = Encoding.UTF8.GetBytes(id).Aggregate((ulong)1, (acc, val) => (acc * 10 + val) % 1000000L);
            rand.Seed(Convert.ToInt32(seed % 10000) + 1);

            var qrand = new ZigguratGaussianSampler(rand);

            // Utilities are scaled once, and every iteration restarts from these scaled values.
            shares = shares.Multiply(exponent);

            var overallshares = new double[iOptionCount];
            double[] option_iteration = null;
            var oldshares = shares.Copy();
            // The error matrix is parameter by option, the transpose of the mask's shape. It is
            // zeroed each iteration because only some cells are written.
            double[][] otherutilities = BRASATEC.CollectionExtensions.AllocateMatrix<double>(iParameterCount, iOptionCount);

            for (int iter = 0; iter < iIterationsPerResp; iter++)
            {
                Array.Copy(shares, oldshares, shares.Length);
                otherutilities.InitializeZero();

                // iAttPos walks the parameter columns in the same order and with the same steps as
                // the error mask loop in Initialize.
                int iAttPos = 0;
                for (int att_i = 0; att_i < this.AttributeModel.AttributeCount; att_i++)
                {
                    var codingMethod = this.AttributeModel.GetAttributeCodingMethod(att_i);
                    if (codingMethod == AttributeCodingMethod.Pw
                        || codingMethod == AttributeCodingMethod.Mono
                        || codingMethod == AttributeCodingMethod.MonoZc)
                    {
                        // Correlated error uses one draw shared by every product for a given
                        // parameter. Uncorrelated error draws separately for each product.
                        // AttributesUsingCorrelatedError must not be null here; Initialize fills
                        // it with every attribute when it is null.
                        if (settings.AttributesUsingCorrelatedError.Contains(att_i))
                        {
                            var error = qrand.DrawNormal();
                            for (int l = 0; l < iOptionCount; l++)
                            {
                                otherutilities[iAttPos][l] = error * adAttributeErrorMultipliers[l];
                            }
                        }
                        else
                        {
                            for (int l = 0; l < iOptionCount; l++)
                            {
                                otherutilities[iAttPos][l] = qrand.DrawNormal() * adAttributeErrorMultipliers[l];
                            }
                        }
                        iAttPos++;
                        continue;
                    }

                    // Other coding methods get no error, but the position still moves past their
                    // columns, as in the error mask.
                    if (codingMethod != AttributeCodingMethod.Categorical)
                    {
                        iAttPos += codingMethod.GetParameterCount(this.AttributeModel.GetAttributeLevelCount(att_i), true);
                        continue;
                    }

                    // Each categorical level gets its own draw; when the attribute is correlated,
                    // that draw is shared by all products.
                    if (settings.AttributesUsingCorrelatedError.Contains(att_i))
                    {
                        for (int k = 0; k < this.AttributeModel.GetAttributeLevelCount(att_i); k++)
                        {
                            var error = qrand.DrawNormal();
                            for(int l=0; l<iOptionCount; l++)
                            {
                                otherutilities[iAttPos][l] = error * adAttributeErrorMultipliers[l];
                            }
                            iAttPos++;
                        }
                    }
                    else
                    {
                        for (int k = 0; k < this.AttributeModel.GetAttributeLevelCount(att_i); k++)
                        {
                            for (int l = 0; l < iOptionCount; l++)
                            {
                                otherutilities[iAttPos][l] = qrand.DrawNormal() * adAttributeErrorMultipliers[l];
                            }
                            iAttPos++;
                        }
                    }
                }

                // The none parameter is the last row, and it gets error only in the none product's
                // column.
                if(this.bNoneOption)
                {
                    otherutilities[iParameterCount - 1][iOptionCount - 1] = qrand.DrawNormal() * adAttributeErrorMultipliers[iOptionCount - 1];
                }

                // option_iteration[i] becomes the mask row of product i dotted with the error
                // column of product i, so a product receives draws only from parameters it has.
                // The buffer is reused across iterations.
                DiagonalProduct(aadInterpolatedErrorMask, otherutilities, ref option_iteration);
                // Product error is Gumbel noise scaled by the multiplier, drawn from the same
                // generator that feeds the normal sampler.
                if (settings.ApplyProductError && settings.ProductErrorMultiplier != 0)
                {
                    for (int i = 0; i < iOptionCount; i++)
                    {
                        option_iteration[i] += this.GumbelError(rand) * settings.ProductErrorMultiplier;
                    }
                }

                for (int i = 0; i < iOptionCount; i++)
                {
                    oldshares[i] += option_iteration[i];
                }

                // External effects see the perturbed utilities of this draw, not the base
                // utilities.
                this.externaleffects.ApplyIndividualAdjustment(id, ref oldshares);

                // With multistore on, the adjusted values are summed as they are, with no tie
                // averaging or first-choice step.
                if(!this.scenariosettings.ExternalEffectsSettings.UseMultistore)
                {
                    // Identical products get the average of their perturbed utilities, so they tie
                    // and split the draw.
                    foreach (var dupset in duplicateoptions)
                    {
                        double funnyaverage = oldshares.Where((s, i) => dupset.Contains(i)).Average();
                        foreach (var p in dupset)
                        {
                            oldshares[p] = funnyaverage;
                        }
                    }

                    // Products within 0.00001 of the max share the draw equally, so every draw
                    // sums to 1.
                    double smax = oldshares.Max();
                    // For utilities 2.0, 2.0 and 1.0 the count is 2, and the draw becomes 0.5, 0.5
                    // and 0.
                    int count = oldshares.Count(s => s.AlmostEquals(smax, 0.00001));
                    for (int i = 0; i < oldshares.Length; i++)
                    {
                        oldshares[i] = oldshares[i].AlmostEquals(smax, 0.00001) ? 1.0 / count : 0;
                    }
                }
                for (int i = 0; i < iOptionCount; i++)
                {
                    overallshares[i] += oldshares[i];
                }
            }

            // Dividing by the draw count turns the sums into averages. In first-choice mode each
            // result lies in 0..1, and the results sum to 1.
            for (int i = 0; i < iOptionCount; i++)
            {
                shares[i] = overallshares[i] / iIterationsPerResp;
            }

            System.Diagnostics.Trace.WriteLine("RFC end share prediction for " + id + "=>" + shares.FormatString());
        }

        /// <summary>
        /// Inverse-CDF draw of a standard Gumbel variable from one uniform value, shifted by a
        /// fixed constant.
        /// </summary>
        private double GumbelError(IRandomNumberGenerator rand)
        {
            return -Math.Log(-Math.Log(rand.NextDouble(1d))) - 0.57756;
        }

        /// <summary>
        /// Applies aggregate external effects to each bucket, then records the iteration count and
        /// multipliers. A single shared multiplier is reported as a number; differing ones are
        /// reported as a semicolon list with three decimals.
        /// </summary>
        public void FinalProcessing(ref SimulationShareInfo[] buckets, ref Dictionary<string, object> summaryinfo)
        {
            for (int i = 0; i < buckets.Length; i++)
            {
                externaleffects.ApplyAggregateAdjustment(ref buckets[i]);
            }

            summaryinfo["Iterations Per Respondent"] = this.iIterationsPerResp;
            if(this.adAttributeErrorMultipliers.Distinct().Count()==1)
            {
                summaryinfo["Attribute Variability Multiplier"] = this.adAttributeErrorMultipliers.First();
            }
            else
            {
                summaryinfo["Attribute Variability Multipliers"] = string.Join("; ",this.adAttributeErrorMultipliers.Select(d=>d.ToString("F3")));
            }
            if(this.settings.ApplyProductError)
            {
                summaryinfo["Product Variability Multiplier"] = this.settings.ProductErrorMultiplier;
            }
        }

        /// <summary>
        /// Each product's multiplier rises with the log of the effective product count and falls
        /// with the square root of that product's active attribute count, with fixed corrections
        /// for 2 to 6 products. With 2 products and 4 active attributes, (0.348168 × ln 2 +
        /// 0.93487) / 2 = 0.5881, and multiplying by 0.9759 gives 0.5739.
        /// </summary>
        private void AutoCalibrateAttributeMultiplier()
        {
            if (this.settings.AttributesUsingCorrelatedError == null)
            {
                this.settings.AttributesUsingCorrelatedError = Enumerable.Range(0, this.AttributeModel.AttributeCount).ToArray(); //all
            }

            // CountActiveAttributes throws when only some products have no active attribute.
            var activeattributes = this.CountActiveAttributes();
            var activeproducts = this.CountActiveProducts();

            this.adAttributeErrorMultipliers = new double[this.iOptionCount];
            for(int i=0; i<this.iOptionCount; i++)
            {
                double calib = (0.348168 * Math.Log(activeproducts) + .93487)/Math.Sqrt(activeattributes[i]);
                if (activeproducts==2)
                {
                    calib = calib * 0.9759;
                }
                else if(activeproducts == 3)
                {
                    calib = calib * 0.9619;
                }
                else if (activeproducts == 4)
                {
                    calib = calib * 0.9844;
                }
                else if (activeproducts == 5)
                {
                    calib = calib * .978;
                }
                else if (activeproducts == 6)
                {
                    calib = calib * 0.9915;
                }
                this.adAttributeErrorMultipliers[i] = calib;
            }

        }

        /// <summary>
        /// Counts, per product, the attributes that apply to it, weighted by how much they vary
        /// across the non-none products. Absent attributes and NA values add nothing, and the none
        /// product gets 1.
        /// </summary>
        private double[] CountActiveAttributes()
        {
            var counts = new double[this.iOptionCount];
            int opts = this.iOptionCount - (this.bNoneOption ? 1 : 0);
            var attrs = new double[this.AttributeModel.AttributeCount];
            attrs.Initialize(1);
            // With one or no non-none product every attribute keeps weight 1. Otherwise the weight
            // is the attribute's range over products, capped at 1.
            if (opts > 1)
            {
                var min = new double[this.AttributeModel.AttributeCount];
                var max = new double[this.AttributeModel.AttributeCount];
                min.Initialize(Int32.MaxValue);
                max.Initialize(Int32.MinValue);

                //when supporting alternative specific designs, the none option will throw this off
                //since the none option always has excluded levels
                for (int i = 0; i < opts; i++)
                {
                    var values = this.options[i];
                    for (int j = 0; j < this.AttributeModel.AttributeCount; j++)
                    {
                        min[j] = Math.Min(min[j], values[j]);
                        max[j] = Math.Max(max[j], values[j]);
                    }
                }
                for (int j = 0; j < this.AttributeModel.AttributeCount; j++)
                {
                    // A constant attribute adds 0, a range of 0.5 adds 0.5, and any range of 1 or
                    // more adds 1.
                    attrs[j] = Math.Min(max[j] - min[j], 1);
                }
            }

            for (int i = 0; i < this.iOptionCount; i++)
            {
                if (bNoneOption && i == this.iOptionCount - 1)
                {
                    counts[i] = 1;
                }
                else
                {
                    for (int j = 0; j < this.AttributeModel.AttributeCount; j++)
                    {
                        if(this.AttributeModel.GetAttributeCodingMethod(j) != AttributeCodingMethod.Absent && this.options[i][j] != double.Epsilon)
                        {
                            counts[i] += attrs[j];
                        }
                    }
                }
            }

            // If no non-none product has an active attribute, every count becomes 1, so
            // calibration divides by 1. If only some are zero, the method throws instead.
            bool allzero = true;
            bool anyzero = false;
            for (int i = 0; i < this.iOptionCount; i++)
            {
                if(!bNoneOption || i!=this.iOptionCount-1)
                {
                    if(counts[i]==0)
                    {
                        anyzero = true;
                    }
                    else
                    {
                        allzero = false;
                    }
                }
            }
            if (allzero)
            {
                counts.Initialize(1);
            }
            else if (anyzero)
            {
                throw new Exception("At least one product has no active attributes.");
            }

            return counts;
        }

        /// <summary>
        /// Pairs a product index with its summed distance so products can be ordered.
        /// </summary>
        class ProductSimilarity
        {
            public int Index { get; set; }
            public double Similarity { get; set; }
        }

        /// <summary>
        /// Estimates how many distinct products there are, counting partial differences. Products
        /// are ordered from the largest summed absolute difference to all others. The first product
        /// counts 1 and the none option 1 more. Each later product adds its smallest distance to
        /// those before it, capped at 1. If A and B are identical and C differs by at least 1, C
        /// comes first, A adds 1 and B adds 0, so n is 2. The result is never below 2.
        /// </summary>
        private double CountActiveProducts()
        {
            int opts = this.iOptionCount - (this.bNoneOption ? 1 : 0);
            var squaredifsums = new double[opts];
            for (int i = 0; i < opts; i++)
            {
                double sumsqr = 0;
                for (int j = 0; j < opts; j++)
                {
                    if (j != i)
                    {
                        for (int k = 0; k < this.AttributeModel.AttributeCount; k++)
                        {
                            sumsqr += Math.Abs(options[i][k] - options[j][k]);
                        }
                    }
                }
                squaredifsums[i] = sumsqr;
            }

            var order = squaredifsums.Select((d, i) => new ProductSimilarity() { Index = i, Similarity = d }).OrderByDescending(p => p.Similarity).ToArray();

            double n = 0;
            if(bNoneOption)
            {
                ++n;
            }
            ++n;
            for (int i = 1; i < opts; i++)
            {
                var opt = options[order[i].Index];
                double mindist = 1;
                for (int j = 0; j < i; j++)
                {
                    var opt2 = options[order[j].Index];
                    double dist = 0;
                    for (int k = 0; k < opt.Length; k++)
                    {
                        dist += Math.Abs(opt[k] - opt2[k]);
                    }
                    mindist = Math.Min(mindist, dist);
                }
                n += mindist;
            }

            return Math.Max(n, 2);
        }

        /// <summary>
        /// Computes only the diagonal of mtrxA × mtrxB: entry i is row i of mtrxA times column i of
        /// mtrxB, which needs both shape checks. mtrxOut is reused when its length already fits.
        /// </summary>
        private static void DiagonalProduct(double[][] mtrxA, double[][] mtrxB, ref double[] mtrxOut)
        {
            if (mtrxA.ColumnCount() != mtrxB.RowCount())
            {
                throw new Exception("The dimensions of the matrices are not compatible");
            }
            if (mtrxA.RowCount() != mtrxB.ColumnCount())
            {
                throw new Exception("The dimensions of the matrices are not compatible");
            }

            int iSize = mtrxA.RowCount();
            int iCB = mtrxB.ColumnCount();
            int iCA = mtrxA.ColumnCount();

            if (mtrxOut == null || mtrxOut.Length != iSize)
            {
                mtrxOut = new double[iSize];
            }
            mtrxOut.InitializeZero();
            double sum = 0;
            double[] rowA = null;
            for (int i = 0; i < iSize; i++)
            {
                rowA = mtrxA[i];
                sum = 0;
                for (int p = 0; p < iCA; ++p)
                {
                    sum += rowA[p] * mtrxB[p][i];
                }
                mtrxOut[i] += sum;
            }
        }
    }
}
