/*
 * Turns product definitions into coded design rows and runs them against each respondent's
 * utilities to produce share results per segment. Simulate first calls SetupProducts, which fills
 * the per-thread fields. ConfigureExtrapolation then checks the products and picks an
 * extrapolation handler, and CodeProducts builds one row per product plus an optional None row.
 * For every respondent, the coded rows are multiplied by the utilities and the handler adds
 * utility for categorical values outside the level range. The method then converts the totals to
 * shares, which are summed into weighted buckets per segment. The helpers read only the
 * thread-static fields, so SetupProducts must run first on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Application;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Simulates preferences for coded products from individual or aggregate utilities
    /// </summary>
    internal partial class Simulator
    {
        /// <summary>
        /// Simulate overwrites these fields on every call, so the helpers below only see the inputs
        /// of the most recent call on the same thread.
        /// </summary>
        [ThreadStatic]
        private static double[][] Products = null;
        /// <summary>
        /// Attribute model built from the scenario's attributes and the utilities; every helper
        /// reads attribute counts, coding methods and level values from it.
        /// </summary>
        [ThreadStatic]
        private static BRASATEC.Data.Conjoint.IAttributeModel AttributeInfo = null;
        /// <summary>
        /// True only when the scenario asks for None and the exercise has a None parameter; it adds
        /// a trailing None column to each coded row and a None row after the products.
        /// </summary>
        [ThreadStatic]
        private static bool NoneOption = false;
        /// <summary>
        /// Length of each coded row as counted by the model, including the None column when
        /// NoneOption is set; the None row is built with this length.
        /// </summary>
        [ThreadStatic]
        private static int VariableCount = 0;

        /// <summary>
        /// Cache from an (attribute, level) pair to its position in the utility vector;
        /// ConfigureExtrapolation recreates it for each simulation because the layout depends on
        /// the attribute model.
        /// </summary>
        [ThreadStatic]
        private static MultikeyDictionary<int, int> dicAttLevIndices = null;

        /// <summary>
        /// Adds extrapolated utility into the product utilities computed for one respondent; xbeta
        /// holds one entry per coded row.
        /// </summary>
        private delegate void ExtrapolationHandler(double[] utilities, ref double[] xbeta);

        /// <summary>
        /// ConfigureExtrapolation sets this to HandleExtrapolatedValues or to a no-op, so the
        /// respondent loop in Simulate can call it without testing for extrapolation each time.
        /// </summary>
        [ThreadStatic]
        private static ExtrapolationHandler AdjustForExtrapolation = null;

        /// <summary>
        /// Checks the products before coding and chooses the extrapolation handler; it must run
        /// after Products and AttributeInfo are set. It throws when a categorical value outside the
        /// level range falls on an attribute used in an active interaction, or when a piecewise
        /// value cannot be coded; Simulate returns either as a failed output.
        /// </summary>
        private static void ConfigureExtrapolation()
        {
            //Initialize hash table
            dicAttLevIndices = new MultikeyDictionary<int, int>(2);

            //Collect the attributes that are part of an interaction
            List<int> lstAboveUtilityExtrapolation = new List<int>();

            //Identify any attribute that has an interaction
            for (int i = 0; i < AttributeInfo.InteractionCount; i++)
            {
                int iAtt1 = -1, iAtt2 = -1;
                AttributeInfo.GetInteraction(i, ref iAtt1, ref iAtt2);
                // Interactions with an excluded attribute are skipped, matching the interaction
                // columns CodeProducts builds.
                if (AttributeInfo.GetAttributeCodingMethod(iAtt1) != AttributeCodingMethod.ExcludeFromModel &&
                    AttributeInfo.GetAttributeCodingMethod(iAtt2) != AttributeCodingMethod.ExcludeFromModel)
                {
                    // Both attributes are collected, so extrapolation on either side of an active
                    // interaction is rejected below.
                    lstAboveUtilityExtrapolation.AddRange(iAtt1, iAtt2);
                }
            }

            //Identify any extrapolated utility values
            bool bExtrapolationDetected = false;
            // A cell equal to double.Epsilon is treated as not set throughout this class: it is
            // never checked for extrapolation and is coded as zeros.
            for (int p = 0; p < Products.Length; p++)
            {
                for (int i = 0; i < AttributeInfo.AttributeCount; i++)
                {
                    if (AttributeInfo.GetAttributeCodingMethod(i) == AttributeCodingMethod.Categorical)
                    {
                        if (Products[p][i] != double.Epsilon && LevelValues.IsExtrapolatedValue(Products[p][i], AttributeInfo.GetAttributeLevelValues(i, false)))
                        {
                            //Extrapolation is not allowed for attributes that are part of an interaction
                            if (lstAboveUtilityExtrapolation.Contains(i))
                            {
                                throw new Exception("Extrapolation for attributes with interactions is not permitted.");
                            }

                            // The loops keep going after a detection, so every product is still
                            // checked against the interaction rule and the piecewise coding.
                            bExtrapolationDetected = true;
                        }
                    }
                    else if (AttributeInfo.GetAttributeCodingMethod(i) == AttributeCodingMethod.Piecewise && Products[p][i] != double.Epsilon)
                    {
                        // An exception is thrown here if the product cannot be properly coded
                        PiecewiseCoding.Code(AttributeInfo.GetAttributeLevelValues(i, false), Products[p][i], true);
                    }

                }
            }

            //Apply the extrapolation function
            if (bExtrapolationDetected)
                AdjustForExtrapolation = new ExtrapolationHandler(HandleExtrapolatedValues);
            else
                AdjustForExtrapolation = (double[] u, ref double[] x) => { };
        }

        /// <summary>
        /// Adds to each product's utility a straight-line extension of the attribute's utilities
        /// beyond its end levels. The formulas treat level codes as one-based, so a code under 1
        /// lies below the first level and any other extrapolated code lies above the last. Rows
        /// past Products.Length, such as the None row, are left unchanged.
        /// </summary>
        private static void HandleExtrapolatedValues(double[] utilities, ref double[] xbeta)
        {
            for (int iProduct = 0; iProduct < Products.Length; iProduct++)
            {
                for (int iAtt = 0; iAtt < AttributeInfo.AttributeCount; iAtt++)
                {
                    if (AttributeInfo.GetAttributeCodingMethod(iAtt) == AttributeCodingMethod.Categorical && Products[iProduct][iAtt] != double.Epsilon &&
                        LevelValues.IsExtrapolatedValue(Products[iProduct][iAtt], AttributeInfo.GetAttributeLevelValues(iAtt, false)))
                    {
                        double dLevelCode = LevelValues.ToLevelCode(Products[iProduct][iAtt], AttributeInfo.GetAttributeLevelValues(iAtt, false));
                        // Below the range the line runs through the first two levels: with
                        // utilities 1 and 3 and a code of 0.5, the added value is (3 - 1) * (0.5 -
                        // 1) + 1 = 0.
                        if (dLevelCode < 1)
                        {
                            double dBelowUtility = utilities[FindUtilityIndex(iAtt, 0)];
                            double dNextUtility = utilities[FindUtilityIndex(iAtt, 1)];
                            xbeta[iProduct] += (dNextUtility - dBelowUtility) * (dLevelCode - 1) + dBelowUtility;
                        }
                        else
                        {
                            // Above the range the line runs through the last two levels: with four
                            // levels, utilities 1 and 2 for the third and fourth, and a code of
                            // 4.5, the added value is (2 - 1) * (4.5 - 4) + 2 = 2.5.
                            int iLevelCount = AttributeInfo.GetAttributeLevelCount(iAtt);
                            double dAboveUtility = utilities[FindUtilityIndex(iAtt, iLevelCount - 1)];
                            double dPreviousUtility = utilities[FindUtilityIndex(iAtt, iLevelCount - 2)];
                            xbeta[iProduct] += (dAboveUtility - dPreviousUtility) * (dLevelCode - iLevelCount) + dAboveUtility;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps an attribute and zero-based level to a utility index by adding up the parameters of
        /// earlier attributes: the level count for categorical and piecewise, one for linear, log
        /// and must-have, none for excluded. This follows the main-effect order of CodeProducts,
        /// whose interaction and None columns come after all main effects. Example: categorical
        /// with 3 levels, linear, categorical with 4 levels; attribute 2, level 1 maps to 3 + 1 + 1
        /// = 5.
        /// </summary>
        private static int FindUtilityIndex(int att, int lev)
        {
            int[] key = new int[] { att, lev };

            //Search for key
            if (dicAttLevIndices.Keys.Contains(key) == false)
            {
                //Find initial attribute offset
                int iOffset = 0;
                for (int i = 0; i < att; i++)
                {
                    switch (AttributeInfo.GetAttributeCodingMethod(i))
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                            //Effect and partworth coding types
                            iOffset += AttributeInfo.GetAttributeLevelCount(i);
                            break;
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                            iOffset += 1;
                            break;
                    }
                }

                dicAttLevIndices[key] = iOffset + lev;
            }

            return dicAttLevIndices[key];
        }

        /// <summary>
        /// Builds the design matrix: one row per product with main-effect columns in attribute
        /// order, then interaction columns, then a None column. An all-zero None row whose last
        /// column is 1 comes last. The column order must line up with the utility vector that
        /// Simulate multiplies each row by.
        /// </summary>
        private static double[][] CodeProducts()
        {
            List<double[]> lstReturn = new List<double[]>();

            for (int p = 0; p < Products.Length; p++)
            {
                double[] adRow = Products[p];
                List<double> lstData = new List<double>();
                for (int a = 0; a < AttributeInfo.AttributeCount; a++)
                {
                    switch (AttributeInfo.GetAttributeCodingMethod(a))
                    {
                        case AttributeCodingMethod.ExcludeFromModel:
                            break;

                        // Categorical values become a full dummy vector over the levels through
                        // their level code; an unset value adds one zero per level so later
                        // columns stay aligned.
                        case AttributeCodingMethod.Categorical:
                            if (adRow[a] != double.Epsilon)
                            {
                                double dLCode = LevelValues.ToLevelCode(adRow[a], AttributeInfo.GetAttributeLevelValues(a, false));
                                lstData.AddRange(VariableCoder.DummyFull(AttributeInfo.GetAttributeLevelCount(a), dLCode, false));
                            }
                            else
                            {
                                lstData.AddRange(new double[AttributeInfo.GetAttributeLevelCount(a)]);
                            }
                            break;

                        case AttributeCodingMethod.Piecewise:
                            if (adRow[a] != double.Epsilon)
                            {
                                lstData.AddRange(PiecewiseCoding.Code(AttributeInfo.GetAttributeLevelValues(a, false), adRow[a], false));
                            }
                            else
                            {
                                lstData.AddRange(new double[AttributeInfo.GetAttributeLevelCount(a)]);
                            }
                            break;

                        case AttributeCodingMethod.Linear:
                            if (adRow[a] != double.Epsilon)
                            {
                                // Linear values are centered on the mean of the level values: with
                                // levels 10, 20 and 30, a value of 25 codes to 25 - 20 = 5.
                                lstData.Add(adRow[a] - AttributeInfo.GetAttributeLevelValues(a, false).Average());
                            }
                            else
                            {
                                lstData.Add(0);
                            }
                            break;

                        case AttributeCodingMethod.Log:
                            if (adRow[a] != double.Epsilon)
                            {
                                // Log values are centered the same way on the log scale, so a
                                // value equal to the geometric mean of the levels codes to 0.
                                lstData.Add(Math.Log(adRow[a]) - AttributeInfo.GetAttributeLevelValues(a, false).Select(d => Math.Log(d)).Average());
                            }
                            else
                            {
                                lstData.Add(0);
                            }
                            break;

                        case AttributeCodingMethod.MustHave:
                            if (adRow[a] != double.Epsilon)
                            {
                                lstData.Add(adRow[a]);
                            }
                            else
                            {
                                lstData.Add(0);
                            }
                            break;

                        // An unknown coding method throws, and Simulate reports the message as a
                        // failed output.
                        default:
                            throw new Exception("Unknown attribute coding method");
                    }
                }

                //Add interactions, if any
                for (int iInteraction = 0; iInteraction < AttributeInfo.InteractionCount; iInteraction++)
                {
                    int iAtt1 = -1, iAtt2 = -1;
                    AttributeInfo.GetInteraction(iInteraction, ref iAtt1, ref iAtt2);

                    //Make sure NEITHER of the interacting attributes is excluded
                    if (AttributeInfo.GetAttributeCodingMethod(iAtt1) != AttributeCodingMethod.ExcludeFromModel &&
                        AttributeInfo.GetAttributeCodingMethod(iAtt2) != AttributeCodingMethod.ExcludeFromModel)
                    {
                        //First attribute in the interaction
                        List<double> lstInt1 = new List<double>();
                        switch (AttributeInfo.GetAttributeCodingMethod(iAtt1))
                        {
                            case AttributeCodingMethod.Categorical:
                                if (adRow[iAtt1] != double.Epsilon)
                                {
                                    double dLNum = LevelValues.ToLevelCode(adRow[iAtt1], AttributeInfo.GetAttributeLevelValues(iAtt1, false));
                                    lstInt1.AddRange(VariableCoder.DummyFull(AttributeInfo.GetAttributeLevelCount(iAtt1), dLNum, false));
                                }
                                else
                                {
                                    lstInt1.AddRange(new double[AttributeInfo.GetAttributeLevelCount(iAtt1)]);
                                }
                                break;

                            // Piecewise attributes cannot take part in interactions; Simulate
                            // catches this exception and returns a failed output.
                            case AttributeCodingMethod.Piecewise:
                                //Interactions are not allowed with piecewise
                                throw new NotSupportedException();

                            case AttributeCodingMethod.Linear:
                                if (adRow[iAtt1] != double.Epsilon)
                                {
                                    lstInt1.Add(adRow[iAtt1] - AttributeInfo.GetAttributeLevelValues(iAtt1, false).Average());
                                }
                                else
                                {
                                    lstInt1.Add(0);
                                }
                                break;

                            case AttributeCodingMethod.Log:
                                if (adRow[iAtt1] != double.Epsilon)
                                {
                                    lstInt1.Add(Math.Log(adRow[iAtt1]) - AttributeInfo.GetAttributeLevelValues(iAtt1, false).Select(d => Math.Log(d)).Average());
                                }
                                else
                                {
                                    lstInt1.Add(0);
                                }
                                break;

                            case AttributeCodingMethod.MustHave:
                                if (adRow[iAtt1] != double.Epsilon)
                                {
                                    lstInt1.Add(adRow[iAtt1]);
                                }
                                else
                                {
                                    lstInt1.Add(0);
                                }
                                break;

                            // Excluded attributes cannot reach this point because of the check
                            // above; any other method adds no columns for this side.
                            default:
                                break;
                        }

                        //Second attribute in the interaction
                        List<double> lstInt2 = new List<double>();
                        switch (AttributeInfo.GetAttributeCodingMethod(iAtt2))
                        {
                            case AttributeCodingMethod.Categorical:
                                if (adRow[iAtt2] != double.Epsilon)
                                {
                                    double dLNum = LevelValues.ToLevelCode(adRow[iAtt2], AttributeInfo.GetAttributeLevelValues(iAtt2, false));
                                    lstInt2.AddRange(VariableCoder.DummyFull(AttributeInfo.GetAttributeLevelCount(iAtt2), dLNum, false));
                                }
                                else
                                {
                                    lstInt2.AddRange(new double[AttributeInfo.GetAttributeLevelCount(iAtt2)]);
                                }
                                break;

                            case AttributeCodingMethod.Piecewise:
                                //Interactions are not allowed with piecewise
                                throw new NotSupportedException();

                            case AttributeCodingMethod.Linear:
                                if (adRow[iAtt2] != double.Epsilon)
                                {
                                    lstInt2.Add(adRow[iAtt2] - AttributeInfo.GetAttributeLevelValues(iAtt2, false).Average());
                                }
                                else
                                {
                                    lstInt2.Add(0);
                                }
                                break;

                            case AttributeCodingMethod.Log:
                                if (adRow[iAtt2] != double.Epsilon)
                                {
                                    lstInt2.Add(Math.Log(adRow[iAtt2]) - AttributeInfo.GetAttributeLevelValues(iAtt2, false).Select(d => Math.Log(d)).Average());
                                }
                                else
                                {
                                    lstInt2.Add(0);
                                }
                                break;

                            case AttributeCodingMethod.MustHave:
                                if (adRow[iAtt2] != double.Epsilon)
                                {
                                    lstInt2.Add(adRow[iAtt2]);
                                }
                                else
                                {
                                    lstInt2.Add(0);
                                }
                                break;

                            default:
                                break;
                        }

                        // Each active interaction adds the products of the two codings, first
                        // attribute outer and second inner: a two-level categorical coded [0, 1]
                        // with a linear value coded 5 adds the columns 0 and 5.
                        for (int i = 0; i < lstInt1.Count; i++)
                        {
                            for (int j = 0; j < lstInt2.Count; j++)
                            {
                                lstData.Add(lstInt1[i] * lstInt2[j]);
                            }
                        }
                    }
                }

                // Real products get 0 in the None column, so the None utility enters only through
                // the None row.
                if (NoneOption == true)
                {
                    lstData.Add(0); // Add a zero utility for the "None" coded product
                }

                lstReturn.Add(lstData.ToArray());
            }

            //None is added as the last product
            if (NoneOption == true)
            {
                // The None row has a single 1 in its last column, so its coded utility is just the
                // last utility value.
                double[] adLast = new double[VariableCount];
                adLast[adLast.Length - 1] = 1;
                lstReturn.Add(adLast);
            }

            return lstReturn.ToArray();
        }

        /// <summary>
        /// Sets the fields for one simulation and codes the products. The None row and column are
        /// added only when the scenario includes None and the utilities hold a None parameter.
        /// </summary>
        private static double[][] SetupProducts(double[][] products, BRASATEC.Data.Conjoint.IAttributeInfo attributes, IUtilityDataProvider utilities, bool includenone, IConjointExerciseInfo exercise)
        {
            // The fields are set in this order because ConfigureExtrapolation and CodeProducts
            // read all of them; conditional prices are applied to the products before any checking
            // or coding.
            Products = ApplyConditionalPrices(products, exercise);
            AttributeInfo = ToAttributeModel(attributes, utilities);
            NoneOption = includenone && exercise.NoneParameter;
            VariableCount = AttributeInfo.GetCodedParameterCount(VariableCodingMethod.PartWorth, true, NoneOption);

            //Setup extrapolation prior to coding products
            ConfigureExtrapolation();

            //Code products for all attributes
            return CodeProducts();
        }

        /// <summary>
        /// Simulates preferences for products based on prior utilities
        /// </summary>
        /// <param name="products">Array of products where each product contains its level values</param>
        /// <param name="utilities">Structure containing the utilities to use for preference simulation</param>
        /// <param name="attributes">Attribute information used when the simulation was originally generated</param>
        /// <param name="includenone">Whether the scenario includes the none option</param>
        /// <param name="exponent">Attribute exponent to use in the simulation</param>
        /// <param name="method">The simulation method that turns each respondent's product utilities into shares</param>
        /// <param name="exercise">The exercise; its None flag tells whether the utilities hold a None parameter</param>
        public static SimulatorOutput Simulate(double[][] products, IIndividualUtilities utilities, BRASATEC.Data.Conjoint.IAttributeInfo attributes, bool includenone, double exponent,
            ISimulationMethod method, IConjointExerciseInfo exercise, ISegmentationProvider segments = null, IRespondentWeightingProvider weighting = null,
            bool saveindividualresults = false, INettedShareInfo netshareinfo = null, IProgressMeter progress = null)
        {
            // Any exception other than cancellation, including those from the coding and
            // extrapolation checks, becomes a failed SimulatorOutput carrying the exception's
            // message.
            try
            {
                double[][] adCoded = SetupProducts(products, attributes, utilities, includenone, exercise);

                // Missing providers fall back to a single segment and the default weighting.
                segments = segments ?? new SingleSegmentProvider();
                weighting = weighting ?? new DefaultRespondentWeightingProvider();
                string[] segmentlabels = segments.SegmentLabels.ToArray();
                // Each segment label gets one bucket, sized to the number of coded rows so that
                // the None row's share is kept too.
                SimulationShareInfo[] buckets = segmentlabels.Select(l => SimulationShareInfo.Create(adCoded.Length, netshareinfo)).ToArray();
                SimulatorOutput output = SimulatorOutput.Create();

                //Iterate through utilities to sum utilities
                int iRows = utilities.RespondentCount;
                // The method receives both the raw products and the coded rows before the first
                // respondent is processed.
                method.Initialize(Products, adCoded, iRows, exponent, saveindividualresults);
                for (int r = 0; r < iRows; r++)
                {
                    // Cancellation is checked once per respondent and rethrown past the general
                    // catch, so callers see an exception rather than a failed result.
                    if (progress != null && progress.CheckForCancel())
                    {
                        throw new OperationCanceledException("The simulation was canceled.");
                    }

                    UtilityRecord utilcase = utilities.GetRespondent(r);
                    double[] adUtilities = TrimNoneParameter(utilcase.Utilities, exercise);
                    // Holds one utility per coded row: the product rows first, then the None row
                    // when present.
                    double[] xBeta = MatrixMath.Multiply(adCoded, adUtilities);
                
                    //Complete adjustment for extrapolation
                    AdjustForExtrapolation(adUtilities, ref xBeta);

                    //The method applies the exponent and turns the utilities into shares
                    double weight = 1;
                    // The weight stays 1 unless the provider sets it.
                    weighting.GetWeight(utilcase.ID, ref weight);
                    // After this call xBeta holds the respondent's shares, and these are what the
                    // buckets and the individual results store.
                    method.AdjustShares(utilcase.ID, weight, ref xBeta);

                    // Membership is indexed like segmentlabels, so a respondent can count in
                    // several segments or in none.
                    bool[] membership = segments.GetRespSegments(utilcase.ID);
                    for (int s = 0; s < buckets.Length; s++)
                    {
                        if (membership[s])
                        {
                            buckets[s].Add(xBeta, weight);
                        }
                    }

                    if (saveindividualresults)
                    {
                        output.AddIndividual(r, utilcase.ID, membership, xBeta);
                    }
                }

                return Finish(output, method, segmentlabels, buckets);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return SimulatorOutput.Fail(ex.Message);
            }
        }
    }
}
