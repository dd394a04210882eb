/*
 * Grammar of a scenario spec: the text of one cell of a scenario, a product's level for one
 * attribute. Level labels are replaced by their values before the text is lexed.
 *
 *   2                    a level value
 *   1-3                  a range
 *   N/A                  not available
 *   =1,2-3,RANGE(4,6)    a formula: values, ranges and functions separated by the list separator
 *   =RANGE(start, end, [increment], [default]), =DEFAULTVALUE(value)
 *
 * The lexer takes its decimal separator and list separator from a CultureInfo (see
 * ScenarioSpecLexer.Locale.cs); the list separator is ';' where the decimal separator is ','.
 *
 * Rules whose alternatives are labelled hold no visit method of their own, so spec, expression
 * and simplerangeexpression each pass through to a labelled rule.
 */
grammar ScenarioSpec;

spec
	: field EOF
	;

field
	: NotAvailable					#notAvailable
	| numberliteral					#levelValueList
	| simplerangeexpression			#simpleRangeExpressionInSpec
	| '=' expressionlist			#formulaExpression
	;

expressionlist
	: expression (ListSeparator expression)*
	;

expression
	: term
	;

term
	: FunctionName arguments		#functionExpression
	| simplerangeexpression			#simpleRangeExpressionInExpression
	| numberliteral					#levelValueExpression
	;

simplerangeexpression
	: bounds
	;

bounds
	: numberliteral '-' numberliteral	#simpleRangeExpression
	;

numberliteral
	: IntegerLiteral
	| FloatingPointLiteral
	;

arguments
	: '(' argumentlist ')'
	;

argumentlist
	: numberliteral (ListSeparator numberliteral)*
	;

FunctionName
	: R A N G E
	| D E F A U L T V A L U E
	;

NotAvailable
	: N '/' A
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
fragment D : [dD] ;
fragment E : [eE] ;
fragment F : [fF] ;
fragment G : [gG] ;
fragment L : [lL] ;
fragment N : [nN] ;
fragment R : [rR] ;
fragment T : [tT] ;
fragment U : [uU] ;
fragment V : [vV] ;
