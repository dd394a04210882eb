using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// The names an ExcelScript formula may refer to: the user variables, including the reserved
	/// market size and share value, that have a value.
	/// </summary>
	internal class ExcelScriptSymbolTable
	{
		private readonly HashSet<string> symbols;

		public ExcelScriptSymbolTable(IEnumerable<string> symbols)
		{
			this.symbols = new HashSet<string>(symbols);
		}

		/// <summary>
		/// Returns true if the formula may refer to the name. Names are case-sensitive.
		/// </summary>
		public bool Contains(string symbol)
		{
			return this.symbols.Contains(symbol);
		}
	}
}
