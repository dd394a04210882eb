/*
 * Holds a set of pricing tables and named user variables, and turns an attribute configuration
 * into cost and price totals. User variables are resolved into a symbol table on first use, and
 * that table stays until Reset clears it. Table cells are expressions evaluated against those
 * symbols plus optional reference values. A configuration is first mapped to one level code per
 * attribute; fractional codes are blended from neighbouring integer rows, and double.Epsilon marks
 * an attribute as not available. Totals are cached per code vector and cleared by Add, RemoveTable
 * and Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using BRASATEC.Analysis.Simulation.Expressions;
using BRASATEC.Application;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using SSD=BRASATEC.Data;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Diagnostics;

namespace BRASATEC.Analysis.Simulation
{
    public class PricingInfo : IPricingEvaluator, IPricingInfo, IXmlSerializable
	{
        /// <summary>
        /// Name of the user variable that holds the market size; table formulas and
        /// EvaluateMarketSize read it like any other variable.
        /// </summary>
        public const string MarketSizeKey = "Reserved_Market_Size"; 

        /// <summary>
        /// Every instance starts with the market size variable set to "1", so it resolves even if
        /// the user never enters it.
        /// </summary>
        private PricingInfo()
		{ 
			UserDefinedVariables[MarketSizeKey] = "1";
		}

		#region Factory

		public static PricingInfo CreateNew()
		{
			return new PricingInfo();
		}

		/// <summary>
		/// Builds a fresh instance with the same tables, cell values and variables as the source.
		/// Tables are recreated with no attribute info, and every tuple of each source table is
		/// copied cell by cell.
		/// </summary>
		public static PricingInfo CreateFromInterface(IPricingInfo source)
		{
			PricingInfo info = new PricingInfo();
			for (int i = 0; i < source.TableCount; i++)
			{
				IPricingTable st=source.GetTable(i);
				IPricingTable dt=info.AddTable(st.Label, st.ParticipatingAttributes, st.PriceAttribute,null);

                for (int j = 0; j < st.TupleCount; j++)
                {
                    var tuple = st.GetTuple(j);
                    dt.SetValue(tuple, st.GetValue(tuple));
                }
			}
			// Variables are copied after the tables, so a variable's presence has no effect on
			// which tables can be added.
			foreach (KeyValuePair<string, string> key in source.UserDefinedVariables)
			{
				info.UserDefinedVariables.Add(key.Key, key.Value);
			}
			return info;
		}

		/// <summary>
		/// Empties the destination first, removing all of its tables and variables, and then
		/// refills it from the source the same way CreateFromInterface does. The destination keeps
		/// no entry of its own, including the market size one.
		/// </summary>
		public static void CopyInfo(IPricingInfo source, IPricingInfo dest)
		{
			while (dest.TableCount > 0)
				dest.RemoveTable(0);
			dest.UserDefinedVariables.Clear();
			for (int i = 0; i < source.TableCount; i++)
			{
				IPricingTable st = source.GetTable(i);
				IPricingTable dt = dest.AddTable(st.Label, st.ParticipatingAttributes, st.PriceAttribute, null);
				for (int j = 0; j < st.TupleCount; j++)
				{
                    var tuple = st.GetTuple(j);
                    dt.SetValue(tuple, st.GetValue(tuple));
				}
			}
            foreach (KeyValuePair<string, string> key in source.UserDefinedVariables)
			{
				dest.UserDefinedVariables.Add(key.Key, key.Value);
			}
		}

		#endregion

		#region IPricingTables

		private List<PricingTable> tables = new List<PricingTable>();

		public int TableCount
		{
			get { return tables.Count(); }
		}

		public IEnumerable<string> TableLabels
		{
			get { return tables.Select(t => t.Label); }
		}

		/// <summary>
		/// Valid indices run from 0 to TableCount - 1; anything else throws rather than returning
		/// null.
		/// </summary>
		public IPricingTable GetTable(int idx)
		{
			if (idx >= 0 && idx < TableCount)
				return tables[idx];
			else
				throw new ArgumentOutOfRangeException("The table index was out of range.");
		}

		/// <summary>
		/// The label lookup uses exact, case-sensitive equality, while Add rejects labels that
		/// differ only in case.
		/// </summary>
		public IPricingTable GetTable(string label)
		{
			int idx = TableLabels.IndexOf(l => l == label);
			if (idx >= 0)
				return GetTable(idx);
			else
				throw new ArgumentException(string.Format("The table {0} does not exist.",label));
		}

		/// <summary>
		/// Creates the table through PricingTable.Create and registers it through Add, so the
		/// duplicate-label check and the cache reset apply here too.
		/// </summary>
		public IPricingTable AddTable(string label,int[] participatingattributes,int priceattribute,SSD.Conjoint.IAttributeInfo attinfo)
		{
			PricingTable table = PricingTable.Create(label, participatingattributes, priceattribute,attinfo);
			Add(table);
			return table;
		}

		/// <summary>
		/// Adds a table built by the caller, after the tables already held.
		/// </summary>
		public void Add(PricingTable table)
		{
			// The check ignores case under the invariant culture, so "Base" and "base" count as
			// the same label.
			if (TableLabels.Contains(table.Label,StringComparer.InvariantCultureIgnoreCase))
				throw new Exception(string.Format("A table with the label '{0}' already exists.", table.Label));

			tables.Add(table);
            // Cached totals were summed over the old set of tables, so they must be dropped once
            // the set changes.
            evaluatedcombos.Clear();
		}

		public void RemoveTable(int idx)
		{
			if (idx >= 0 && idx < TableCount)
				tables.RemoveAt(idx);
			else
				throw new ArgumentOutOfRangeException("The table index was out of range.");
            evaluatedcombos.Clear();
		}

		public void RemoveTable(string label)
		{
			int idx = TableLabels.IndexOf(l => l == label);
			if (idx >= 0)
				RemoveTable(idx);
			else
				throw new ArgumentException(string.Format("The table {0} does not exist.", label));
            evaluatedcombos.Clear();
		}

		#endregion

		#region IUserDefinedVariables

		private UserVariableDictionary userdefinedvariables = new UserVariableDictionary();

		public IUserVariableDictionary UserDefinedVariables
		{
			get { return userdefinedvariables; }
		}

		/// <summary>
		/// Resolves all variables if needed and returns the stored result. An unknown name yields
		/// an error result instead of an exception, so callers check HasValue.
		/// </summary>
		internal ExpressionResult EvaluateUserVariable(string variable, System.Globalization.CultureInfo locale)
		{
			EvaluateSymbols(locale);
			if (symbols.ContainsKey(variable))
				return symbols[variable];
			else
				return ExpressionResult.Create(string.Format("The specified variable '{0}' does not exist.", variable));
		}

		#endregion

		#region Evaluate

		/// <summary>
		/// Null means the variables have not been resolved yet. Reset sets it back to null, and
		/// EvaluateSymbols fills it once.
		/// </summary>
		private Dictionary<string, ExpressionResult> symbols = null;
		/// <summary>
		/// Indices of the exercise's attributes flagged as price. These are filled by Reset, or
		/// lazily by EnsurePriceAttributes.
		/// </summary>
		private List<int> priceattributes;
		/// <summary>
		/// Resolves the user variables into symbols only when the symbol table is null, so later
		/// calls reuse the first result and its market size. Plain numbers are parsed with the
		/// given locale. Expressions are then resolved in passes, each against the values known at
		/// the start of that pass. For A="2", B="A*3" and C="B+1", the first pass resolves B, the
		/// second resolves C, and the third finds nothing, which ends the loop.
		/// </summary>
		private void EvaluateSymbols(System.Globalization.CultureInfo locale,double marketsize=double.NaN)
		{
            lock (symbolevallock)
            {
                if (symbols == null)
                {
                    symbols = this.UserDefinedVariables.Where(v => v.Value.IsNumber(locale)).ToDictionary(k => k.Key, v => ExpressionResult.Create(Convert.ToDouble(v.Value, locale)));
                    // A market size passed in replaces whatever the variable holds, but only while
                    // the table is being built.
                    if (!double.IsNaN(marketsize))
                        symbols[MarketSizeKey] = ExpressionResult.Create(marketsize);
                    List<string> remainingvars = this.UserDefinedVariables.Keys.Except(symbols.Keys).ToList();

                    List<string> found=null;
                    do
                    {
                        found = new List<string>();

                        Dictionary<string, double> localsymbols = symbols.ToDictionary(k => k.Key, v => v.Value.Value);
                        foreach (string var in remainingvars)
                        {
                            ExpressionResult result = ExpressionParser.Evaluate(UserDefinedVariables[var], localsymbols, locale);
                            if (result.HasValue)
                            {
                                symbols[var] = result;
                                found.Add(var);
                            }
                        }
                        remainingvars = remainingvars.Except(found).ToList();
                    } while (found.Count != 0);

                    // Variables still unresolved, whether through a cycle or a bad expression, are
                    // stored with their failed result. A later lookup then reports the parser's
                    // error instead of a missing name.
                    foreach (string var in remainingvars)
                    {
                        Dictionary<string, double> localsymbols = symbols.ToDictionary(k => k.Key, v => v.Value.Value);
                        symbols.Add(var, ExpressionParser.Evaluate(UserDefinedVariables[var], localsymbols, locale));
                    }

                }
            }
        }

        public bool HasIncrementalPricingTables
        {
            get { return this.tables.Any(t => t.Type == PricingTableType.IncrementalPrice); }
        }

        public bool HasShareReferenceInTables
        {
            get { return this.tables.Any(t => t.HasShareReferenceInTables); }
        }

        /// <summary>
        /// Takes the array by ref so that a handler may replace the code array itself and not just
        /// its elements.
        /// </summary>
        private delegate void ConditionalPriceHandler(ref double[] variablevalues);
        /// <summary>
        /// Defaults to a no-op, so the evaluation paths can call it without a null check.
        /// </summary>
        private ConditionalPriceHandler AdjustForConditionalPrice=(ref double[] opts) => { };
		private BRASATEC.Analysis.Simulation.Conjoint.ConditionalPriceCoder CondPriceCoder;
		/// <summary>
		/// For each price attribute known to the coder, gathers the values of its participating
		/// attributes, in attribute-index order, and overwrites that price attribute's value with
		/// the coder's price.
		/// </summary>
		private void HandleConditionalPrice(ref double[] variablevalues)
		{
            foreach (int priceatt in CondPriceCoder.PriceAttributes)
            {
                int[] participatingatts = CondPriceCoder.GetParticipatingAttributes(priceatt);
                var vals = variablevalues.Where((v, i) => participatingatts.Contains(i)).ToArray();
                variablevalues[priceatt] = CondPriceCoder.GetPriceValue(priceatt, vals);
            }
		}
        
        /// <summary>
        /// Must be called when the exercise or the variables change. It drops the resolved symbols
        /// and the cached totals and rebuilds the price-attribute list from the exercise.
        /// </summary>
        public void Reset(Conjoint.IConjointExerciseInfo exercise)
        {
            symbols = null;
            this.evaluatedcombos?.Clear();
            this.priceattributes = new List<int>();
            for (int i = 0; i < exercise.AttributeInfo.AttributeCount; i++)
                if (exercise.AttributeInfo.GetAttributeIsPrice(i))
                    this.priceattributes.Add(i);
        }

        /// <summary>
        /// Throws with the parser's message if the market size expression cannot be resolved.
        /// </summary>
        public double EvaluateMarketSize(System.Globalization.CultureInfo locale)
        {
            ExpressionResult res=this.EvaluateUserVariable(MarketSizeKey, locale);
            if (res.HasValue)
                return res.Value;
            else
                throw new Exception(res.Error);
        }
		public void EvaluateSingle(double[] variablevalues, Conjoint.IConjointExerciseInfo exercise, bool addincrementalprices, System.Globalization.CultureInfo locale, ref double cost, ref double price)
		{
            EvaluateSingle(variablevalues, exercise, null, addincrementalprices, locale, ref cost, ref price);
        }

        /// <summary>
        /// Passes the share under the name Reserved_Share_Value, so table formulas can refer to it.
        /// </summary>
        public void EvaluateSingle(double[] variablevalues, double share, Conjoint.IConjointExerciseInfo exercise, bool addincrementalprices, System.Globalization.CultureInfo locale, ref double cost, ref double price)
        {
            Dictionary<string, double> referencevalues = new Dictionary<string, double>() { { "Reserved_Share_Value", share } };
            EvaluateSingle(variablevalues, exercise, referencevalues, addincrementalprices, locale, ref cost, ref price);
        }

        /// <summary>
        /// Returns the entered price per price attribute, with each incremental-price table's value
        /// added onto its price attribute. An attribute has an entry only when a price was entered
        /// (not double.Epsilon); tables whose price attribute has no entry are skipped.
        /// </summary>
        public Dictionary<int, double> EvaluatePrices(double[] variablevalues, Conjoint.IConjointExerciseInfo exercise, System.Globalization.CultureInfo locale)
        {
            Dictionary<int, double> chosenprices = new Dictionary<int, double>();

            EvaluateSymbols(locale);//locale for parsing things like 3,23

            double[] opts = variablevalues.Copy();
            AdjustForConditionalPrice(ref opts);

            // Each attribute value becomes a level code against that attribute's level values,
            // while double.Epsilon passes through unchanged as the not-available marker.
            double[] varcodes = opts.Select((v, a) => v == double.Epsilon ? v : v.ToLevelCode(exercise.AttributeInfo.GetAttributeLevelValues(a))).ToArray();

			lock(evallock)
			{
			    EnsurePriceAttributes(exercise);

			    // Entered prices come from the caller's values before any conditional-price
			    // adjustment; only the table lookups use the adjusted codes.
			    foreach (int priceatt in this.priceattributes)
			        if (variablevalues[priceatt] != double.Epsilon)
			            chosenprices[priceatt] = variablevalues[priceatt];

			    foreach (PricingTable ptable in tables)
			    {
			        if (ptable.Type == PricingTableType.IncrementalPrice)
			        {
			            double tableprice = 0;
			            // No reference values are passed here, so a table formula that uses the
			            // share cannot resolve and throws.
			            CalculateValue(varcodes, ptable, exercise, null, locale, ref tableprice);
			            if (chosenprices.ContainsKey(ptable.PriceAttribute))
			                chosenprices[ptable.PriceAttribute] += tableprice;
			        }

			    }
			}

            return chosenprices;
        }

        /// <summary>
        /// Breaks a configuration down for display. Each entry is keyed by a price-attribute or
        /// table label and holds {price, cost}: incremental tables fill the price slot, Cost
        /// tables the cost slot. Reset runs first, so the given market size is always applied. The
        /// reference values (such as the share under Reserved_Share_Value) reach the table
        /// formulas by name.
        /// </summary>
        public Dictionary<string, double[]> EvaluatePriceCheck(double[] variablevalues, Dictionary<string, double> referencevalues, double marketsize, Conjoint.IConjointExerciseInfo exercise, System.Globalization.CultureInfo locale)
        {
            Reset(exercise);
            
            Dictionary<string, double[]> results = new Dictionary<string, double[]>();
            // The market size passed here takes effect because Reset has just cleared the symbols.
            EvaluateSymbols(locale,marketsize);//locale for parsing things like 3,23

            double[] opts = variablevalues.Copy();
            AdjustForConditionalPrice(ref opts);

            double[] varcodes = opts.Select((v, a) => v == double.Epsilon ? v : v.ToLevelCode(exercise.AttributeInfo.GetAttributeLevelValues(a))).ToArray();

            // Price attributes are keyed by their attribute label and tables by their own label. A
            // table whose label equals an attribute label overwrites that entry.
            foreach (int priceatt in this.priceattributes)
                if (variablevalues[priceatt] != double.Epsilon)
                    results[exercise.AttributeInfo.GetAttributeLabel(priceatt)] = new double[] { variablevalues[priceatt], 0 };

            foreach(PricingTable ptable in tables)
            {
                double tableprice = 0;
                CalculateValue(varcodes, ptable, exercise, referencevalues, locale, ref tableprice);
                if (ptable.Type == PricingTableType.IncrementalPrice)
                    results[ptable.Label] = new double[] { tableprice, 0 };
                else if (ptable.Type == PricingTableType.Cost)
                    results[ptable.Label] = new double[] { 0, tableprice };

            }
            return results;
        }

        /// <summary>
        /// Fills the price-attribute list only when it is null. Monitor locks are re-entrant, so
        /// calling this while already holding evallock does not block.
        /// </summary>
        private void EnsurePriceAttributes(Conjoint.IConjointExerciseInfo exercise)
        {
            lock (evallock)
            {
                if (this.priceattributes != null)
                    return;
                List<int> atts = new List<int>();
                for (int i = 0; i < exercise.AttributeInfo.AttributeCount; i++)
                    if (exercise.AttributeInfo.GetAttributeIsPrice(i))
                        atts.Add(i);
                this.priceattributes = atts;
            }
        }

        private object evallock = new object();
        private object symbolevallock = new object();
        /// <summary>
        /// Cached totals stored as {cost, price}. Keys are level-code vectors, compared element by
        /// element with a 1e-10 tolerance.
        /// </summary>
        private MultikeyConcurrentDictionary<double, double[]> evaluatedcombos = new MultikeyConcurrentDictionary<double, double[]>(new KeyEqualityComparer());
		/// <summary>
		/// Returns total cost and price for one configuration. Cost tables add to cost; all
		/// other tables add to price. Entered price-attribute values are added to the price.
		/// Results are cached by level codes, with a tolerance of 1e-10 per element, and nothing is
		/// cached when a table refers to the share, because the result then depends on more than
		/// the codes.
		/// </summary>
		private void EvaluateSingle(double[] variablevalues, Conjoint.IConjointExerciseInfo exercise, Dictionary<string, double> referencevalues, bool addincrementalprices, System.Globalization.CultureInfo locale, ref double cost, ref double price)
        {
            // The symbols must exist before CalculateValueHelper reads them.
            EvaluateSymbols(locale);//locale for parsing things like 3,23

			double[] opts = variablevalues.Copy();
			AdjustForConditionalPrice(ref opts);

            //scalar evaluation
            double[] varcodes = opts.Select((v, a) => v == double.Epsilon ? v : v.ToLevelCode(exercise.AttributeInfo.GetAttributeLevelValues(a))).ToArray();

            // Codes are compared with a tolerance, so nearly equal fractional codes share one
            // cache entry.
            double[] orgcombovalues;
            // The incremental-prices flag is appended so results with and without them are cached apart.
            double[] combokey = varcodes.Concat(new[] { addincrementalprices ? 1.0 : 0.0 }).ToArray();

            if (evaluatedcombos. TryGetValue(combokey, out orgcombovalues))

            {
                //no price stuff
                cost = orgcombovalues[0];
                price = orgcombovalues[1];
            }
            else
            {
                double orgtotalcost = 0;
                double orgtotalprice = 0;

                EnsurePriceAttributes(exercise);
                // A second key, without the price-attribute positions, caches the table totals on
                // their own. Configurations that differ only in their entered prices then share
                // the table work. For codes [0,2,1.5] with price attribute 2 and the flag 1, the
                // full key is [0,2,1.5,1] and this key is [0,2,1].
                var keep = combokey.Where((x, i) => !this.priceattributes.Contains(i)).ToArray();
                //with price removed.
                double[] onlyprice;
                if (evaluatedcombos.TryGetValue(keep, out onlyprice))
                {
                    orgtotalcost = onlyprice[0];
                    orgtotalprice = onlyprice[1];
                }
                else
                {

                    foreach (PricingTable ptable in tables)
                    {
                        // Incremental-price tables count only when the caller asks for them; Cost
                        // and all other table types always count.
                        if (ptable.Type != PricingTableType.IncrementalPrice || addincrementalprices)
                        {
                            double tableval = 0;

                            // Table evaluation is serialized across threads, while the cache
                            // itself is a concurrent dictionary.
                            lock (evallock)
                            {
                                CalculateValue(varcodes, ptable, exercise, referencevalues, locale, ref tableval);
                            }
                            if (ptable.Type == PricingTableType.Cost)
                                orgtotalcost += tableval;
                            else
                                orgtotalprice += tableval;
                        }
                    }
                    // When a table reads the share, the total depends on the share as well as on
                    // the codes, so neither key is stored.
                    if (!this.HasShareReferenceInTables)
                        evaluatedcombos[keep] = new[] { orgtotalcost, orgtotalprice };
                }

                // Entered prices are added after the table-only entry is cached, so that entry
                // never contains them.
                foreach (int priceatt in this.priceattributes)
                    if (variablevalues[priceatt] != double.Epsilon)
                        orgtotalprice += variablevalues[priceatt];
                if (!this.HasShareReferenceInTables)
                    evaluatedcombos[combokey] = new[] { orgtotalcost, orgtotalprice };
                cost = orgtotalcost;
                price = orgtotalprice;
            }
        }
		/// <summary>
		/// Blends a table's value for fractional level codes by multilinear interpolation over the
		/// surrounding integer levels. If any participating code equals double.Epsilon (the "not
		/// available" marker), the value stays 0 and the table contributes nothing, unless the
		/// table holds rows for the not-available level (-1) of that attribute, which are then read.
		/// </summary>
		private void CalculateValue(double[] variablecodes, IPricingTable table, Conjoint.IConjointExerciseInfo exercise, Dictionary<string, double> referencevalues, System.Globalization.CultureInfo locale, ref double value)
        {
            // A zero result means this table contributes nothing to the total.
            value = 0;

            // A copy, so that the caller's codes, which key the cache, keep the marker.
            variablecodes = variablecodes.Copy();
            double[] samples = new double[table.AttributeCount];
            for (int i = 0; i < table.AttributeCount; i++)
            {
                // Codes are read through the table's participating-attribute indices, so entry i
                // of samples belongs to the table's i-th dimension.
                double val = variablecodes[table.ParticipatingAttributes[i]];

                //If price =NA, return NA, scalar, not PI
                if (val == double.Epsilon)
                {
                    // Tables for attributes that alternative-specific rules can leave out hold
                    // rows for the not-available level.
                    if (!Enumerable.Range(0, table.TupleCount).Any(t => table.GetTuple(t)[i] == -1))
                        return;
                    // Switching the marker to -1 lets the lookup read the not-available rows. Its
                    // fractional part is 0, so this dimension is never blended.
                    val = variablecodes[table.ParticipatingAttributes[i]] = -1;
                }
                // The fractional part of the code sets the interpolation weight: a code of 1.25
                // gives 0.25.
                samples[i] = val - Math.Floor(val);
            }

            // If every code is a whole level, a single cell lookup gives the answer with no
            // blending.
            if (samples.All(p => p == 0))
            {
                CalculateValueHelper(variablecodes, table,  exercise, referencevalues, locale, ref value);
                return;
            }

            // The enumerator is given two choices per dimension, so each vector it yields picks
            // floor (0) or ceiling (1) for every dimension. With one dimension at code 1.25, where
            // A(1)=10 and A(2)=20, the sum is 10·0.75 + 20·0.25 = 12.5.
            foreach (int[] roundingvector in CombinationEnumerator<int>.Create(Enumerable.Repeat(2, table.AttributeCount).ToArray()).GetCombinations())
            {

                double val = 0;
				CalculateValueHelper(variablecodes, table, exercise, referencevalues, roundingvector, locale, ref val);

                //We simulated the GetValue with floor/ceiling all dimensions instead of the rounding vector.
                //Now we have to compensate so we get the right value.
                //The value val = (e.g.TableValue(ceil(1.1),floor(1.1)
                //We want to adjust by taking 25% value of (ceil(1)-1.1 , floor(1)-1.1 ,floor(1.9)-1.9 , ceil(1.9)-1.9)
                //E.g. A(1,2) = 10 A(1,3)=20 VAL:value of f(1.4,1.2)=(10* .6*.8)+(10 * .4*.8)+(20*.6*.2)+(10*.4*.2) (10+20+10+4)
                for (int i = 0; i <samples.Count();i++)
                {
                    // The floor corner is weighted by 1 - fraction and the ceiling corner by the
                    // fraction. A whole-number dimension has a fraction of 0, so its ceiling
                    // corners get weight 0 and the sum stays correct.
                    if (roundingvector[i] == 0)
                    {
                        val *= (1 -samples[i]);
                    }
                    else
                    {
                        val *= samples[i];
                    }
                }
                value+= val;
            }
        }
        /// <summary>
        /// Looks up the cell for the given integer codes and evaluates its expression against every
        /// resolved symbol plus the reference values. A failed evaluation throws with the parser's
        /// message.
        /// </summary>
        private void CalculateValueHelper(double[] variablecodes, IPricingTable table, Conjoint.IConjointExerciseInfo exercise, Dictionary<string, double> referencevalues, System.Globalization.CultureInfo locale, ref double value)
        {
			int[] tablevals = new int[table.AttributeCount];
            for (int i = 0; i < table.AttributeCount; i++)
                tablevals[i] = Convert.ToInt32(variablecodes[table.ParticipatingAttributes[i]]);

            string tableval = table.GetValue(tablevals);

            // Unresolved variables are left out, so a formula that uses one fails as an unknown
            // name.
            Dictionary<string, double> localsymbols = this.symbols.Where(s => s.Value.HasValue).ToDictionary(k => k.Key, v => v.Value.Value);

            if (referencevalues != null)
                referencevalues.ToList().ForEach(x => localsymbols.Add(x.Key, x.Value));

            ExpressionResult result = ExpressionParser.Evaluate(tableval, localsymbols, locale);

            if (result.HasValue)
                value = result.Value;
            else
                throw new Exception(result.Error);
        }
        /// <summary>
        /// Snaps only the table's participating codes to floor or ceiling, following the rounding
        /// vector, on a copy of the array, and then does a plain cell lookup.
        /// </summary>
        private void CalculateValueHelper(double[] variables, IPricingTable table, Conjoint.IConjointExerciseInfo exercise, Dictionary<string, double> referencevalues, int[] roundingvector, System.Globalization.CultureInfo locale, ref double value)
        {
            double[] varlevels = variables.Copy();
            for (int i = 0; i < table.AttributeCount; i++)
            {
                if (roundingvector[i] == 0)
                {
                    varlevels[table.ParticipatingAttributes[i]] = Math.Floor(varlevels[table.ParticipatingAttributes[i]]);
                }
                else
                {
                    varlevels[table.ParticipatingAttributes[i]] = Math.Ceiling(varlevels[table.ParticipatingAttributes[i]]);
                }
            }
            this.CalculateValueHelper(varlevels, table,  exercise, referencevalues, locale,ref value);
        }

		#endregion

		#region Debug

		/// <summary>
		/// Lists every cache key in order, with its stored totals, both to the trace output and as
		/// the return value. Keys include the table-only entries, which are shorter.
		/// </summary>
		internal string DumpPricingTable()
		{
			StringBuilder b = new StringBuilder();
            foreach (double[] key in this.evaluatedcombos.Keys.OrderBy(x => x, new DoubleArrayComparer()))
            {
                b.AppendFormat("[{0}",key[0]);
				for (int i =1;i<key.Length;i++)
					b.AppendFormat(",{0}",key[i]);
                // Totals are stored as {cost, price}, so index 1 is printed as the price and index
                // 0 as the cost.
                b.AppendLine("] price={0}, cost={1}", this.evaluatedcombos[key][1], this.evaluatedcombos[key][0]);
            }
			Trace.WriteLine(b.ToString());
			return b.ToString();
		}

		#endregion

		#region Xml

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects the variables element before the tables element, the order WriteXml produces. An
		/// empty element leaves the instance as constructed.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			bool wasempty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (wasempty)
				return;

			reader.ReadStartElement("UserDefinedVariables");
			XmlSerializer variablesserializer = new XmlSerializer(typeof(UserVariableDictionary));
			// The whole variable dictionary is replaced, so the market size entry comes from the
			// XML instead of the constructor default.
			this.userdefinedvariables = (UserVariableDictionary)variablesserializer.Deserialize(reader);
			reader.ReadEndElement();

			reader.ReadStartElement("Tables");
			XmlSerializer tablearrayserializer = new XmlSerializer(typeof(PricingTable[]));
			PricingTable[] pricingtablearr = (PricingTable[])tablearrayserializer.Deserialize(reader);
			// When no table array is read back, the current list of tables is kept.
			if (pricingtablearr != null)
				this.tables = pricingtablearr.ToList();
			reader.ReadEndElement();

			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("UserDefinedVariables");
			XmlSerializer variablesserializer = new XmlSerializer(typeof(UserVariableDictionary));
			variablesserializer.Serialize(writer, this.UserDefinedVariables);
			writer.WriteEndElement();

			writer.WriteStartElement("Tables");
			XmlSerializer tablearrayserializer = new XmlSerializer(typeof(PricingTable[]));
			tablearrayserializer.Serialize(writer, tables.ToArray());
			writer.WriteEndElement();
		}

		#endregion

		#endregion

	    private class KeyEqualityComparer : IEqualityComparer<double[]>
	    {
	        /// <summary>
	        /// Two keys match when they have the same length and every pair of elements differs by
	        /// at most 1e-10.
	        /// </summary>
	        public bool Equals(double[] x, double[] y)
	        {
	            if (x.Count() != y.Count())
	                return false;
	            for (int i = 0; i < x.Count(); i++)
	            {
	                if (Math.Abs(x[i] - y[i]) > 0.0000000001)
	                    return false;
	            }
	            return true;
        }

            /// <summary>
            /// Combines the hash codes of the elements with an XOR reduction.
            /// </summary>
            public int GetHashCode(double[] obj)
            {
                return  obj.Select(k=>k.GetHashCode()).Xor();
            }
        }
	}
}
