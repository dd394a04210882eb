/*
 * Merges the values of a multi-binding into one DesignConstraintsInfoVMAggregator, so that a
 * single bound value carries both the view model and its window.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	[ExcludeFromCodeCoverage]
	internal class DesignConstraintsInfoVMAggregatorConverter : IMultiValueConverter
	{
		#region Public Methods and Operators

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var res = new DesignConstraintsInfoVMAggregator();
			// Values are matched by type, not by position. Values of other types are ignored, and
			// a later value of the same type overwrites an earlier one. A type that never appears
			// leaves its property null.
			foreach (var value in values)
			{
				if (value is DesignConstraintsViewModel)
				{
					res.InfoVM = (DesignConstraintsViewModel)value;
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
			throw new NotImplementedException();
		}
		#endregion
	}
}
