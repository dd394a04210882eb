#pragma warning disable 1591
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace BRASATEC.Analysis.Simulation.Expressions {
using IToken = Antlr4.Runtime.IToken;

/// <summary>
/// This interface defines a complete listener for a parse tree produced by
/// <see cref="ScenarioSpecParser"/>.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.4")]
[System.CLSCompliant(false)]
public interface IScenarioSpecListener : IParseTreeListener {
	/// <summary>
	/// Enter a parse tree produced by the <c>simpleRangeExpressionInExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterSimpleRangeExpressionInExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionInExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>simpleRangeExpressionInExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitSimpleRangeExpressionInExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionInExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>functionExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterFunctionExpression([NotNull] ScenarioSpecParser.FunctionExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>functionExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitFunctionExpression([NotNull] ScenarioSpecParser.FunctionExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>levelValueExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterLevelValueExpression([NotNull] ScenarioSpecParser.LevelValueExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>levelValueExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.term"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitLevelValueExpression([NotNull] ScenarioSpecParser.LevelValueExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>simpleRangeExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.bounds"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterSimpleRangeExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>simpleRangeExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.bounds"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitSimpleRangeExpression([NotNull] ScenarioSpecParser.SimpleRangeExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>formulaExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterFormulaExpression([NotNull] ScenarioSpecParser.FormulaExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>formulaExpression</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitFormulaExpression([NotNull] ScenarioSpecParser.FormulaExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>notAvailable</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterNotAvailable([NotNull] ScenarioSpecParser.NotAvailableContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>notAvailable</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitNotAvailable([NotNull] ScenarioSpecParser.NotAvailableContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>levelValueList</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterLevelValueList([NotNull] ScenarioSpecParser.LevelValueListContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>levelValueList</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitLevelValueList([NotNull] ScenarioSpecParser.LevelValueListContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>simpleRangeExpressionInSpec</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterSimpleRangeExpressionInSpec([NotNull] ScenarioSpecParser.SimpleRangeExpressionInSpecContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>simpleRangeExpressionInSpec</c>
	/// labeled alternative in <see cref="ScenarioSpecParser.field"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitSimpleRangeExpressionInSpec([NotNull] ScenarioSpecParser.SimpleRangeExpressionInSpecContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.spec"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterSpec([NotNull] ScenarioSpecParser.SpecContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.spec"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitSpec([NotNull] ScenarioSpecParser.SpecContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.expressionlist"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterExpressionlist([NotNull] ScenarioSpecParser.ExpressionlistContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.expressionlist"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitExpressionlist([NotNull] ScenarioSpecParser.ExpressionlistContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.expression"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterExpression([NotNull] ScenarioSpecParser.ExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.expression"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitExpression([NotNull] ScenarioSpecParser.ExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.simplerangeexpression"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterSimplerangeexpression([NotNull] ScenarioSpecParser.SimplerangeexpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.simplerangeexpression"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitSimplerangeexpression([NotNull] ScenarioSpecParser.SimplerangeexpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.numberliteral"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterNumberliteral([NotNull] ScenarioSpecParser.NumberliteralContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.numberliteral"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitNumberliteral([NotNull] ScenarioSpecParser.NumberliteralContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.arguments"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterArguments([NotNull] ScenarioSpecParser.ArgumentsContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.arguments"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitArguments([NotNull] ScenarioSpecParser.ArgumentsContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ScenarioSpecParser.argumentlist"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterArgumentlist([NotNull] ScenarioSpecParser.ArgumentlistContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ScenarioSpecParser.argumentlist"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitArgumentlist([NotNull] ScenarioSpecParser.ArgumentlistContext context);
}
} // namespace BRASATEC.Analysis.Simulation.Expressions
