using System;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// The syntax of an ExcelScript formula is invalid.
	/// </summary>
	public class ExcelScriptException : Exception
	{
		/// <summary>
		/// Gets the column at which the error was found.
		/// </summary>
		public int CharacterIndex { get; }

		public ExcelScriptException(string message, int characterindex) : base(message)
		{
			this.CharacterIndex = characterindex;
		}
	}
}
