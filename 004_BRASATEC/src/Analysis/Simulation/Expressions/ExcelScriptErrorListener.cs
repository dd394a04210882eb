using System.Diagnostics;
using Antlr4.Runtime;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// Records the syntax errors of an ExcelScript parse. Only the last error is kept, with its
	/// column.
	/// </summary>
	internal class ExcelScriptErrorListener : BaseErrorListener
	{
		public string ErrorMessage { get; private set; }

		public int ErrorCharacterIndex { get; private set; }

		public bool DidParseError => !string.IsNullOrEmpty(ErrorMessage);

		public override void SyntaxError(IRecognizer recognizer, IToken offendingsymbol, int line, int charpositioninline, string msg, RecognitionException ex)
		{
			Trace.WriteLine("line " + line + ":" + charpositioninline + " at " + offendingsymbol + ": " + msg);

			ErrorCharacterIndex = charpositioninline;
			ErrorMessage = msg;
		}
	}
}
