using Antlr4.Runtime.Misc;

namespace BRASATEC.Analysis.Simulation.Expressions {
	using System;
	using System.CodeDom.Compiler;
	using Antlr4.Runtime;
	using Antlr4.Runtime.Misc;
	using Antlr4.Runtime.Tree;
	using DFA = Antlr4.Runtime.Dfa.DFA;

	/// <summary>
	/// This class provides an empty implementation of <see cref="IScenarioSpecVisitor{Result}"/>,
	/// which can be extended to create a visitor which only needs to handle a subset
	/// of the available methods.
	/// </summary>
	/// <typeparam name="Result">
	/// The return type of the visit operation. Use <see cref="VoidResult"/> for
	/// operations with no return type.
	/// </typeparam>
	[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.4")]
	[CLSCompliant(false)]
	public class ScenarioSpecBaseVisitor<Result> : AbstractParseTreeVisitor<Result>, IScenarioSpecVisitor<Result> {
		/// <summary>
		/// Visit a parse tree produced by the <c>simpleRangeExpressionInExpression</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSimpleRangeExpressionInExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionInExpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>functionExpression</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitFunctionExpression([NotNull] ScenarioSpecParser.FunctionExpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>levelValueExpression</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitLevelValueExpression([NotNull] ScenarioSpecParser.LevelValueExpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>simpleRangeExpression</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.bounds"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSimpleRangeExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>formulaExpression</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitFormulaExpression([NotNull] ScenarioSpecParser.FormulaExpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>notAvailable</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitNotAvailable([NotNull] ScenarioSpecParser.NotAvailableContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>levelValueList</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitLevelValueList([NotNull] ScenarioSpecParser.LevelValueListContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by the <c>simpleRangeExpressionInSpec</c>
		/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSimpleRangeExpressionInSpec([NotNull] ScenarioSpecParser.SimpleRangeExpressionInSpecContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.spec"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSpec([NotNull] ScenarioSpecParser.SpecContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.expressionlist"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpressionlist([NotNull] ScenarioSpecParser.ExpressionlistContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.expression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitExpression([NotNull] ScenarioSpecParser.ExpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.simplerangeexpression"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitSimplerangeexpression([NotNull] ScenarioSpecParser.SimplerangeexpressionContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.numberliteral"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitNumberliteral([NotNull] ScenarioSpecParser.NumberliteralContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.arguments"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitArguments([NotNull] ScenarioSpecParser.ArgumentsContext context) {
			return VisitChildren(context);
		}

		/// <summary>
		/// Visit a parse tree produced by <see cref="ScenarioSpecParser.argumentlist"/>.
		/// <para>
		/// The default implementation returns the result of calling
		/// <see cref="AbstractParseTreeVisitor{Result}.VisitChildren(IRuleNode)"/> on <paramref name="context"/>.
		/// </para>
		/// </summary>
		/// <param name="context">The parse tree.</param>
		/// <return>The visitor result.</return>
		public virtual Result VisitArgumentlist([NotNull] ScenarioSpecParser.ArgumentlistContext context) {
			return VisitChildren(context);
		}
	}
} // namespace BRASATEC.Analysis.Simulation.Expressions
