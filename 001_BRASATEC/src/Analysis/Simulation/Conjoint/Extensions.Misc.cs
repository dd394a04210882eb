/*
 * Helpers for the conjoint simulator, grouped into three static classes that share no state.
 * BitmapImageExtensions turns an image into PNG bytes and back. DemographicExtensions scans every
 * respondent of a demographic provider, either to collect the distinct answers for one column or
 * to test whether that column holds only numbers. MiscExtensions splits a flat utility vector into
 * per-attribute arrays, finds attributes whose numeric labels point at another level's value, and
 * picks the conditional price info for an attribute. It also looks up objectives results, maps
 * confidence levels to the enum and turns internal segment markers into display labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Desktop.Wpf.Simulator.App;
using WMATA = System.Windows.Media.Animation;
using SD = System.Drawing;
using System.Windows.Markup;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    internal static class BitmapImageExtensions
    {
        #region Byte Array Conversion

        /// <summary>
        /// Converts the current bitmap to a byte array
        /// </summary>
        public static byte[] ToByteArray(this BitmapImage bmp)
        {
            using (var stream = new MemoryStream())
            {
                // Always encodes as PNG, whatever format the source image had, so that
                // ToBitmapImage can decode the bytes later.
                var png = new PngBitmapEncoder();
                var bitmapFrame = BitmapFrame.Create(bmp);
                png.Frames.Add(bitmapFrame);

                png.Save(stream);
                // MemoryStream.ToArray copies the whole buffer no matter where Position is, so the
                // stream does not need rewinding after Save.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Converts a byte array to a bitmap image. If the array contains invalid bitmap
        /// data, the method will return null
        /// </summary>
        public static BitmapImage ToBitmapImage(this byte[] bytes)
        {
            try
            {
                // Null or empty input returns null at once, without trying to decode anything.
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }

                var bmp = new BitmapImage();
                using (var stream = new MemoryStream(bytes))
                {
                    stream.Position = 0;

                    bmp.BeginInit();
                    bmp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad makes EndInit read all the pixel data right away, so the stream can
                    // be disposed when the using block ends; a deferred load would read from a
                    // closed stream.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.UriSource = null;
                    bmp.StreamSource = stream;
                    bmp.EndInit();
                }

                // Freezing makes the image immutable and usable from threads other than the one
                // that created it.
                bmp.Freeze();

                return bmp;
            }
            // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            // Reached only when decoding threw, because the catch above swallows every exception.
            return null;
        }

        #endregion
    }

    internal static class DemographicExtensions
    {
        public static IEnumerable<string> GetVariableLabels(this Data.Demographics.Abstractions.IDemographicProvider demographics)
        {
            return demographics.DemographicVariables.Select(v => v.Label);
        }

        public static Data.Demographics.Abstractions.DemographicVariable.Category[] GetCategories(this Data.Demographics.Abstractions.IDemographicProvider demographics, string columnlabel)
        {
            // An unknown column returns an empty array before any respondent is read.
            if (!demographics.GetVariableLabels().Contains(columnlabel))
            {
                return new Data.Demographics.Abstractions.DemographicVariable.Category[0];
            }

            // Called only once the column is known to exist, just before the loop over every
            // respondent.
            UIServices.SetBusyState();

            var categories = new List<string>();
            foreach (string id in demographics.RespondentIDs)
            {
                Dictionary<string, string> respondent = demographics.GetRespondent(id);
                if (respondent != null)
                {
                    string category = respondent.ContainsKey(columnlabel) ? respondent[columnlabel] : null;
                    if (!string.IsNullOrWhiteSpace(category))
                    {
                        // Keeps only the first occurrence of each answer. Blank answers and
                        // respondents without the column are skipped, so answers "B", "A", "B"
                        // become "A", "B" after the ordering below.
                        if (!categories.Contains(category))
                        {
                            categories.Add(category);
                        }
                    }
                }
            }

            // Sorted with the default string comparer; each category uses the raw answer as both
            // its label and its value.
            return categories.OrderBy(x => x).Select(v => new Data.Demographics.Abstractions.DemographicVariable.Category { Label = v, Value = v }).ToArray<Data.Demographics.Abstractions.DemographicVariable.Category>();
        }

        /// <summary>
        /// Returns false at the first non-blank value that is not a number in the app's current
        /// culture. When there are no respondents or every value is blank, the result is true.
        /// </summary>
        public static bool? CanBeContinuousVariable(this Data.Demographics.Abstractions.IDemographicProvider demographics, string columnlabel)
        {
            foreach (string id in demographics.RespondentIDs)
            {
                // A missing respondent or a respondent with no entry for this column counts as blank.
                Dictionary<string, string> respondent = demographics.GetRespondent(id);
                var value = respondent != null && respondent.ContainsKey(columnlabel) ? respondent[columnlabel] : null;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (!value.IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    internal static class MiscExtensions
    {
        public static double[][] GetMainEffectsByAttribute(this double[] utilities, IAttributeModel model)
        {
            // One entry per attribute; k is the read position in utilities and only ever moves
            // forward.
            var mainEffectsByAttribute = new double[model.Count][];
            int k = 0;
            // Example: a categorical attribute with 3 levels followed by a linear attribute
            // reads utilities[0..2] and then utilities[3]. A coding method not listed below leaves
            // a null entry and consumes nothing.
            for (int i = 0; i < model.Count; i++)
            {
                switch (model.AttributeCodingMethods[i])
                {
                    case AttributeCodingMethod.Categorical:
                    case AttributeCodingMethod.Piecewise:
                        {
                            var alist = new List<double>();
                            // Reads one utility per level, so utilities must hold at least as many
                            // entries as all the consumed levels and single terms together, or
                            // indexing throws.
                            for (int j = 0; j < model[i].Count; j++)
                            {
                                alist.Add(utilities[k]);
                                k++;
                            }
                            mainEffectsByAttribute[i] = alist.ToArray();
                        }
                        break;
                    case AttributeCodingMethod.MustHave:
                    case AttributeCodingMethod.Log:
                    case AttributeCodingMethod.Linear:
                        // These codings have one coefficient for the whole attribute, whatever the
                        // number of levels.
                        mainEffectsByAttribute[i] = new[] { utilities[k] };
                        k++;
                        break;
                }
            }

            return mainEffectsByAttribute;
        }

        /// <summary>
        /// Example: labels "2","1" with values [1,2]. Label "2" at index 0 parses to 2, and IndexOf
        /// finds it at index 1, which is not 0, so the result is true. Labels that are not numbers
        /// are ignored, and the lookup uses exact double equality.
        /// </summary>
        public static bool HasLabelValueAmbiguity(this IAttributeTable attributeTable, int att, CultureInfo cultureInfo)
        {
            IList<string> labels = attributeTable[att].GetLevelLabels();        // local list of levels
            IList<double> values = attributeTable[att].GetLevelValues(false);   // local list of levels

            for (int i = 0; i < labels.Count; i++)         // go through local list of levels
            {
                if (labels[i].IsNumber(cultureInfo))
                {
                    // gets the number represented as a string
                    var dind = Convert.ToDouble(labels[i], cultureInfo);

                    // now look it up in the level values
                    var ind = values.IndexOf(dind);

                    // If the value is in the list (-1 means not) and is not where it should be, that's a problem
                    if ((ind >= 0) && (ind != i))
                    {
                        return true;       // so bug out now
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluated lazily, so each enumeration runs HasLabelValueAmbiguity again for every
        /// attribute.
        /// </summary>
        public static IEnumerable<int> AttributesWithLabelValueAmbiguity(this IAttributeTable attributeTable, CultureInfo cultureInfo)
        {
            for (int i = 0; i < attributeTable.Count; i++)
            {
                if (attributeTable.HasLabelValueAmbiguity(i, cultureInfo))
                {
                    yield return i;
                }
            }
        }

        public static XmlLanguage ToXmlLanguage(this System.Globalization.CultureInfo locale)
        {
            // Builds the XmlLanguage from the culture's IETF tag, for example "en-US".
            return XmlLanguage.GetLanguage(locale.IetfLanguageTag);
        }

        /// <summary>
        /// The read-only info takes precedence when both objects enable att. The result is null
        /// when neither is set or neither enables the attribute.
        /// </summary>
        public static IConditionalPriceInfo GetConditionalPriceInfo(this IConjointExerciseInfo exercise, int att)
        {
            if (exercise.ReadOnlyConditionalPriceInfo != null && exercise.ReadOnlyConditionalPriceInfo.EnabledPriceAttributes.Contains(att))
            {
                return exercise.ReadOnlyConditionalPriceInfo;
            }
            if (exercise.ConditionalPriceInfo != null && exercise.ConditionalPriceInfo.EnabledPriceAttributes.Contains(att))
            {
                return exercise.ConditionalPriceInfo;
            }

            return null;
        }

        /// <summary>
        /// The key is gathered through params, so callers can pass the strings directly; a missing
        /// key returns null instead of throwing.
        /// </summary>
        public static ObjectivesResultItem GetOrDefault(this Dictionary<string[], ObjectivesResultItem> results, params string[] key)
        {
            ObjectivesResultItem value;
            if (results.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        public static ObjectivesResultItem Get(this Dictionary<string[], ObjectivesResultItem> results, params string[] key)
        {
            // Unlike GetOrDefault, the indexer throws KeyNotFoundException for a missing key.
            return results[key];
        }

        public static ConfidenceIntervalPercentage ToConfidenceIntervalPercentage(this double confidence)
        {
            // Only these four exact values are accepted: 0.95 gives Pct95, while 0.975 throws
            // ArgumentException.
            switch (confidence)
            {
                case 0.80:
                    return ConfidenceIntervalPercentage.Pct80;
                case 0.90:
                    return ConfidenceIntervalPercentage.Pct90;
                case 0.95:
                    return ConfidenceIntervalPercentage.Pct95;
                case 0.99:
                    return ConfidenceIntervalPercentage.Pct99;
                default:
                    throw new ArgumentException($"Invalid confidence {confidence}");
            }
        }

        public static string FixSegmentLabel(this string segment, IEnumerable<string> segments)
        {
            // Internal marker names become display labels. If the user already has a segment
            // called "Total", the marker becomes "Total [Auto]" so the two stay distinct.
            if (segment == "Total@INTERNAL")
            {
                if (!segments.Contains("Total"))
                {
                    return "Total";
                }
                return "Total [Auto]";
            }

            if (segment == "Other@INTERNAL")
            {
                if (!segments.Contains("Other"))
                {
                    return "Other";
                }
                return "Other [Auto]";
            }

            // Any other segment name is returned unchanged.
            return segment;
        }
    }
}
