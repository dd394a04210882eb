/*
 * Builds a formula-driven product simulator workbook from a run of individual conjoint utilities,
 * writing through an ISimulatorReportGrid. The two public entry points load the exercise and
 * utility run, reject any run that is not individual, and choose the exponent and the attribute
 * list handed on as the correlated-error attributes. They then call CreateAsync, which adds five
 * sheets in a fixed order (Front Page, Respondent Data, FiltersWeights, Product Coding, Share
 * Calculation) and finally returns to Front Page to write the results. Later sheets refer to
 * earlier ones by zero-based row and column positions worked out while writing, so each sheet's
 * layout and the order of writes must stay in step with the references built elsewhere. ToCellRef
 * and GetExcelColumnName turn those positions into A1-style references.
 */
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Weighting;
using BRASATEC.Data.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static BRASATEC.Analysis.EffectsCodingHelpers;

namespace BRASATEC.Analysis.Simulation.Conjoint.ExcelSimulator
{
    /// <summary>
    /// Writes the spreadsheet product simulator of a utility run: a front page where products are
    /// entered, the respondents' utilities, filters and weights, the coding of the products, and
    /// the share calculation in worksheet formulas.
    /// </summary>
    public static class ExcelSimulatorWriter
    {
        /// <summary>
        /// Creates the spreadsheet product simulator.
        /// </summary>
        /// <param name="report">The report grid the simulator's sheets are written to.</param>
        /// <param name="project">The Conjoint project</param>
        /// <param name="exercise">The Conjoint exercise to create the spreadsheet for.</param>
        /// <param name="utilityrun">The utility run to use for creating the simulator. Must hold individual utilities.</param>
        /// <param name="method">The simulation method to use.</param>
        /// <param name="maxproducts">The maximum number of products the simulator will support.</param>
        /// <param name="segmentvariables">The list of segmentation variables, or null to omit segmentation capabilities.</param>
        /// <param name="weightingvariable">The weighting variable to use to weight respondents, or null to use no weights.</param>
        /// <param name="locale">The culture of the weights, the segment values and the formulas' list separator.</param>
        public static async Task CreateBlankAsync(ISimulatorReportGrid report, IConjointProject project, string exercise, string utilityrun, SimulationMethod method, int maxproducts,
            List<string> segmentvariables, string weightingvariable, bool includeexponent, CultureInfo locale)
        {
            // get attribute and utility info
            var exerciseinfo = await project.GetExercise(exercise, CancellationToken.None).ConfigureAwait(false);
            // The run is disposed when this block ends, after the awaited CreateAsync has read
            // every respondent's utilities from it.
            using (var utilities = await exerciseinfo.UtilityManager.GetRunAsync(utilityrun).ConfigureAwait(false))
            {
                // Only individual utilities give one row of coefficients per respondent, which the
                // sheets need; any other type throws below.
                if (utilities.UtilityType == UtilityType.Individual)
                {
                    double? exponent = null;
                    // When requested, the exponent starts at 1. CreateAsync writes the Exponent
                    // row only for randomized first choice and share of preference, so other
                    // methods ignore this value.
                    if (includeexponent) exponent = 1;

                    // Every non-price attribute index goes into the list passed as
                    // attswithcorrelatederror. Under randomized first choice, any attribute
                    // missing from that list is flagged true in the Product Coding sheet's fifth
                    // column.
                    var validatts = new List<int>();
                    for (int i = 0; i < exerciseinfo.AttributeInfo.AttributeCount; i++)
                    {
                        if (!exerciseinfo.AttributeInfo.GetAttributeIsPrice(i))
                            validatts.Add(i);
                    }

                    // optionvalues is null here, so each product column on the Front Page starts
                    // at every attribute's first level value.
                    await CreateAsync(report, project, exerciseinfo, utilities, method, maxproducts, null,
                        segmentvariables, weightingvariable, exponent, validatts.ToArray(), locale).ConfigureAwait(false);
                }
                else
                    throw new Exception("This export can't handle this type of utilities");
            }
        }

        /// <summary>
        /// Creates the spreadsheet product simulator from a scenario.
        /// </summary>
        /// <param name="report">The report grid the simulator's sheets are written to.</param>
        /// <param name="project">The Conjoint project</param>
        /// <param name="exercise">The Conjoint exercise to create the spreadsheet for.</param>
        /// <param name="utilityrun">The utility run to use for creating the simulator. Must hold individual utilities.</param>
        /// <param name="scenario">The scenario.</param>
        /// <param name="segmentvariables">The list of segmentation variables, or null to omit segmentation capabilities.</param>
        /// <param name="weightingvariable">The weighting variable to use to weight respondents, or null to use no weights.</param>
        /// <param name="locale">The culture of the option values, the weights, the segment values and the formulas' list separator.</param>
        public static async Task CreateFromScenarioAsync(ISimulatorReportGrid report, IConjointProject project, string exercise, string utilityrun, IConjointScenario scenario,
            List<string> segmentvariables, string weightingvariable, CultureInfo locale)
        {
            // get attribute and utility info
            var exerciseinfo = await project.GetExercise(exercise, CancellationToken.None).ConfigureAwait(false);
            using (var utilities = await exerciseinfo.UtilityManager.GetRunAsync(utilityrun).ConfigureAwait(false))
            {
                if (utilities.UtilityType == UtilityType.Individual)
                {
                    // Builds one row per scenario option and one value per attribute, parsed with
                    // the given locale; a range is replaced by its default. CreateAsync reads
                    // these as optionvalues[product][attribute] by merged-model attribute index,
                    // so their order must match the model.
                    double[][] optionvalues = scenario.Options.Select(s => s.ToOptionValues(exerciseinfo, locale, true).Select(v =>
                    {
                        return v.IsRange ? v.Default.Value : v.Value.Value;
                    }).AsArray()).AsArray();

                    double? exponent = new double?();
                    // Only RFC and share of preference (logit) use an exponent; other methods leave
                    // it null.
                    if (scenario.Settings.SimulationMethod == SimulationMethod.RandomizedFirstChoice ||
                        scenario.Settings.SimulationMethod == SimulationMethod.ShareOfPreference)
                        exponent = scenario.Settings.Exponent;

                    var validatts = new List<int>();
                    // An explicit RFC attribute list wins. Otherwise, for every other method or
                    // when that list is null, all non-price attributes are used, as in
                    // CreateBlankAsync.
                    if (scenario.Settings.SimulationMethod == SimulationMethod.RandomizedFirstChoice &&
                        scenario.Settings.RFCSettings.AttributesUsingCorrelatedError != null)
                        validatts.AddRange(scenario.Settings.RFCSettings.AttributesUsingCorrelatedError);
                    else
                    {
                        for (int i = 0; i < exerciseinfo.AttributeInfo.AttributeCount; i++)
                        {
                            if (!exerciseinfo.AttributeInfo.GetAttributeIsPrice(i))
                                validatts.Add(i);
                        }
                    }

                    // The scenario's option count becomes the product count, so the Front Page
                    // gets exactly one product column per option.
                    await CreateAsync(report, project, exerciseinfo, utilities,
                        scenario.Settings.SimulationMethod, scenario.Options.Count(), optionvalues,
                        segmentvariables, weightingvariable, exponent, validatts.ToArray(), locale).ConfigureAwait(false);
                }
                else
                    throw new Exception("This export can't handle this type of utilities");
            }
        }

