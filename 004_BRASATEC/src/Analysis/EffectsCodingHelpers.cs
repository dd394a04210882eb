using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// Labels of the utilities of a case laid out by an attribute model.
    /// </summary>
    public static class EffectsCodingHelpers
    {
        /// <summary>
        /// One label per utility of a case with one utility per level of every discrete attribute:
        /// the level labels of an attribute coded per level, the attribute's label for one that
        /// takes a single utility (none for an excluded one), then the interactions' labels, then
        /// "None" when the case holds the none utility.
        /// </summary>
        public static IEnumerable<string> GetExpandedVariableLabels(IAttributeModel model, bool none)
        {
            var labels = new List<string>();
            for (int a = 0; a < model.AttributeCount; a++)
            {
                AttributeCodingMethod method = model.GetAttributeCodingMethod(a);
                if (method.IsPerLevel())
                    labels.AddRange(Enumerable.Range(0, model.GetAttributeLevelCount(a)).Select(l => model.GetAttributeLevelLabel(a, l)));
                else if (method.GetParameterCount(model.GetAttributeLevelCount(a), true) > 0)
                    labels.Add(model.GetAttributeLabel(a));
            }
            for (int i = 0; i < model.InteractionCount; i++)
                labels.AddRange(model.GetInteractionLabels(i));
            if (none)
                labels.Add("None");
            return labels;
        }
    }
}
