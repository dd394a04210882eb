using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation
{
    /// <summary>
    /// Contract for a set of labelled pricing tables. Tables are reached either by position or by
    /// label, so TableLabels follows the same order as the indices used by GetTable and
    /// RemoveTable. When HasIncrementalPricingTables is true, callers have to supply a base
    /// portion. When HasShareReferenceInTables is true, callers have to pass an initial share into
    /// the price calculation, or share-based changes have nothing to work from.
    /// </summary>
    public interface IPricingInfo
    {
        /// <summary>
        /// The number of tables associated with this set of pricing info
        /// </summary>
        Int32 TableCount { get; }

        /// <summary>
        /// The label associated with each table (in the order of tables)
        /// </summary>
        IEnumerable<String> TableLabels { get; }

        /// <summary>
        /// Gets a pricing table
        /// </summary>
        /// <param name="idx">Index of the table</param>
        /// <returns>The pricing table that meets the supplied index</returns>
        IPricingTable GetTable(Int32 idx);

        /// <summary>
        /// Gets a pricing table
        /// </summary>
        /// <param name="label">Label of the table</param>
        /// <returns>The pricing table that meets the supplied label</returns>
        IPricingTable GetTable(String label);
    
        /// <summary>
        /// Adds a pricing table
        /// </summary>
        /// <param name="label">Unique label that defines the new pricing table</param>
        /// <param name="participatingattributes">Cards within a pricing table</param>
        /// <param name="priceattribute">Price card within the participating attributes</param>
        /// <param name="attinfo">Instance of the attribute information as defined by the parent model</param>
        /// <returns>A new pricing table</returns>
        IPricingTable AddTable(String label, Int32[] participatingattributes, Int32 priceattribute, IAttributeInfo attinfo);

        /// <summary>
        /// Removes a pricing table
        /// </summary>
        /// <param name="idx">The index of the table being removed</param>
        void RemoveTable(Int32 idx);

        /// <summary>
        /// Removes a pricing table
        /// </summary>
        /// <param name="label">The label of the table being removed</param>
        void RemoveTable(String label);

        /// <summary>
        /// Gets a dictionary of "userdefined" variables that can be created by name 
        /// and set/get values through XML tags.
        /// </summary>
        IUserVariableDictionary UserDefinedVariables { get; }

        /// <summary>
        /// Gets whether any of our pricing tables have incremental pricing tables.
        /// If so, GetTotalPrice() requires a baseportion argument.
        /// </summary>
        bool HasIncrementalPricingTables { get; }

        /// <summary>
        /// Gets whether any changes in price as a resultof a price change are based on a share reference. 
        /// If so, someone (OSD, the page or something) needs to supply us with an initial share in the call to GetTotalPrice()).
        /// </summary>
        bool HasShareReferenceInTables { get; }
    }

    /// <summary>
    /// Evaluation side of a pricing set. Call Reset for the exercise before any evaluation so that
    /// results from an earlier pass are not carried over. The overloads of EvaluateSingle that
    /// leave out share are meant for tables with no share reference; where
    /// HasShareReferenceInTables is true, use the overload that takes share. For
    /// EvaluatePriceCheck, the reference values and market size matter only when the tables depend
    /// on share, and otherwise they are placeholders. Each entry of its result maps an attribute slot to an array
    /// holding the original price and the new price. The cost and price parameters are passed by
    /// ref and carry the results back to the caller.
    /// </summary>
    public interface IPricingEvaluator : IPricingInfo
    {
        /// <summary>
        /// Reset the status of this interface to 'pre-evaluation'
        /// </summary>
        void Reset(IConjointExerciseInfo exercise);

        /// <summary>
        /// Evaluate the market size for the supplied exercise
        /// The value comes directly from the pricing tables (each reflects the same initial market size)
        /// </summary>
        Double EvaluateMarketSize(System.Globalization.CultureInfo locale);

        /// <summary>
        /// Evaluates a single set of prices and returns a cost and a price
        /// </summary>
        /// <param name="variablevalues">Array (indexed as in data import) that contains the variables as collected</param>
        /// <param name="exercise">The exercise information</param>
        /// <param name="addincrementalprices">Whether or not to add the incremental prices</param>
        /// <param name="locale">Culture info used to locate the file</param>
        /// <param name="cost">Returns the calculated cost</param>
        /// <param name="price">Returns the calculated price</param>       
        void EvaluateSingle(Double[] variablevalues, IConjointExerciseInfo exercise, Boolean addincrementalprices, System.Globalization.CultureInfo locale, ref Double cost, ref Double price);

        /// <summary>
        /// Evaluates a single set of prices and returns a cost and a price
        /// </summary>
        /// <param name="variablevalues">Array (indexed as in data import) that contains the variables as collected</param>
        /// <param name="share">For calculations involving share, the initial share before the change. Can be 0, if no calculations involving share.</param>
        /// <param name="exercise">The exercise information</param>
        /// <param name="addincrementalprices">Whether or not to add the incremental prices</param>
        /// <param name="locale">Culture info used to locate the file</param>
        /// <param name="cost">Returns the calculated cost</param>
        /// <param name="price">Returns the calculated price</param>       
        void EvaluateSingle(Double[] variablevalues, Double share, IConjointExerciseInfo exercise, Boolean addincrementalprices, System.Globalization.CultureInfo locale, ref Double cost, ref Double price);

        /// <summary>
        /// Evaluates prices for the supplied variable values
        /// </summary>
        /// <param name="variablevalues">Array (indexed as in data import) that contains the variables as collected</param>
        /// <param name="exercise">The exercise information</param>   
        /// <param name="locale">Culture info used to locate the file</param>
        /// <returns>A mapping of index -> price for sample price check</returns>
        Dictionary<Int32, Double> EvaluatePrices(Double[] variablevalues, IConjointExerciseInfo exercise, System.Globalization.CultureInfo locale);

        /// <summary>
        /// Evaluates prices for the supplied variable values (for price check simulators)
        /// </summary>
        /// <param name="variablevalues">Array (indexed as in data import) that contains the variables as collected</param>
        /// <param name="referencevalues">The values the table formulas reach by name, such as the initial share before the change (Reserved_Share_Value). If no share change, just dummy values.</param>
        /// <param name="marketsize">For calculations involving share, the initial overall market size before the change. If no share change, just a dummy value.</param>
        /// <param name="exercise">The exercise information</param>   
        /// <param name="locale">Culture info used to locate the file</param>
        /// <returns>
        /// A mapping of attribute slot #/original price/new price for price check 
        /// </returns>
        Dictionary<String, Double[]> EvaluatePriceCheck(Double[] variablevalues, Dictionary<String, Double> referencevalues, Double marketsize, IConjointExerciseInfo exercise, System.Globalization.CultureInfo locale);
    }

}
