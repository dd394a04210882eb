using System.Globalization;
using Antlr4.Runtime;

namespace BRASATEC.Analysis.Simulation.Expressions
{
	/// <summary>
	/// The culture-dependent part of the lexer generated from ScenarioSpec.g4.
	/// </summary>
	public partial class ScenarioSpecLexer
	{
		private char decimalSeparator = '.';
		private char listSeparator = ',';

		/// <summary>
		/// Creates a lexer that reads a scenario spec with the decimal separator and list separator of a
		/// culture. Where both are ',' the list separator is ';'.
		/// </summary>
		/// <param name="input">The text to lex.</param>
		/// <param name="locale">The culture that gives the separators.</param>
		public ScenarioSpecLexer(ICharStream input, CultureInfo locale) : this(input)
		{
			this.decimalSeparator = locale.NumberFormat.NumberDecimalSeparator[0];
			this.listSeparator = locale.TextInfo.ListSeparator[0];
			if (this.listSeparator == ',' && this.decimalSeparator == ',')
			{
				this.listSeparator = ';';
			}
		}
	}
}
