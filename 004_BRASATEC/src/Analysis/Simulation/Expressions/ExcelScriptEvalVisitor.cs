using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// Evaluates a parsed ExcelScript formula. Each node gives a double or a bool; a bool counts
	/// as 1 or 0 in arithmetic and a number as true when it is not 0. A node that fails gives a
	/// string holding the error, or null when a name is not in the symbol table, and the failure
	/// is handed up unchanged. The functions are IF(condition, then, [else]), AND, OR, NOT, MIN,
	/// MAX, SUM, ABS and ROUND(value, digits); their names are not case-sensitive.
	/// </summary>
	internal class ExcelScriptEvalVisitor : ExcelScriptBaseVisitor<object>
	{
		private readonly ExcelScriptSymbolTable symboltable;
		private readonly IDictionary<string, double> variables;
		private readonly CultureInfo locale;

		public ExcelScriptEvalVisitor(ExcelScriptSymbolTable symboltable, IDictionary<string, double> variables, CultureInfo locale)
		{
			this.symboltable = symboltable;
			this.variables = variables;
			this.locale = locale;
		}

		public override object VisitFormula([NotNull] ExcelScriptParser.FormulaContext context)
		{
			return Visit(context.expression());
		}

		public override object VisitParenExpression([NotNull] ExcelScriptParser.ParenExpressionContext context)
		{
			return Visit(context.expression());
		}

		public override object VisitNumberLiteral([NotNull] ExcelScriptParser.NumberLiteralContext context)
		{
			return Convert.ToDouble(context.GetText(), locale);
		}

		public override object VisitBooleanLiteral([NotNull] ExcelScriptParser.BooleanLiteralContext context)
		{
			return context.True() != null;
		}

		public override object VisitIdentifierExpression([NotNull] ExcelScriptParser.IdentifierExpressionContext context)
		{
			string name = context.Identifier().GetText();
			if (!symboltable.Contains(name))
				return null;
			return variables[name];
		}

		public override object VisitUnarySignExpression([NotNull] ExcelScriptParser.UnarySignExpressionContext context)
		{
			object operand = Visit(context.operation());
			if (IsError(operand))
				return operand;
			double value = ToNumber(operand);
			return context.GetChild(0).GetText() == "-" ? -value : value;
		}

		/// <summary>
		/// Visits the two operands of a binary expression (children 0 and 2); false when one of
		/// them is an error, which is then given as the error.
		/// </summary>
		private bool TryVisitOperands(IParseTree context, out object left, out object right, out object error)
		{
			right = null;
			left = error = Visit(context.GetChild(0));
			if (IsError(left))
				return false;
			right = error = Visit(context.GetChild(2));
			return !IsError(right);
		}

		public override object VisitMulDivPowModExpression([NotNull] ExcelScriptParser.MulDivPowModExpressionContext context)
		{
			if (!TryVisitOperands(context, out object left, out object right, out object error))
				return error;
			double a = ToNumber(left);
			double b = ToNumber(right);
			switch (context.GetChild(1).GetText())
			{
				case "*":
					return a * b;
				case "^":
					return Math.Pow(a, b);
				default:
					if (b == 0)
						return "Division by zero.";
					// '%' is the remainder of the division, with the sign of the dividend.
					return context.GetChild(1).GetText() == "/" ? a / b : a % b;
			}
		}

		public override object VisitAddSubExpression([NotNull] ExcelScriptParser.AddSubExpressionContext context)
		{
			if (!TryVisitOperands(context, out object left, out object right, out object error))
				return error;
			return context.GetChild(1).GetText() == "+" ? ToNumber(left) + ToNumber(right) : ToNumber(left) - ToNumber(right);
		}

		public override object VisitCompareExpression([NotNull] ExcelScriptParser.CompareExpressionContext context)
		{
			if (!TryVisitOperands(context, out object left, out object right, out object error))
				return error;
			double a = ToNumber(left);
			double b = ToNumber(right);
			switch (context.GetChild(1).GetText())
			{
				case "<":
					return a < b;
				case ">":
					return a > b;
				case "<=":
					return a <= b;
				default:
					return a >= b;
			}
		}

		public override object VisitEqualCompareExpression([NotNull] ExcelScriptParser.EqualCompareExpressionContext context)
		{
			if (!TryVisitOperands(context, out object left, out object right, out object error))
				return error;
			// Two booleans are compared as booleans; otherwise both sides are compared as numbers.
			bool equal = left is bool && right is bool ? (bool)left == (bool)right : ToNumber(left) == ToNumber(right);
			return context.GetChild(1).GetText() == "=" ? equal : !equal;
		}

		public override object VisitFunctionCallExpression([NotNull] ExcelScriptParser.FunctionCallExpressionContext context)
		{
			string name = context.Identifier().GetText().ToUpperInvariant();
			IParseTree[] arguments = context.arguments().expressionList()?.expression() ?? new IParseTree[0];

			if (name == "IF")
			{
				// Only the branch that the condition selects is evaluated.
				if (arguments.Length < 2 || arguments.Length > 3)
					return string.Format("The function '{0}' requires 2 or 3 arguments.", name);
				object condition = Visit(arguments[0]);
				if (IsError(condition))
					return condition;
				if (ToBoolean(condition))
					return Visit(arguments[1]);
				return arguments.Length == 3 ? Visit(arguments[2]) : false;
			}

			var values = new List<object>();
			foreach (IParseTree argument in arguments)
			{
				object value = Visit(argument);
				if (IsError(value))
					return value;
				values.Add(value);
			}

			switch (name)
			{
				case "AND":
				case "OR":
				case "MIN":
				case "MAX":
				case "SUM":
					if (values.Count == 0)
						return string.Format("The function '{0}' requires at least 1 argument.", name);
					break;
				case "NOT":
				case "ABS":
					if (values.Count != 1)
						return string.Format("The function '{0}' requires exactly 1 argument.", name);
					break;
				case "ROUND":
					if (values.Count != 2)
						return string.Format("The function '{0}' requires exactly 2 arguments.", name);
					break;
				default:
					return string.Format("The function '{0}' is not supported.", context.Identifier().GetText());
			}

			switch (name)
			{
				case "AND":
					return values.All(ToBoolean);
				case "OR":
					return values.Any(ToBoolean);
				case "NOT":
					return !ToBoolean(values[0]);
				case "MIN":
					return values.Min(ToNumber);
				case "MAX":
					return values.Max(ToNumber);
				case "SUM":
					return values.Sum(ToNumber);
				case "ABS":
					return Math.Abs(ToNumber(values[0]));
				default:
					return Math.Round(ToNumber(values[0]), (int)ToNumber(values[1]), MidpointRounding.AwayFromZero);
			}
		}

		private static bool IsError(object value)
		{
			return !(value is double || value is bool);
		}

		private static double ToNumber(object value)
		{
			if (value is bool)
				return (bool)value ? 1 : 0;
			return (double)value;
		}

		private static bool ToBoolean(object value)
		{
			if (value is double)
				return (double)value != 0;
			return (bool)value;
		}
	}
}
