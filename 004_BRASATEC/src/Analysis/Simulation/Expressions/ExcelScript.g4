/*
 * Grammar of an ExcelScript formula: a pricing-table cell or a user variable. A leading '=' is
 * optional. Identifiers are user variables (and the reserved Reserved_Market_Size and
 * Reserved_Share_Value); an identifier followed by '(' calls a function.
 *
 *   =Units * 2.5 + IF(Reserved_Share_Value > 0.5, 10, 0)
 *
 * The functions are those of ExcelScriptEvalVisitor. Precedence, tightest first: unary sign,
 * '^', '*' '/' '%', '+' '-', '<' '>' '<=' '>=', '=' '<>'.
 * The lexer takes its decimal separator and list separator from a CultureInfo (see
 * ExcelScriptLexer.Locale.cs); the list separator is ';' where the decimal separator is ','.
 *
 * Rules whose alternatives are labelled hold no visit method of their own, so expression and
 * primary each pass through to a labelled rule.
 */
grammar ExcelScript;

formula
	: '='? expression EOF
	;

expression
	: operation
	;

operation
	: ('+' | '-') operation									#unarySignExpression
	| <assoc=right> operation '^' operation					#mulDivPowModExpression
	| operation ('*' | '/' | '%') operation					#mulDivPowModExpression
	| operation ('+' | '-') operation						#addSubExpression
	| operation ('<' | '>' | '<=' | '>=') operation			#compareExpression
	| operation ('=' | '<>') operation						#equalCompareExpression
	| Identifier arguments									#functionCallExpression
	| booleanLiteral										#booleanLiteralRule
	| primary												#primaryExpression
	;

primary
	: operand
	;

operand
	: '(' expression ')'			#parenExpression
	| numberLiteral					#numberLiteralRule
	| Identifier					#identifierExpression
	;

numberLiteral
	: IntegerLiteral
	| FloatingPointLiteral
	;

booleanLiteral
	: True
	| False
	;

arguments
	: '(' expressionList? ')'
	;

expressionList
	: expression (ListSeparator expression)*
	;

True
	: T R U E
	;

False
	: F A L S E
	;

Identifier
	: [a-zA-Z_] [a-zA-Z_0-9]*
	;

IntegerLiteral
	: Digit+
	;

FloatingPointLiteral
	: Digit* {decimalSeparator == '.'}? '.' Digit+
	| Digit* {decimalSeparator == ','}? ',' Digit+
	;

ListSeparator
	: {listSeparator == ','}? ','
	| {listSeparator == ';'}? ';'
	;

WS
	: [ \t\r\n]+ -> skip
	;

fragment Digit : [0-9] ;
fragment A : [aA] ;
fragment E : [eE] ;
fragment F : [fF] ;
fragment L : [lL] ;
fragment R : [rR] ;
fragment S : [sS] ;
fragment T : [tT] ;
fragment U : [uU] ;
