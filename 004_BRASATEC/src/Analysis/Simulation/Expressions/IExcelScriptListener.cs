#pragma warning disable 1591
using Antlr4.Runtime.Misc;
using Antlr4.Runtime.Tree;

namespace BRASATEC.Analysis.Simulation.Expressions {
using IToken = Antlr4.Runtime.IToken;

/// <summary>
/// This interface defines a complete listener for a parse tree produced by
/// <see cref="ExcelScriptParser"/>.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("ANTLR", "4.6.4")]
[System.CLSCompliant(false)]
public interface IExcelScriptListener : IParseTreeListener {
	/// <summary>
	/// Enter a parse tree produced by the <c>MulDivPowModExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterMulDivPowModExpression([NotNull] ExcelScriptParser.MulDivPowModExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>MulDivPowModExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitMulDivPowModExpression([NotNull] ExcelScriptParser.MulDivPowModExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>AddSubExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterAddSubExpression([NotNull] ExcelScriptParser.AddSubExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>AddSubExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitAddSubExpression([NotNull] ExcelScriptParser.AddSubExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>PrimaryExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterPrimaryExpression([NotNull] ExcelScriptParser.PrimaryExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>PrimaryExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitPrimaryExpression([NotNull] ExcelScriptParser.PrimaryExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>EqualCompareExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterEqualCompareExpression([NotNull] ExcelScriptParser.EqualCompareExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>EqualCompareExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitEqualCompareExpression([NotNull] ExcelScriptParser.EqualCompareExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>CompareExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterCompareExpression([NotNull] ExcelScriptParser.CompareExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>CompareExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitCompareExpression([NotNull] ExcelScriptParser.CompareExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>FunctionCallExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterFunctionCallExpression([NotNull] ExcelScriptParser.FunctionCallExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>FunctionCallExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitFunctionCallExpression([NotNull] ExcelScriptParser.FunctionCallExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>UnarySignExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterUnarySignExpression([NotNull] ExcelScriptParser.UnarySignExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>UnarySignExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitUnarySignExpression([NotNull] ExcelScriptParser.UnarySignExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>BooleanLiteralRule</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterBooleanLiteralRule([NotNull] ExcelScriptParser.BooleanLiteralRuleContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>BooleanLiteralRule</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operation"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitBooleanLiteralRule([NotNull] ExcelScriptParser.BooleanLiteralRuleContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>ParenExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterParenExpression([NotNull] ExcelScriptParser.ParenExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>ParenExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitParenExpression([NotNull] ExcelScriptParser.ParenExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>NumberLiteralRule</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterNumberLiteralRule([NotNull] ExcelScriptParser.NumberLiteralRuleContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>NumberLiteralRule</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitNumberLiteralRule([NotNull] ExcelScriptParser.NumberLiteralRuleContext context);
	/// <summary>
	/// Enter a parse tree produced by the <c>IdentifierExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterIdentifierExpression([NotNull] ExcelScriptParser.IdentifierExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by the <c>IdentifierExpression</c>
	/// labeled alternative in <see cref="ExcelScriptParser.operand"/>.
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitIdentifierExpression([NotNull] ExcelScriptParser.IdentifierExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.formula"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterFormula([NotNull] ExcelScriptParser.FormulaContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.formula"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitFormula([NotNull] ExcelScriptParser.FormulaContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.expression"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterExpression([NotNull] ExcelScriptParser.ExpressionContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.expression"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitExpression([NotNull] ExcelScriptParser.ExpressionContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.primary"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterPrimary([NotNull] ExcelScriptParser.PrimaryContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.primary"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitPrimary([NotNull] ExcelScriptParser.PrimaryContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.numberLiteral"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterNumberLiteral([NotNull] ExcelScriptParser.NumberLiteralContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.numberLiteral"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitNumberLiteral([NotNull] ExcelScriptParser.NumberLiteralContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.booleanLiteral"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterBooleanLiteral([NotNull] ExcelScriptParser.BooleanLiteralContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.booleanLiteral"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitBooleanLiteral([NotNull] ExcelScriptParser.BooleanLiteralContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.arguments"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterArguments([NotNull] ExcelScriptParser.ArgumentsContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.arguments"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitArguments([NotNull] ExcelScriptParser.ArgumentsContext context);
	/// <summary>
	/// Enter a parse tree produced by <see cref="ExcelScriptParser.expressionList"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void EnterExpressionList([NotNull] ExcelScriptParser.ExpressionListContext context);
	/// <summary>
	/// Exit a parse tree produced by <see cref="ExcelScriptParser.expressionList"/>.
	/// <para>The default implementation does nothing.</para>
	/// </summary>
	/// <param name="context">The parse tree.</param>
	void ExitExpressionList([NotNull] ExcelScriptParser.ExpressionListContext context);
}
} // namespace BRASATEC.Analysis.Simulation.Expressions