        /// <summary>
        /// Writes the five sheets in order. Later formulas use fixed positions: the Front Page rows
        /// AttributeCount+2 and +3, the Respondent Data coefficient offset and the Share
        /// Calculation block offsets. These all depend on this exact write sequence, so any change
        /// to a sheet's layout must be matched in every reference to it.
        /// </summary>
        private static async Task CreateAsync(ISimulatorReportGrid gridwriter, IConjointProject project, IConjointExerciseInfo exercise, IConjointUtilityProvider utilities, SimulationMethod method,
            int maxproducts, double[][] optionvalues,
            List<string> segmentvariables, string weightingvariable, double? exponent, int[] attswithcorrelatederror, CultureInfo locale)
        {
            // All formulas are assembled with the locale's list separator, so they assume that
            // culture's formula syntax.
            var sep = locale.TextInfo.ListSeparator;
            // Wraps a formula so that a non-numeric input, such as a blank or text meaning N/A,
            // contributes 0. Example: with a comma separator, IfIsNumber("A1", "A1-2") gives
            // IF(NOT(ISNUMBER(A1)),0,A1-2).
            Func<string, string, string> IfIsNumber = (string value, string formula) =>
            {
                return "IF(NOT(" + "ISNUMBER(" + value + "))" + sep + "0" + sep + formula + ")";
            };

            var demo = project.DemographicProvider;
            IRespondentWeightingProvider weighting = null;
            // A null or empty weighting variable means no weight column in Respondent Data and no
            // Use Weights row on the Front Page.
            var hasweights = !string.IsNullOrEmpty(weightingvariable);
            if (hasweights)
                weighting = RespondentWeightingProvider.Create(demo, weightingvariable, locale);
            var hassegmentation = segmentvariables != null && segmentvariables.Count > 0;

            // All layout and coding below follows the merged model. Its attribute order fixes the
            // Front Page rows, the Product Coding columns and, with expandedlabels, the
            // coefficient order.
            IAttributeModel model = exercise.AttributeInfo.MergeModels(utilities.Model);

            // Front Page layout, zero-based: row 0 holds product headers from column B, row 1 the
            // include flags, rows 2 to AttributeCount+1 the attribute values, row AttributeCount+2
            // the method title and row AttributeCount+3 the Standard Error label. Results are
            // written back into column B onward of those last two rows at the end.
            gridwriter.AddTab("Front Page");
            gridwriter.NextColumn();
            // write product headers
            for (int i = 0; i < maxproducts; i++)
                gridwriter.Write("Product " + (i + 1));
            // The None option gets a header and an include flag but no attribute values; its
            // coding row is fixed further down.
            if (utilities.ContainsNoneParameter)
                gridwriter.Write("None");
            gridwriter.LineFeed();
            // write product include flags
            gridwriter.Write("Include (0/1)?");
            for (int i = 0; i < maxproducts; i++)
                gridwriter.Write(1);
            if (utilities.ContainsNoneParameter)
                gridwriter.Write(1);
            gridwriter.LineFeed();
            // write products
            for (int i = 0; i < model.AttributeCount; i++)
            {
                gridwriter.Write(model.GetAttributeLabel(i));

                for (int prod = 0; prod < maxproducts; prod++)
                {
                    // Example: option values [[1, 3], [2, 1]] put 1 and 2 in the first attribute's
                    // row and 3 and 1 in the second's.
                    if (optionvalues != null)
                        gridwriter.Write(optionvalues[prod][i]);
                    else
                        gridwriter.Write(model.GetAttributeLevelValue(i, 0, false));
                }
                gridwriter.LineFeed();
            }
            // enter method
            gridwriter.Write(method.ToReportTitle(true));
            gridwriter.LineFeed();
            // enter standard error label
            gridwriter.Write("Standard Error");

            // -1 marks an absent row. The real row numbers are kept so that FiltersWeights and
            // Share Calculation formulas can point back at these input cells.
            var segrow = -1;
            if (hassegmentation)
            {
                gridwriter.LineFeed(3);
                segrow = gridwriter.Row;
                // Column B holds the variable number, 1-based in the order of segmentvariables; 0
                // turns the filter off. The next row holds the segment value to match.
                gridwriter.Write("Segmentation Variable (enter # or 0='none'):");
                gridwriter.Write(0);
                gridwriter.LineFeed();
                gridwriter.Write("Segment to Include (enter #):");
                gridwriter.Write(0);
                gridwriter.LineFeed();
            }

            var wtrow = -1;
            if (hasweights)
            {
                // With segmentation present, the Use Weights row follows straight after the
                // segment rows; otherwise it takes the same three-row gap after Standard Error.
                if (segrow == -1) gridwriter.LineFeed(3);
                wtrow = gridwriter.Row;
                gridwriter.Write("Use Weights (0/1)?");
                gridwriter.Write(1);
            }

            var exprow = -1;
            // The exponent row exists only for RFC and share of preference. Other methods ignore
            // the exponent.
            if (exponent.HasValue && (method == SimulationMethod.RandomizedFirstChoice || method == SimulationMethod.ShareOfPreference))
            {
                if (segrow == -1 && wtrow == -1) gridwriter.LineFeed(3);
                else gridwriter.LineFeed(2);
                exprow = gridwriter.Row;
                gridwriter.Write("Exponent");
                gridwriter.Write(exponent.Value);
            }

            gridwriter.LineFeed(2);
            gridwriter.Write("To mark an attribute as not applicable (N/A), use a blank or text value.",
                foreColor: Color.Red);

            // Write respondent utilities
            gridwriter.AddTab("Respondent Data");

            // numcoefs is the width of every coefficient row. The Respondent Data coefficient
            // block and each Product Coding coefficient row must both be this wide for the
            // SUMPRODUCTs to line up.
            var expandedlabels = GetExpandedVariableLabels(model, utilities.ContainsNoneParameter);
            var numcoefs = expandedlabels.Count();
            // Respondent Data columns are: ID in A, then the weight if present, then one column
            // per segmentation variable, then the coefficients. FiltersWeights and Share
            // Calculation recompute these positions on their own.
            gridwriter.Write("ID");
            if (hasweights)
                gridwriter.Write(weightingvariable);
            if (hassegmentation)
            {
                foreach (var segvar in segmentvariables)
                    gridwriter.Write(segvar);
            }
            foreach (var label in expandedlabels)
                gridwriter.Write(label);
            gridwriter.LineFeed();
            // Respondents are read by position, so zero-based row r+1 holds the respondent at
            // ids[r]. The loop expects at least RespondentCount ids.
            var ids = (await utilities.GetRespondentIdsAsync().ConfigureAwait(false)).ToArray();
            for (int respindex = 0; respindex < utilities.RespondentCount; respindex++)
            {
                var util = await utilities.GetUtilitiesAsync(ids[respindex]).ConfigureAwait(false);
                gridwriter.Write(util.ID);
                if (hasweights)
                {
                    // The weight starts at 1.0 and is passed by ref for the provider to set.
                    double wt = 1.0;
                    weighting.GetWeight(util.ID, ref wt);
                    gridwriter.Write(wt);
                }

                if (hassegmentation)
                {
                    var respdemov = demo.GetRespondent(util.ID);
                    if (respdemov != null)
                    {
                        foreach (var segvar in segmentvariables)
                        {
                            var value = respdemov[segvar];
                            // Numeric segment values are written as numbers so that the number
                            // entered on the Front Page compares equal in the include formula.
                            if (value.IsNumber(locale))
                                gridwriter.Write(Convert.ToDouble(value,locale));
                            else
                                gridwriter.Write(value);
                        }
                    }
                    else
                    {
                        // A respondent with no demographic record gets blank segment cells, which
                        // keeps the coefficients in their columns. Such a respondent passes the
                        // segment filter only while that filter is off.
                        foreach (var segvar in segmentvariables)
                        {
                            gridwriter.NextColumn();
                        }
                    }
                }

                // Coefficients are written in util.Utilities order, which has to match the
                // expandedlabels headers.
                foreach (var d in util.Utilities)
                    gridwriter.Write(d);
                gridwriter.LineFeed();
            }

            // Write filters
            gridwriter.AddTab("FiltersWeights");
            // Each FiltersWeights row r+1 holds one respondent: ID in A, effective weight in B,
            // include flag in C and weight times include in D. The Front Page results read columns
            // C and D.
            gridwriter.Write("ID");
            gridwriter.Write("Weight");
            gridwriter.Write("Include");
            gridwriter.Write("Wt*Include");
            gridwriter.LineFeed();
            for (int respindex = 0; respindex < utilities.RespondentCount; respindex++)
            {
                gridwriter.WriteFormula("=" + ToCellRef("Respondent Data", respindex + 1, 0));
                // When the anchored Front Page Use Weights cell is 1, the weight comes from
                // Respondent Data column B; otherwise it is 1.
                if (hasweights)
                    gridwriter.WriteFormula("=IF(" + ToCellRef("Front Page", wtrow, 1, true, true) + "=1" + sep + ToCellRef("Respondent Data", respindex + 1, 1) + sep + "1)");
                else gridwriter.Write(1);
                if (hassegmentation)
                {
                    var segvarref = ToCellRef("Front Page", segrow, 1);
                    var segvalueref = ToCellRef("Front Page", segrow + 1, 1);
                    // delta skips the ID column and, when present, the weight column, so variable
                    // number k maps to worksheet column k+delta. Example: with weights and k = 2,
                    // the column is 4, which is D, the second segment column.
                    var delta = 1;
                    if (hasweights) delta++;
                    // ADDRESS takes a 1-based row and column, and respindex+2 is the data row
                    // because row 1 is the header. Type 4 asks for a relative address, which
                    // INDIRECT then resolves on Respondent Data.
                    var respsegref = "INDIRECT(CONCATENATE(\"'" + "Respondent Data" + "'!\"" + sep + "ADDRESS(" + (respindex + 2) + sep + segvarref + "+" + delta + sep + "4)))";

                    // Include is 1 when either Front Page filter cell is 0 or the respondent's
                    // segment value equals the chosen value; otherwise it is 0.
                    gridwriter.WriteFormula("=IF(OR(" + segvarref + "=0" + sep + segvalueref + "=0" + sep + respsegref + "=" + segvalueref + ")" + sep + "1" + sep + "0)");
                }
                else
                {
                    gridwriter.Write(1);
                }
                // Weight times include, both on this sheet, so an excluded respondent gets 0 here
                // whatever the weight.
                gridwriter.WriteFormula("=" + ToCellRef(respindex + 1, 1) + "*" + ToCellRef(respindex + 1, 2));
                gridwriter.LineFeed();
            }

            // write product coding
            gridwriter.AddTab("Product Coding");
            // Product Coding layout: the attribute count, one row per attribute, one row per level
            // with its value in column D, the interaction count and the interaction pairs. This
            // table starts at A1, and its level value rows are referenced by position below.
            gridwriter.Write(model.AttributeCount);
            gridwriter.LineFeed();
            for (int att = 0; att < model.AttributeCount; att++)
            {
                gridwriter.Write(att + 1);
                gridwriter.Write(model.GetAttributeLevelCount(att));
                gridwriter.Write(model.GetAttributeCodingMethod(att));
                // The engine's attributes have no multipunch variable type, so no attribute is
                // multipunch.
                gridwriter.Write(false);
                var isprice = model.GetAttributeIsPrice(att);
                // Under randomized first choice, column E is true for any attribute not in the
                // correlated-error list, and also for price attributes.
                if (method == SimulationMethod.RandomizedFirstChoice && !attswithcorrelatederror.Contains(att))
                    isprice = true;
                gridwriter.Write(isprice);
                gridwriter.Write(model.GetAttributeLabel(att));
                gridwriter.LineFeed();
            }
            for (int att = 0; att < model.AttributeCount; att++)
            {
                for (int level = 0; level < model.GetAttributeLevelCount(att); level++)
                {
                    gridwriter.Write(att + 1);
                    gridwriter.Write(level + 1);
                    gridwriter.Write(model.GetAttributeLevelLabel(att, level));
                    gridwriter.Write(model.GetAttributeLevelValue(att, level, false));
                    gridwriter.LineFeed();
                }
            }
            gridwriter.Write(model.InteractionCount);
            gridwriter.LineFeed();
            for (int i = 0; i < model.InteractionCount; i++)
            {
                int att1 = 0, att2 = 0;
                // The pair is written as GetInteraction returns it; the coding loop below uses the
                // same two values as indices into attstartcols and the model.
                model.GetInteraction(i, ref att1, ref att2);
                gridwriter.Write(att1);
                gridwriter.Write(att2);
                gridwriter.LineFeed();
            }
            // This range spans the whole table just written, columns A to F, and is passed whole
            // to RFC.
            var prodcodingstart = ToCellRef("Product Coding", 0, 0);
            var prodcodingend = ToCellRef(gridwriter.Row - 1, 5);

            // write products
            gridwriter.LineFeed(2);
            // Product rows start here, one per product with one column per attribute. Front Page
            // attribute rows start at row 2 and product columns at B. Blanks and text become the
            // text N/A.
            int prodstart = gridwriter.Row;
            for (int prodindex = 0; prodindex < maxproducts; prodindex++)
            {
                for (int att = 0; att < model.AttributeCount; att++)
                {
                    gridwriter.WriteFormula("=IF(NOT(ISNUMBER(" + ToCellRef("Front Page", att + 2, prodindex + 1) + "))" + sep + "\"N/A\"" + sep + ToCellRef("Front Page", att + 2, prodindex + 1) + ")");
                }
                gridwriter.LineFeed();
            }
            // write product coordinates
            gridwriter.LineFeed(2);
            // Coding row prodend+k codes product k. Together with the None row, these form the
            // optnum coefficient rows that Share Calculation multiplies against each respondent.
            int prodend = gridwriter.Row;
            for (int prodindex = 0; prodindex < maxproducts; prodindex++)
            {
                // Records where each attribute's coding begins in this row, for the interaction
                // terms.
                var attstartcols = new Dictionary<int, int>();
                // Steps back over the maxproducts product rows and the two-row gap. Example: with
                // prodstart 20 and maxproducts 3, prodend is 25, so the first coding row reads row
                // 20. The row moves down with each product, so product k reads row prodstart+k.
                int prodrow = gridwriter.Row - maxproducts - 2;
                int col = 0;
                for (int att = 0; att < model.AttributeCount; att++)
                {
                    attstartcols[att] = gridwriter.Column;
                    int levels = model.GetAttributeLevelCount(att);
                    // Direction is judged only by the first and last level values.
                    bool isascending = model.GetAttributeLevelValue(att, 0, false) < model.GetAttributeLevelValue(att, levels - 1, false);

                    string attcellref = ToCellRef(prodrow, att, true, true);
                    // Finds the first level-value row of this attribute: past the count row and
                    // the attribute rows, then the levels of earlier attributes. Example: three
                    // attributes, the earlier two having 2 and 4 levels, give startrow 4+2+4 = 10
                    // for the third.
                    var startrow = model.AttributeCount + 1;
                    for (int i = 0; i < att; i++) startrow += model.GetAttributeLevelCount(i);
                    string[] lowhighcellrefs = new string[levels];
                    for (int i = 0; i < levels; i++)
                        lowhighcellrefs[i] = ToCellRef(startrow + i, 3, true, true);
                    var codingmethod = model.GetAttributeCodingMethod(att);
                    if (codingmethod == AttributeCodingMethod.Categorical || codingmethod == AttributeCodingMethod.Piecewise)
                    {
                        if (isascending)
                        {
                            // The first level weighs 1 at its own value and falls linearly to 0 at
                            // the second value. Example: values 10, 20, 30 and input 15 give
                            // |20−15|/|20−10| = 0.5.
                            string formula = "IF(" + attcellref + "=" + lowhighcellrefs[0] + sep + "1" + sep + "IF(" +
                                             attcellref + "<" + lowhighcellrefs[1] + sep + "ABS(" + lowhighcellrefs[1] +
                                             "-" + attcellref + ")/ABS(" + lowhighcellrefs[1] + "-" +
                                             lowhighcellrefs[0] + ")" + sep + "0))";
                            gridwriter.WriteFormula("=" + IfIsNumber(attcellref, formula));
                        }
                        else
                        {
                            // Descending levels mirror the test, so inputs above the second value
                            // are interpolated. Example: values 30, 20, 10 and input 25 give
                            // |20−25|/|20−30| = 0.5.
                            string formula =
                                "IF(" + attcellref + "=" + lowhighcellrefs[0] + sep + "1" + sep + "IF(" + attcellref +
                                ">" + lowhighcellrefs[1] + sep + "ABS(" + lowhighcellrefs[1] + "-" + attcellref +
                                ")/ABS(" + lowhighcellrefs[1] + "-" + lowhighcellrefs[0] + ")" + sep + "0))";
                            gridwriter.WriteFormula("=" + IfIsNumber(attcellref, formula));
                        }
                        // Middle levels read the column just written to their left. That is why
                        // they take 1−previous when the value lies below this level. The columns
                        // must be written left to right.
                        // Descending levels swap the comparisons, as the first level's formula does.
                        string lt = isascending ? "<" : ">";
                        string gt = isascending ? ">" : "<";
                        // Continuing the ascending example: input 15 gives the middle level 1−0.5
                        // = 0.5 and the last level 0. Input 25 gives 0, then (30−25)/(30−20) =
                        // 0.5, then 1−0.5 = 0.5. Between the first and last values the level
                        // weights sum to 1.
                        for (int i = 1; i < levels - 1; i++)
                        {
                            // col counts the coding columns already written in this row, so
                            // col+i−1 is the previous level's column.
                            string cellrefinput = ToCellRef(gridwriter.Row, col + i - 1, true, true);
                            gridwriter.WriteFormula("=IF(NOT(ISNUMBER(" + attcellref + "))" + sep + "0" + sep + "IF(AND(" + attcellref + lt +
                                             lowhighcellrefs[i] + sep + attcellref + gt + lowhighcellrefs[i - 1] + ")" + sep + "1-" + cellrefinput + sep + "IF(" + attcellref + "=" + lowhighcellrefs[i] +
                                             sep + "1" + sep + "IF(AND(" + attcellref + lt + lowhighcellrefs[i + 1] + sep +
                                             attcellref + gt + lowhighcellrefs[i] + ")" + sep + "(" + lowhighcellrefs[i + 1] + "-" +
                                             attcellref + ")/(" + lowhighcellrefs[i + 1] + "-" + lowhighcellrefs[i] +
                                             ")" + sep + "0))))");
                        }
                        // The last level reads the column just before it and uses the same
                        // 1−previous rule; beyond its own value it gives 0.
                        var cellref = ToCellRef(gridwriter.Row, col + levels - 2, true, true);
                        gridwriter.WriteFormula("=IF(NOT(ISNUMBER(" + attcellref + "))" + sep + "0" + sep + "IF(AND(" + attcellref + lt + lowhighcellrefs[levels - 1] + sep +
                                         attcellref + gt + lowhighcellrefs[levels - 2] + ")" + sep + "1-" + cellref + sep + "IF(" + attcellref +
                                         "=" + lowhighcellrefs[levels - 1] + sep + "1" + sep + "0)))");
                        // Per-level coding uses one coefficient column per level; "col" tracks the
                        // position within this product's coding row for the 1−previous references.
                        col += levels;
                    }
                    else if (codingmethod != AttributeCodingMethod.ExcludeFromModel)
                    {
                        // Other coding methods use a single column: the entered value minus the
                        // mean of the attribute's level values. Example: levels 1, 2, 3 and an
                        // input of 3 give 1. An attribute excluded from the model writes no column.
                        var cellreflist = ToCellRef(startrow, 3, false, false) + ":" + ToCellRef(
                                                                                          startrow + levels - 1, 3, false, false);
                        var formula = attcellref + "-AVERAGE(" + cellreflist + ")";
                        gridwriter.WriteFormula("=" + IfIsNumber(attcellref, formula));
                        col++;
                    }
                }
                // Each interaction writes the product of every coding column of the first
                // attribute with every coding column of the second, with the first attribute in
                // the outer loop. Example: a 3-level categorical with a linear attribute gives 3
                // columns, two 3-level categoricals give 9, and an excluded attribute gives none.
                for (int int_index = 0; int_index < model.InteractionCount; int_index++)
                {
                    int att1 = 0, att2 = 0;
                    model.GetInteraction(int_index, ref att1, ref att2);
                    string[] att1intcells = null;
                    switch (model.GetAttributeCodingMethod(att1))
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                            // Categorical and piecewise codings take one cell per level, starting
                            // at the column recorded in attstartcols.
                            att1intcells = new string[model.GetAttributeLevelCount(att1)];
                            for (int i = 0; i < att1intcells.Length; i++)
                                att1intcells[i] = ToCellRef(gridwriter.Row, attstartcols[att1] + i);
                            break;
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                            att1intcells = new string[1] { ToCellRef(gridwriter.Row, attstartcols[att1]) };
                            break;
                        case AttributeCodingMethod.ExcludeFromModel:
                            att1intcells = new string[0];
                            break;
                    }
                    string[] att2intcells = null;
                    switch (model.GetAttributeCodingMethod(att2))
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                            att2intcells = new string[model.GetAttributeLevelCount(att2)];
                            for (int i = 0; i < att2intcells.Length; i++)
                                att2intcells[i] = ToCellRef(gridwriter.Row, attstartcols[att2] + i);
                            break;
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                            att2intcells = new string[1] { ToCellRef(gridwriter.Row, attstartcols[att2]) };
                            break;
                        case AttributeCodingMethod.ExcludeFromModel:
                            att2intcells = new string[0];
                            break;
                    }
                    for (int i = 0; i < att1intcells.Length; i++)
                        for (int j = 0; j < att2intcells.Length; j++)
                            gridwriter.WriteFormula("=" + att1intcells[i] + "*" + att2intcells[j]);
                }
                // Product rows carry 0 in the None coefficient, which is the last column.
                if (utilities.ContainsNoneParameter) gridwriter.Write(0);

