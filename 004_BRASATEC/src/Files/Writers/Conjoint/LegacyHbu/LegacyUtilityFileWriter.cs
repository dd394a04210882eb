using System;
using System.Globalization;
using System.IO;
using System.Linq;

using BRASATEC.Data.Conjoint;

namespace BRASATEC.Files.Writers.Conjoint.LegacyHbu
{
    /// <summary>
    /// Writes individual utilities as an .hbu file, in the layout that HbuFile reads: the header
    /// from the attribute model, then one case per respondent. Attribute labels and level values
    /// are not part of the format.
    /// </summary>
    public class LegacyUtilityFileWriter : IDisposable
    {
        private readonly StreamWriter _writer;

        public LegacyUtilityFileWriter(string file)
        {
            _writer = new StreamWriter(file);
        }

        public void WriteHeader(IAttributeModel model, bool hasNone)
        {
            _writer.WriteLine(string.Join(" ", model.AttributeCount, hasNone ? 1 : 0, model.UtilityCount + (hasNone ? 1 : 0), model.InteractionCount));
            _writer.WriteLine(string.Join(" ", Enumerable.Range(0, model.AttributeCount).Select(model.GetAttributeLevelCount)));
            _writer.WriteLine(string.Join(" ", model.AttributeCodingMethods));

            for (int i = 0; i < model.InteractionCount; i++)
            {
                int att1 = -1, att2 = -1;
                model.GetInteraction(i, ref att1, ref att2);
                _writer.WriteLine(string.Join(" ", att1 + 1, att2 + 1));
            }

            for (int i = 0; i < model.AttributeCount; i++)
            {
                for (int j = 0; j < model.GetAttributeLevelCount(i); j++)
                {
                    _writer.WriteLine(string.Join(" ", i + 1, j + 1, model.GetAttributeLevelLabel(i, j)));
                }
            }
        }

        /// <summary>
        /// Writes one case: the utilities hold the None utility last when hasNoneParameter is set.
        /// </summary>
        public void WriteRespondent(int ID, double Fit, bool hasNoneParameter, double[] utilities)
        {
            _writer.WriteLine(string.Join(" ", ID, Fit.ToString("R", CultureInfo.InvariantCulture), utilities.Length, hasNoneParameter ? 1 : 0));
            _writer.WriteLine(string.Join(" ", utilities.Select(u => u.ToString("R", CultureInfo.InvariantCulture))));
        }

        public void Dispose()
        {
            _writer.Dispose();
        }
    }
}
