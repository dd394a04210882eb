using System.Diagnostics;
using Antlr4.Runtime;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// Traces the characters the ExcelScript lexer cannot recognise and throws, so the parse
	/// ends with the lexer's message instead of skipping the character.
	/// </summary>
	internal class ExcelScriptLexerErrorListener : IAntlrErrorListener<int>
	{
		public void SyntaxError(IRecognizer recognizer, int offendingsymbol, int line, int charpositioninline, string msg, RecognitionException ex)
		{
			Trace.WriteLine("line " + line + ":" + charpositioninline + ": " + msg);
			throw new ExcelScriptException(msg, charpositioninline);
		}
	}
}
