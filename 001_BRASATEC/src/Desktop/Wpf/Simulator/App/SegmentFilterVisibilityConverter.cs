/*
 * Decides whether a segment entry is shown. The entry is collapsed when a non-blank filter does
 * not contain the entry's text, ignoring case. It is also collapsed when a bound exercise lists
 * the filter among its hidden segments.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class SegmentFilterVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string filter = values[0] as string;
            string itemvalue = values[1] as string;

            // The test is filter.Contains(item): with filter "North America", item "north" stays
            // visible and item "Europe" collapses. If either value is blank or not a string, the
            // test is skipped.
            if (!string.IsNullOrWhiteSpace(filter) && !string.IsNullOrWhiteSpace(itemvalue) && !filter.Contains(itemvalue, StringComparison.InvariantCultureIgnoreCase))
                return Visibility.Collapsed;

            if (values.Count() == 3)
            {
                var exercise = values[2] as IConjointExerciseInfo;
                if (exercise != null)
                {
                    string[] hiddenSegments = new string[] { };
                    // The setting is an XML-serialized string array; if it is missing or empty,
                    // nothing is hidden. The lookup compares the first bound value exactly and
                    // case-sensitively.
                    string hiddenSegmentString = exercise.AdditionalSettings.GetValueAsType("HiddenSegments", (string)null);
                    if (!string.IsNullOrEmpty(hiddenSegmentString))
                        hiddenSegments = BRASATEC.Data.XmlSerializer<string[]>.ReadFromString(hiddenSegmentString);

                    if (hiddenSegments.Contains(filter))
                    {
                        return Visibility.Collapsed;
                    }

                }
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
