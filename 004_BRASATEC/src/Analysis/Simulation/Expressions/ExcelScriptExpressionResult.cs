/*
 * Holds the outcome of evaluating an expression. The internal Create overloads produce either a
 * value with HasValue true and no error, or an error message with HasValue false and Value 0.
 */
using System;
namespace BRASATEC.Analysis.Simulation.Expressions
{
    public class ExcelScriptExpressionResult
    {
        public Boolean HasValue { get; private set; }

        public Double Value { get; private set; }

        public String Error { get; private set; }

        internal static ExcelScriptExpressionResult Create(Double value) { return new ExcelScriptExpressionResult { HasValue = true, Value = value, Error = null }; }

        internal static ExcelScriptExpressionResult Create(String error) { return new ExcelScriptExpressionResult { HasValue = false, Value = 0, Error = error }; }
    }
}
