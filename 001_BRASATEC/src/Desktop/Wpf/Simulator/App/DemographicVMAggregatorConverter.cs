namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// Builds the DemographicVMAggregator that the demographics view hands to
	/// DeleteDemographicVariableCommand from its variable view: the variable, the demographics view
	/// model and the window, taken from the bound values.
	/// </summary>
	[ExcludeFromCodeCoverage]
	internal class DemographicVMAggregatorConverter : IMultiValueConverter
	{
		/// <summary>
		/// Picks the values out by type; a later value of the same type replaces an earlier one, and
		/// a missing one leaves that property null.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var res = new DemographicVMAggregator();
			foreach (var value in values)
			{
				if (value is DemographicVariableViewModel)
				{
					res.VariableVM = (DemographicVariableViewModel)value;
				}
				else if (value is DemographicsViewModel)
				{
					res.InfoVM = (DemographicsViewModel)value;
				}
				else if (value is Window)
				{
					res.Window = (Window)value;
				}
			}

			return res;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// The converter only ever runs one way.
			throw new NotImplementedException();
		}
	}
}
