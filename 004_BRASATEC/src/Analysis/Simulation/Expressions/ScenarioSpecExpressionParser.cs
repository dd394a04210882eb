/*
 * Turns a scenario field formula into numbers. Evaluate swaps mapped label names in the text for
 * their values, lexes and parses it with the ScenarioSpec grammar, and walks the tree with a
 * visitor. The visitor folds literals, ranges and function calls into one result, which becomes a
 * ScenarioSpecExpressionResult or an error message. Parser errors are collected by a listener and
 * rethrown as ScenarioSpecException, while the lexer listener throws at once; Evaluate catches
 * every exception and rewrites some known grammar messages into user-facing text.
 * ParseSyntaxHighlighting only lexes the text and runs a token state machine to report which
 * function argument is being typed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;
using System.Diagnostics;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// Carries one of three shapes: a single Value, a sorted Values set with optional Increment and
	/// Default, or only an Error message.
	/// </summary>
	public class ScenarioSpecExpressionResult
	{
		public double? Default { get; private set; }
		public double? Increment { get; private set; }
		public double? Value { get; private set; }
		public double[] Values { get; private set; }
		/// <summary>
		/// The function the formula calls, in upper case; null when it calls none.
		/// </summary>
		public string ExpressionType { get; internal set; }

		public string Error { get; private set; }

		internal static ScenarioSpecExpressionResult Create(double value) => new ScenarioSpecExpressionResult() { Value = value };

		/// <summary>
		/// Values are de-duplicated and sorted ascending, so {5, 1, 5, 3} becomes {1, 3, 5}; a null
		/// sequence stays null, as with a DefaultValue-only formula.
		/// </summary>
		internal static ScenarioSpecExpressionResult Create(IEnumerable<double> values, double? increment, double? defaultvalue) => new ScenarioSpecExpressionResult()
		{
			Values = values?.Distinct().OrderBy(x => x).ToArray(),
			Increment = increment,
			Default = defaultvalue
		};

		internal static ScenarioSpecExpressionResult Create(string error) => new ScenarioSpecExpressionResult() { Error = error };
	}

	public static class ScenarioSpecExpressionParser
	{
		/// <summary>
		/// Returns the parse tree or throws ScenarioSpecException; label substitution happens on
		/// the text before lexing, so the grammar only ever sees numbers in place of mapped names.
		/// </summary>
		private static IParseTree Parse(string spec, IDictionary<string, double> valuemappings, CultureInfo locale)
		{
			if (valuemappings != null)
			{
				// Keys are replaced longest first, so that when one mapped name is contained in a
				// longer one, the longer name is substituted before the shorter one can rewrite
				// part of it.
				foreach (string key in valuemappings.Keys.OrderByDescending(k => k.Length))
				{
					spec = spec.ReplaceWord(key, valuemappings[key].ToString(locale), locale, new char[] { '=', '-', '(', ')' });
				}
				// Quotes are stripped only when mappings are given.
				spec = spec.Replace("\"", "");
			}

			var inputStream = new AntlrInputStream(spec);
			var lexer = new ScenarioSpecLexer(inputStream, locale);
			var commonTokenStream = new CommonTokenStream(lexer);
			var parser = new ScenarioSpecParser(commonTokenStream);
			// Drops the default console listener so syntax errors reach only the listener added
			// below.
			parser.RemoveErrorListeners();

			var errorListener = new ScenarioSpecErrorListener();
			parser.AddErrorListener(errorListener);

			var lexerErrorListener = new ScenarioSpecLexerErrorListener();
			// The lexer listener throws from inside parser.spec() as tokens are fetched, so a
			// lexer error aborts the parse before the parser listener is checked.
			lexer.AddErrorListener(lexerErrorListener);

			// The parser listener does not stop parsing; it keeps only the last error it saw, and
			// that one is thrown below.
			var tree = parser.spec();

			if (errorListener.DidParseError)
			{
				throw new ScenarioSpecException(errorListener.ErrorMessage, errorListener.ErrorCharacterIndex);
			}

			return tree;
		}

		/// <summary>
		/// Does not throw for formula errors: any exception from parsing or visiting becomes a
		/// result whose Error holds a message meant for the user.
		/// </summary>
		public static ScenarioSpecExpressionResult Evaluate(string spec, IDictionary<string, double> valuemappings, CultureInfo locale)
		{
			try
			{
				var tree = Parse(spec.Copy(), valuemappings, locale);
				ScenarioSpecVisitorResult output = new ScenarioSpecEvalVisitor(locale, valuemappings).Visit(tree);

				// Exactly one value gives a Value result; otherwise the values, increment and
				// default are kept. "=Range(2,2)" gives Values {2, 2}, count 2, so it becomes
				// Values {2} after Create removes the duplicate rather than Value 2.
				var result = output.Values?.Count() == 1 ? ScenarioSpecExpressionResult.Create(output.Values.Single()) : ScenarioSpecExpressionResult.Create(output.Values, output.Increment, output.DefaultValue);
				result.ExpressionType = output.FunctionName;
				return result;
			}
			catch (Exception ex)
			{
				string errormessage = ex.Message;
				// These comparisons match the exact message text produced by the ANTLR parser, so
				// they depend on the grammar's token names such as IntegerLiteral.
				if (errormessage == "missing {IntegerLiteral, FloatingPointLiteral} at ')'")
				{
					errormessage = string.Format("The formula '{0}' has a blank value as an argument.", spec);
				}
				if (errormessage.StartsWith("extraneous input") || errormessage.StartsWith("mismatched input"))
				{
					// The original spec text, not the substituted one, decides which message is
					// used, with a case-insensitive prefix test.
					if (spec.ToLower().StartsWith("range") || spec.ToLower().StartsWith("defaultvalue"))
					{
						errormessage = string.Format("'{0}' could not be recognized.  Function names must be preceded by '='.", spec);
					}
					else if (spec.ToLower().StartsWith("=range") || spec.ToLower().StartsWith("=defaultvalue"))
					{
						errormessage = string.Format("The formula '{0}' has an invalid value as an argument.", spec);
					}
					else if (errormessage.StartsWith("mismatched input ','") || errormessage.StartsWith("extraneous input '-' expecting {<EOF>, ListSeparator}"))
					{
						errormessage = "'" + spec + "' could not be recognized.  Fields with multiple declarations must be preceded by '='.";
					}
					else
					{
						errormessage = "'" + spec + "' could not be recognized as a label, value or function.  Function names must be preceded by '='.";
					}
				}
				if (errormessage == "missing ')' at '<EOF>'")
				{
					errormessage = string.Format("The formula '{0}' has a missing closing paren.", spec);
				}
				return ScenarioSpecExpressionResult.Create(errormessage);
			}
		}

		/// <summary>
		/// Returns -1 unless the text ends inside an open Range or DefaultValue call; then it
		/// returns the zero-based index of the argument being typed. If the lexer gives "=",
		/// "range", "(", "1", ",", EOF, the index reaches 0 at the paren and 1 at the separator, so
		/// 1 is returned.
		/// </summary>
		public static int ParseSyntaxHighlighting(string spec, IDictionary<string, double> valuemappings, CultureInfo locale)
		{
			if (valuemappings != null)
			{
				foreach (string key in valuemappings.Keys)
				{
					spec = spec.ReplaceWord(key, valuemappings[key].ToString(locale), locale, new char[] { '=', '-', '(', ')' });
				}
				spec = spec.Replace("\"", "");
			}

			string listSeparator = locale.TextInfo.ListSeparator;
			string decimalSeparator = locale.NumberFormat.NumberDecimalSeparator;
			// When both separators are commas, ';' separates arguments so "1,5" still reads as a
			// single number; the visitor constructor applies the same rule.
			if (listSeparator == "," && decimalSeparator == ",")
			{
				listSeparator = ";";
			}

			var inputStream = new AntlrInputStream(spec);
			var lexer = new ScenarioSpecLexer(inputStream, locale);
			var commonTokenStream = new CommonTokenStream(lexer);
			// Fill reads every token up to EOF; no parser runs here, so grammar errors are never
			// reported by this method.
			commonTokenStream.Fill();

			var tokens = new List<string>();
			for (int i = 0; i < commonTokenStream.Size; i++)
			{
				// Lower-casing lets function names match case-insensitively; the EOF token's text
				// becomes "<eof>", which the loop skips.
				tokens.Add(commonTokenStream.Get(i).Text.ToLower());
			}

			int errorcharindex = -1;
			string state = "notinfunction";

			try
			{
				for (int i = 0; i < tokens.Count(); i++)
				{
					string symbol = tokens[i].Trim();
					// Whitespace tokens leave the state unchanged.
					if (!string.IsNullOrWhiteSpace(symbol))
					{
						if (state == "notinfunction" && symbol == "=")
						{
							state = "functionstart";
						}
						else if (state == "functionstart" && symbol == "range")
						{
							state = "rangefunctionstart";
						}
						else if (state == "rangefunctionstart" && symbol == "(")
						{
							state = "rangefunctionstartparen";
							// Counter goes from -1 to 0 on the opening paren, so it names the
							// first argument.
							errorcharindex++;
						}
						else if (state == "rangefunctionstartparen" && symbol.IsNumber(locale, false))
						{
							state = "rangefunctionargument";
						}
						else if (state == "rangefunctionargument" && symbol == listSeparator)
						{
							state = "rangefunctionargumentseparator";
							errorcharindex++;
						}
						else if (state == "rangefunctionargumentseparator" && symbol.IsNumber(locale, false))
						{
							state = "rangefunctionargument";
						}
						else if (state == "rangefunctionargument" && symbol == ")")
						{
							state = "rangefunctionend";
							// A closed call resets to -1, meaning nothing to highlight.
							errorcharindex = -1;
						}
						else if (state == "rangefunctionend")
						{
							state = "notinfunction";
						}
						else if (state == "functionstart" && symbol == "defaultvalue")
						{
							state = "defaultvaluefunctionstart";
						}
						else if (state == "defaultvaluefunctionstart" && symbol == "(")
						{
							state = "defaultvaluefunctionstartparen";
							errorcharindex++;
						}
						else if (state == "defaultvaluefunctionstartparen" && symbol.IsNumber(locale, false))
						{
							state = "defaultvaluefunctionargument";
						}
						else if (state == "defaultvaluefunctionargument" && symbol == ")")
						{
							state = "defaultvaluefunctionend";
							errorcharindex = -1;
						}
						else if (state == "defaultvaluefunctionend")
						{
							state = "notinfunction";
						}
						else if (symbol != "<eof>")
						{
							throw new Exception("invalid input");
						}
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
				state = "notinfunction";
				errorcharindex = -1;
			}

			return errorcharindex;
		}

		private class ScenarioSpecVisitorResult
		{
			public double[] Values { get; set; }
			public double? DefaultValue { get; set; }
			public double? Increment { get; set; }
			public string FunctionName { get; set; }
		}

		/// <summary>
		/// Each visit returns a ScenarioSpecVisitorResult; results of sibling nodes are merged by
		/// AggregateResult, so argument lists arrive as one Values array in source order.
		/// </summary>
		private class ScenarioSpecEvalVisitor : ScenarioSpecBaseVisitor<ScenarioSpecVisitorResult>
		{
			private CultureInfo locale = CultureInfo.InvariantCulture;
			private char listseparator = ',';
			private char decimalseparator = '.';
			private Dictionary<string, double> valuemappings = new Dictionary<string, double>();

			public ScenarioSpecEvalVisitor(CultureInfo locale, IDictionary<string, double> valuemappings)
			{
				this.locale = locale;
				// Only the first character of each locale separator is kept.
				this.listseparator = locale.TextInfo.ListSeparator[0];
				this.decimalseparator = locale.NumberFormat.NumberDecimalSeparator[0];
				// A null mapping leaves the dictionary empty, as Parse also accepts no mappings.
				if (valuemappings != null) this.valuemappings = new Dictionary<string, double>(valuemappings);
				if (this.listseparator == ',' && this.decimalseparator == ',')
				{
					this.listseparator = ';';
				}
			}

			public override ScenarioSpecVisitorResult VisitNotAvailable([NotNull] ScenarioSpecParser.NotAvailableContext context)
			{
				Trace.WriteLine("VisitNotAvailable");
				// A not-available node yields double.Epsilon as its single value, so alone it
				// reaches Evaluate as Value = double.Epsilon.
				return new ScenarioSpecVisitorResult() { Values = new double[] { double.Epsilon } };
			}

			public override ScenarioSpecVisitorResult VisitNumberliteral([NotNull] ScenarioSpecParser.NumberliteralContext context)
			{
				Trace.WriteLine("VisitNumberliteral");
				// The literal is converted with the field's locale, so "2,5" in a comma-decimal
				// culture gives 2.5.
				return new ScenarioSpecVisitorResult() { Values = new double[] { Convert.ToDouble(context.GetText(), locale) } };
			}

#pragma warning disable HAA0101
			/// <summary>
			/// Child 0 and child 2 are the bounds; the bounds are swapped when reversed, unlike the
			/// Range function, which rejects that.
			/// </summary>
			public override ScenarioSpecVisitorResult VisitSimpleRangeExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionContext context)
			{
				Trace.WriteLine("VisitSimpleRangeExpression");
				var minresult = Visit(context.GetChild(0));
				var maxresult = Visit(context.GetChild(2));

				double min = Math.Min(minresult.Values.Single(), maxresult.Values.Single());
				double max = Math.Max(minresult.Values.Single(), maxresult.Values.Single());

				List<double> values = new List<double>();
				values.Add(min);
				values.Add(max);

				// Mapped values strictly between the bounds are added: bounds 5 and 1 with
				// mappings {3, 9} give {1, 5, 3}.
				foreach (var kvp in valuemappings)
				{
					if (kvp.Value > min && kvp.Value < max)
					{
						values.Add(kvp.Value);
					}
				}

				return new ScenarioSpecVisitorResult()
				{
					Values = values.ToArray()
				};
			}

			public override ScenarioSpecVisitorResult VisitFunctionExpression([NotNull] ScenarioSpecParser.FunctionExpressionContext context)
			{
				Trace.WriteLine("VisitFunctionExpression");

				// Child 0 is the function-name token and child 1 its argument list, whose values
				// are merged by AggregateResult.
				var functionName = ((ITerminalNode)context.GetChild(0)).Symbol.Text.ToLower();
				var visitResult = base.Visit(context.GetChild(1));

				int argumentcount = visitResult.Values?.Count() ?? 0;
				switch (functionName)
				{
					case "range":
						{
							// Two arguments give min, max and mapped values between them; three or
							// four give a stepped series with an increment and a default.
							if (argumentcount <= 1) throw new ScenarioSpecException("The Range function requires at least 2 arguments.", context);
							if (argumentcount == 2)
							{
								double min = visitResult.Values[0];
								double max = visitResult.Values[1];

								if (min > max) throw new ScenarioSpecException("The Range function requires that the minimum is less than the maximum.", context);

								List<double> values = new List<double>();
								values.Add(min);
								values.Add(max);
								foreach (var kvp in valuemappings)
								{
									if (kvp.Value > min && kvp.Value < max)
									{
										values.Add(kvp.Value);
									}
								}

								return new ScenarioSpecVisitorResult()
								{
									Values = values.ToArray(),
									FunctionName = functionName.ToUpperInvariant()
								};
							}
							else if (argumentcount == 3 || argumentcount == 4)
							{
								// The fourth argument, when present, is the default and need not
								// lie in the range.
								double min = visitResult.Values[0];
								double max = visitResult.Values[1];
								double increment = visitResult.Values[2];
								// With three arguments the default is the minimum of the range.
								double defaultvalue = argumentcount == 3 ? min : visitResult.Values[3];

								List<double> values = new List<double>();
								values.Add(min);
								values.Add(max);
								double rangevalue = min;
								// The series starts at min and stops at the last step not above
								// max; min and max are also added first, and Create removes the
								// duplicates. "=Range(0,10,4)" gives {0, 10, 0, 4, 8}, then Values
								// {0, 4, 8, 10}, Increment 4, Default 0. An increment of zero or
								// less adds no steps.
								while (increment > 0 && rangevalue <= max)
								{
									values.Add(rangevalue);
									rangevalue += increment;
								}

								return new ScenarioSpecVisitorResult()
								{
									Values = values.ToArray(),
									Increment = increment,
									DefaultValue = defaultvalue,
									FunctionName = functionName.ToUpperInvariant()
								};
							}
							else
							{
								throw new ScenarioSpecException("The Range function cannot have more than 4 arguments.", context);
							}
						}
					case "defaultvalue":
						{
							if (argumentcount == 1)
							{
								// A DefaultValue call carries no Values, so Evaluate returns
								// Values null and only Default set.
								return new ScenarioSpecVisitorResult()
								{
									DefaultValue = visitResult.Values.Single(),
									FunctionName = functionName.ToUpperInvariant()
								};
							}
							else throw new ScenarioSpecException("The DefaultValue function requires exactly 1 argument.", context);
						}
					default:
						// Other function names fall back to visiting the children, returning their
						// merged results with FunctionName left as the children set it.
						return base.VisitFunctionExpression(context);
				}
			}
#pragma warning restore HAA0101

			/// <summary>
			/// Merges sibling results: Values are concatenated in order, and a later DefaultValue
			/// or Increment replaces an earlier one. A Range result {1, 3} followed by DefaultValue
			/// 2 gives Values {1, 3}, DefaultValue 2, FunctionName "RANGE".
			/// </summary>
			protected override ScenarioSpecVisitorResult AggregateResult(ScenarioSpecVisitorResult aggregate, ScenarioSpecVisitorResult nextResult)
			{
				Trace.WriteLine("AggregateResult");
				// A null side means that child produced nothing, such as a punctuation token, so
				// the other side is returned unchanged.
				if (aggregate == null)
				{
					return nextResult;
				}
				if (nextResult == null)
				{
					return aggregate;
				}

				ScenarioSpecVisitorResult result = new ScenarioSpecVisitorResult();
				if (aggregate.Values != null) result.Values = aggregate.Values.Copy();
				if (aggregate.DefaultValue.HasValue) result.DefaultValue = aggregate.DefaultValue;
				if (aggregate.Increment.HasValue) result.Increment = aggregate.Increment;
				if (nextResult.Values != null)
				{
					if (result.Values == null) result.Values = nextResult.Values.Copy();
					else result.Values = result.Values.Concat(nextResult.Values).ToArray();
				}
				if (nextResult.DefaultValue.HasValue) result.DefaultValue = nextResult.DefaultValue;
				if (nextResult.Increment.HasValue) result.Increment = nextResult.Increment;
				// The first function of a formula list names the whole field.
				result.FunctionName = aggregate.FunctionName ?? nextResult.FunctionName;

				return result;
			}
		}

		/// <summary>
		/// Records parser errors instead of throwing, so parsing runs to the end; DidParseError
		/// becomes true once any message has been stored.
		/// </summary>
		internal class ScenarioSpecErrorListener : BaseErrorListener
		{
			public string ErrorMessage { get; private set; }
			public int ErrorCharacterIndex { get; private set; }
			public bool DidParseError => !string.IsNullOrEmpty(ErrorMessage);

			public override void SyntaxError(IRecognizer recognizer, IToken offendingsymbol, int line, int charpositioninline, string msg, RecognitionException ex)
			{
				var ruleStack = ((Parser)recognizer).GetRuleInvocationStack();
				Trace.WriteLine("rule stack: " + ruleStack.Reverse());
				Trace.WriteLine("line " + line + ":" + charpositioninline + " at " + offendingsymbol + ": " + msg);

				// Each call overwrites the previous one, so the last error reported wins.
				ErrorCharacterIndex = charpositioninline;
				ErrorMessage = msg;
			}
		}

		internal class ScenarioSpecLexerErrorListener : IAntlrErrorListener<int>
		{
			public void SyntaxError(IRecognizer recognizer, int offendingsymbol, int line, int charpositioninline, string msg, RecognitionException ex)
			{
				// Throws at the first lexer error, so lexing stops there; the message quotes the
				// whole input stream text.
				throw new ScenarioSpecException(string.Format("'{0}' could not be recognized as a label, value or function.  Function names must be preceded by '='.", ex.InputStream), charpositioninline);
			}
		}

		/// <summary>
		/// Carries the position of the failing text; columns are the tokens' character indexes in
		/// the whole input.
		/// </summary>
		internal class ScenarioSpecException : Exception
		{
			public static readonly string NotExpressionTypeCheckResultTypeMessage = "A valid expression was expected.";

			public static readonly string NotExpressionListTypeCheckResultTypeMessage = "A valid expression list was expected.";

			public static readonly string TypeCheckResultIsEmptyMessage = "Not able to determine the data type of the expression.";

			public int StartLine { get; }

			public int StartColumn { get; }

			public int StopLine { get; }

			public int StopColumn { get; }

			public ScenarioSpecException(string message, IParseTree tree, Exception ex) : base(message, ex)
			{
				// Positions come from the rule's first and last tokens; any other tree node leaves
				// all four at -1.
				if (tree is ParserRuleContext context)
				{
					this.StartLine = context.Start.Line;
					this.StartColumn = context.Start.StartIndex;
					this.StopLine = context.Stop.Line;
					this.StopColumn = context.Stop.StopIndex;
				}
				else
				{
					this.StartLine = -1;
					this.StartColumn = -1;
					this.StopLine = -1;
					this.StopColumn = -1;
				}
			}

			public ScenarioSpecException(string message, IParseTree tree) : this(message, tree, null)
			{
			}

			/// <summary>
			/// Used for listener errors, where only a column is known; the formula is taken as a
			/// single line, so both lines are 1.
			/// </summary>
			public ScenarioSpecException(string message, int startcolumn) : base(message)
			{
				this.StartLine = 1;
				this.StartColumn = startcolumn;
				this.StopLine = 1;
				this.StopColumn = startcolumn;
			}
		}
	}
}
