using System.Diagnostics;
using Antlr4.Runtime;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// Traces the characters the ExcelScript lexer cannot recognise. The lexer skips such a
	/// character and goes on, so the error only reaches the caller if the parse then fails.
	/// </summary>
	internal class ExcelScriptLexerErrorListener : IAntlrErrorListener<int>
	{
		public void SyntaxError(IRecognizer recognizer, int offendingsymbol, int line, int charpositioninline, string msg, RecognitionException ex)
		{
			Trace.WriteLine("line " + line + ":" + charpositioninline + ": " + msg);
		}
	}
}
