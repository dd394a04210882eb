/*
 * Pairs a DesignConstraintsViewModel with a Window in one object, as
 * DesignConstraintsInfoVMAggregatorConverter builds it.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System.Diagnostics.CodeAnalysis;
	using System.Windows;

	[ExcludeFromCodeCoverage]
	internal class DesignConstraintsInfoVMAggregator
	{
		public DesignConstraintsViewModel InfoVM { get; set; }
		public Window Window { get; set; }
	}
}