                gridwriter.LineFeed();
            }

            // The None row codes 0 for every coefficient except the last, so its utility is the
            // respondent's None coefficient alone.
            if (utilities.ContainsNoneParameter)
            {
                for (int i = 0; i < numcoefs - 1; i++)
                    gridwriter.Write(0);
                gridwriter.Write(1);
                gridwriter.LineFeed();
            }

            // Write utility calculations
            var optnum = maxproducts + (utilities.ContainsNoneParameter ? 1 : 0);
            // Row 0 copies the include flags from Front Page row 1 into column B onward. Each
            // respondent row holds the ID in A, then the option utilities, then method-specific
            // blocks, each optnum wide and preceded by one blank column.
            gridwriter.AddTab("Share Calculation");
            gridwriter.NextColumn();
            for (int i = 0; i < optnum; i++)
                gridwriter.WriteFormula("=" + ToCellRef("Front Page", 1, i + 1));
            gridwriter.LineFeed();
            // offset is the first coefficient column in Respondent Data. Example: weights and two
            // segment variables give 4, which is column E.
            var offset = 1;
            if (hasweights)
                offset++;
            if (hassegmentation)
                offset += segmentvariables.Count;
            for (int i = 0; i < utilities.RespondentCount; i++)
            {
                gridwriter.WriteFormula("=" + ToCellRef("Respondent Data", i + 1, 0));
                // Share of preference scales the utility by the Front Page exponent before
                // exponentiation. That row exists whenever this branch runs, because the exponent
                // row is written for share of preference whenever an exponent is given.
                if (exponent.HasValue && method == SimulationMethod.ShareOfPreference)
                {
                    // Option j's utility is the dot product of the respondent's coefficients with
                    // coding row prodend+j, times the Front Page exponent.
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula(
                            "=SUMPRODUCT(" + ToCellRef("Respondent Data", i + 1, offset) + ":" + ToCellRef(
                                                                                             i + 1, offset + numcoefs - 1) + sep + ToCellRef("Product Coding", prodend + j, 0) + ":" + ToCellRef(
                                                                                             prodend + j, numcoefs - 1) + ")*" + ToCellRef("Front Page", exprow, 1));
                }
                else
                {
                    // Plain dot product, used by every method except share of preference with an
                    // exponent.
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula(
                            "=SUMPRODUCT(" + ToCellRef("Respondent Data", i + 1, offset) + ":" + ToCellRef(
                                                                                             i + 1, offset + numcoefs - 1) + sep + ToCellRef("Product Coding", prodend + j, 0) + ":" + ToCellRef(
                                                                                             prodend + j, numcoefs - 1) + ")");
                }
                // The RFC cell sits after one blank column, at column optnum+2. Each GetShare cell
                // after it passes the RFC cell and option index j, so the shares start at column
                // optnum+3.
                if (method == SimulationMethod.RandomizedFirstChoice)
                {
                    gridwriter.NextColumn();
                    // Column is optnum+2 here, so this range covers columns 1 to optnum, the
                    // utilities just written.
                    var utilrange = ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ":" +
                                          ToCellRef(i + 1, gridwriter.Column - 2);
                    var produtilranges = prodcodingstart + ":" + prodcodingend;
                    var productincl = ToCellRef("Product Coding", prodstart, 0) + ":" +
                                          ToCellRef(prodstart + maxproducts - 1, model.AttributeCount - 1);
                    var coefs = ToCellRef("Product Coding", prodend, 0) + ":" +
                                          ToCellRef(prodend + optnum - 1, numcoefs - 1);
                    var resprizerange = ToCellRef(0, 1) + ":" + ToCellRef(0, optnum);
                    var exponentref = exponent.HasValue ? ToCellRef("Front Page", exprow, 1) : "1";
                    // The None flag goes in through bool.ToString, giving True or False in the
                    // formula text. Without an exponent the literal 1 is passed.
                    gridwriter.WriteFormula("=RFC(" + ToCellRef(i + 1, 0) + sep + utilrange + sep + productincl + sep
                        + coefs + sep + resprizerange + sep + produtilranges + sep + utilities.ContainsNoneParameter
                        + sep + utilities.RespondentCount + sep + exponentref + ")");
                    var startcell = ToCellRef(i + 1, gridwriter.Column - 1);
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=GetShare(" + startcell + sep + j + ")");
                }
                else if (method == SimulationMethod.ShareOfPreference)
                {
                    // Exponentiates, zeroes excluded options, then divides by the row sum. Each
                    // formula refers optnum+1 columns back, to option j in the previous block.
                    // Example: utilities 0 and ln 3 with both options included give 1 and 3, hence
                    // shares 0.25 and 0.75.
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=EXP(" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ")");
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=IF(" + ToCellRef(0, j + 1) + "=1" + sep + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + sep + "0)");
                    gridwriter.NextColumn();
                    // The sum is built once, when Column is the first share column, so it covers
                    // the masked block, and excluded options take no share.
                    var range = "SUM(" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ":" + ToCellRef(
                                                                                  i + 1, gridwriter.Column - 2) + ")";
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + "/" + range);
                }
                else if (method == SimulationMethod.FirstChoice)
                {
                    // Exponentiates, multiplies by the 0/1 flag, keeps only the values equal to
                    // the row maximum, then normalizes. EXP is positive, so an included option
                    // exceeds an excluded one. Ties split equally. Example: masked values 2, 5, 5
                    // give 0, 0.5, 0.5.
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=EXP(" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ")");
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=" + ToCellRef(0, j + 1) + "*" + ToCellRef(i + 1, gridwriter.Column - optnum - 1));
                    gridwriter.NextColumn();
                    var range = ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ":" + ToCellRef(
                                                                                  i + 1, gridwriter.Column - 2);
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=IF(" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + "=MAX(" + range + ")" + sep + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + sep + "0)");
                    gridwriter.NextColumn();
                    var summaxrange = "SUM(" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) +
                                      ":" + ToCellRef(i + 1, gridwriter.Column - 2) + ")";
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + "/" + summaxrange);
                }
                else if (method == SimulationMethod.PurchaseLikelihood)
                {
                    // Computes 1/(1+EXP(−u)), the logistic of each utility, then masks it. Options
                    // are not normalized against each other. Example: u = 0 gives 0.5.
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=EXP(-1*" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ")");
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=1/(1+" + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + ")");
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=IF(" + ToCellRef(0, j + 1) + "=1" + sep + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + sep + "0)");
                }
                else if (method == SimulationMethod.TotalUtility)
                {
                    // Total utility just masks the utilities by the include flags.
                    gridwriter.NextColumn();
                    for (int j = 0; j < optnum; j++)
                        gridwriter.WriteFormula("=IF(" + ToCellRef(0, j + 1) + "=1" + sep + ToCellRef(i + 1, gridwriter.Column - optnum - 1) + sep + "0)");
                }
                gridwriter.LineFeed();
            }
            // Results go to Front Page: the method row gets each option's mean share, weighted by
            // FiltersWeights column D, and the row below gets its standard error. offset2 is the
            // first GetShare column. Example: optnum 3 puts the RFC cell in F and the shares in G
            // to I.
            if (method == SimulationMethod.RandomizedFirstChoice)
            {
                var offset2 = optnum + 3;
                gridwriter.SetCurrentSheet("Front Page");
                // wts spans FiltersWeights column C (the include flags) and incl spans column D
                // (weight times include), over sheet rows 2 to RespondentCount+1.
                var wts = ToCellRef("FiltersWeights", 1, 2) + ":" + ToCellRef(utilities.RespondentCount, 2);
                var incl = ToCellRef("FiltersWeights", 1, 3) + ":" + ToCellRef(utilities.RespondentCount, 3);
                gridwriter.SetPosition(model.AttributeCount + 2, 1);
                for (int prod = 0; prod < optnum; prod++)
                    gridwriter.WriteFormula("=SUMPRODUCT(" + ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(
                                                                                           utilities.RespondentCount, offset2 + prod) + sep + incl + ")/SUM(" + incl + ")", ReportGridContentType.Percent);
                var SUM = "SUM(" + incl + ")";
                // avg is the mean of weight times include over respondents whose include flag is
                // 1.
                var avg = "AVERAGEIF(" + wts + sep + "1" + sep + incl + ")";
                // statsum is (Σw)²/Σw², the Kish effective sample size; n weights of 1 give n.
                var statsum = "SUM(" + incl + ")^2/SUMSQ(" + incl + ")";

                gridwriter.SetPosition(model.AttributeCount + 3, 1);
                for (int prod = 0; prod < optnum; prod++)
                {
                    var range = ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(utilities.RespondentCount, offset2 + prod);
                    var sumprod = "SUMPRODUCT(" + range + sep + incl + ")";
                    var sumprodsq = "SUMPRODUCT(" + range + sep + range + sep + incl + ")";
                    var probsum = "(" + sumprod + "*" + sumprod + "/" + SUM + ")";
                    // The numerator Σw·s² − (Σw·s)²/Σw is the weighted sum of squared deviations,
                    // divided by Σw minus the mean weight. Unit weights give the n−1 sample
                    // variance. IFERROR yields 0 when this fails, as with one included respondent.
                    var denom = "IFERROR(SQRT((" + sumprodsq + "-" + probsum + ")/(" + SUM + "-" + avg + "))" + sep + "0)";
                    // Example: shares 0.2 and 0.4 with unit weights give (0.20−0.18)/(2−1) = 0.02,
                    // whose root is 0.1414; statsum is 2, so the standard error is 0.1414/1.414 =
                    // 0.1.
                    var stderr = "=" + denom + "/SQRT(" + statsum + ")";
                    gridwriter.WriteFormula(stderr, ReportGridContentType.Percent);
                }
            }
            else if (method == SimulationMethod.ShareOfPreference ||
                     method == SimulationMethod.PurchaseLikelihood)
            {
                // The ShareOfPreference and PurchaseLikelihood rows both end in their masked share
                // block at column 3*optnum+4. That is ID (1), utilities (optnum), then three more optnum
                // blocks, each preceded by one blank column. Example: with optnum 3 the shares
                // start at column 13, which is N.
                var offset2 = 3 * optnum + 4;
                gridwriter.SetCurrentSheet("Front Page");
                var wts = ToCellRef("FiltersWeights", 1, 2) + ":" + ToCellRef(utilities.RespondentCount, 2);
                var incl = ToCellRef("FiltersWeights", 1, 3) + ":" + ToCellRef(utilities.RespondentCount, 3);
                // Same weighted mean and standard error as for randomized first choice, read from
                // the last block.
                gridwriter.SetPosition(model.AttributeCount + 2, 1);
                for (int prod = 0; prod < optnum; prod++)
                    gridwriter.WriteFormula("=SUMPRODUCT(" + ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(
                                                                                           utilities.RespondentCount, offset2 + prod) + sep + incl + ")/SUM(" + incl + ")", ReportGridContentType.Percent);
                var SUM = "SUM(" + incl + ")";
                var avg = "AVERAGEIF(" + wts + sep + "1" + sep + incl + ")";
                var statsum = "SUM(" + incl + ")^2/SUMSQ(" + incl + ")";
                gridwriter.SetPosition(model.AttributeCount + 3, 1);
                for (int prod = 0; prod < optnum; prod++)
                {
                    var range = ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(utilities.RespondentCount, offset2 + prod);
                    var sumprod = "SUMPRODUCT(" + range + sep + incl + ")";
                    var sumprodsq = "SUMPRODUCT(" + range + sep + range + sep + incl + ")";
                    var probsum = "(" + sumprod + "*" + sumprod + "/" + SUM + ")";
                    var denom = "IFERROR(SQRT((" + sumprodsq + "-" + probsum + ")/(" + SUM + "-" + avg + "))" + sep + "0)";
                    var stderr = "=" + denom + "/SQRT(" + statsum + ")";
                    gridwriter.WriteFormula(stderr, ReportGridContentType.Percent);
                }
            }
            else if (method == SimulationMethod.FirstChoice)
            {
                // First choice adds the maximum block, so the shares start after ID, the utilities
                // and four blocks each preceded by a blank column. Example: optnum 2 gives 13,
                // which is N.
                var offset2 = 4 * optnum + 5;
                gridwriter.SetCurrentSheet("Front Page");
                var wts = ToCellRef("FiltersWeights", 1, 2) + ":" + ToCellRef(utilities.RespondentCount, 2);
                var incl = ToCellRef("FiltersWeights", 1, 3) + ":" + ToCellRef(utilities.RespondentCount, 3);
                gridwriter.SetPosition(model.AttributeCount + 2, 1);
                for (int prod = 0; prod < optnum; prod++)
                    gridwriter.WriteFormula("=SUMPRODUCT(" + ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(
                                                                                           utilities.RespondentCount, offset2 + prod) + sep + incl + ")/SUM(" + incl + ")", ReportGridContentType.Percent);
                var SUM = "SUM(" + incl + ")";
                var avg = "AVERAGEIF(" + wts + sep + "1" + sep + incl + ")";
                var statsum = "SUM(" + incl + ")^2/SUMSQ(" + incl + ")";
                gridwriter.SetPosition(model.AttributeCount + 3, 1);
                for (int prod = 0; prod < optnum; prod++)
                {
                    var range = ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(utilities.RespondentCount, offset2 + prod);
                    var sumprod = "SUMPRODUCT(" + range + sep + incl + ")";
                    var sumprodsq = "SUMPRODUCT(" + range + sep + range + sep + incl + ")";
                    var probsum = "(" + sumprod + "*" + sumprod + "/" + SUM + ")";
                    var denom = "IFERROR(SQRT((" + sumprodsq + "-" + probsum + ")/(" + SUM + "-" + avg + "))" + sep + "0)";
                    var stderr = "=" + denom + "/SQRT(" + statsum + ")";
                    gridwriter.WriteFormula(stderr, ReportGridContentType.Percent);
                }
            }
            else if (method == SimulationMethod.TotalUtility)
            {
                // TotalUtility rows hold ID, utilities, a blank, then the masked utilities,
                // starting at optnum+2.
                var offset2 = optnum + 2;
                gridwriter.SetCurrentSheet("Front Page");
                var wts = ToCellRef("FiltersWeights", 1, 2) + ":" + ToCellRef(utilities.RespondentCount, 2);
                var incl = ToCellRef("FiltersWeights", 1, 3) + ":" + ToCellRef(utilities.RespondentCount, 3);
                gridwriter.SetPosition(model.AttributeCount + 2, 1);
                // Total utility shows the weighted mean utility without percent formatting; its
                // standard error below is also left unformatted.
                for (int prod = 0; prod < optnum; prod++)
                    gridwriter.WriteFormula("=SUMPRODUCT(" + ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(
                                                                                           utilities.RespondentCount, offset2 + prod) + sep + incl + ")/SUM(" + incl + ")");
                var SUM = "SUM(" + incl + ")";
                var avg = "AVERAGEIF(" + wts + sep + "1" + sep + incl + ")";
                var statsum = "SUM(" + incl + ")^2/SUMSQ(" + incl + ")";
                gridwriter.SetPosition(model.AttributeCount + 3, 1);
                for (int prod = 0; prod < optnum; prod++)
                {
                    var range = ToCellRef("Share Calculation", 1, offset2 + prod) + ":" + ToCellRef(utilities.RespondentCount, offset2 + prod);
                    var sumprod = "SUMPRODUCT(" + range + sep + incl + ")";
                    var sumprodsq = "SUMPRODUCT(" + range + sep + range + sep + incl + ")";
                    var probsum = "(" + sumprod + "*" + sumprod + "/" + SUM + ")";
                    var denom = "IFERROR(SQRT((" + sumprodsq + "-" + probsum + ")/(" + SUM + "-" + avg + "))" + sep + "0)";
                    var stderr = "=" + denom + "/SQRT(" + statsum + ")";
                    gridwriter.WriteFormula(stderr);
                }
            }
            // Called once, after every sheet and the Front Page results are written.
            gridwriter.FinishedWriting();
        }

        /// <summary>
        /// Turns a zero-based row and column into an A1 reference, adding $ before the column or
        /// the row when anchored. Example: (4, 27, true, true) gives $AB$5.
        /// </summary>
        private static string ToCellRef(int row, int col, bool anchorrow = false, bool anchorcol = false)
        {
            return (anchorcol ? "$" : "") + GetExcelColumnName(col + 1) + (anchorrow ? "$" : "") + (row + 1);
        }

        /// <summary>
        /// Adds a sheet prefix, quoting names that contain a space. Callers prefix only the first
        /// cell of a range, and in A1 syntax that prefix covers the whole range. Example: ("Front
        /// Page", 1, 1) gives 'Front Page'!B2.
        /// </summary>
        private static string ToCellRef(string sheetname, int row, int col, bool anchorrow = false, bool anchorcol = false)
        {
            if (sheetname.Contains(' '))
                return "'" + sheetname + "'!" + (anchorcol ? "$" : "") + GetExcelColumnName(col + 1) + (anchorrow ? "$" : "") + (row + 1);
            else
                return sheetname + "!" + (anchorcol ? "$" : "") + GetExcelColumnName(col + 1) + (anchorrow ? "$" : "") + (row + 1);
        }

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. Example: 28 gives
        /// modulo 1, hence B, then dividend 1 gives A, so AB; 26 gives Z; 0 gives an empty string.
        /// </summary>
        private static string GetExcelColumnName(int col)
        {
            var dividend = col;
            var columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                // Subtracting modulo before dividing removes the digit just emitted; since there
                // is no zero digit, 26 maps to Z instead of carrying.
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }
    }
}
