/*
 * Decides whether a weight entry is shown. The entry is collapsed when a non-blank filter does not
 * contain the entry's text, ignoring case. It is also collapsed when a bound exercise lists the
 * filter under its hidden weights.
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
    internal class WeightFilterVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string filter = values[0] as string;
            string itemvalue = values[1] as string;

            if (!string.IsNullOrWhiteSpace(filter) && !string.IsNullOrWhiteSpace(itemvalue) && !filter.Contains(itemvalue, StringComparison.InvariantCultureIgnoreCase))
                return Visibility.Collapsed;

            // The hidden-weight check runs only with exactly three bound values and a third value
            // that is an IConjointExerciseInfo; otherwise the text test alone decides.
            if (values.Count() == 3)
            {
                var exercise = values[2] as IConjointExerciseInfo;
                if (exercise != null)
                {
                    string[] hiddenWeight = new string[] { };
                    string hiddenWeightString = exercise.AdditionalSettings.GetValueAsType("HiddenWeights", (string)null);
                    if (!string.IsNullOrEmpty(hiddenWeightString))
                        hiddenWeight = BRASATEC.Data.XmlSerializer<string[]>.ReadFromString(hiddenWeightString);

                    // The first bound value must match one of the deserialized names exactly and
                    // case-sensitively. An absent or empty setting hides nothing.
                    if (hiddenWeight.Contains(filter))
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
