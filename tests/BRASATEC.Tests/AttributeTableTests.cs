/*
 * Checks that an attribute table written to XML and read back keeps each attribute's label, price
 * flag, variable type, rank order and level labels and values. Also checks the order of the
 * utility labels a model builds for its interactions.
 */
using System.Linq;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// 002's attribute table as the app's project file keeps it, and the labels a model gives the
    /// utilities of its interactions.
    /// </summary>
    public class AttributeTableTests
    {
        /// <summary>
        /// Levels get the values 1, 2, ... in the order given, so "A" and "B" become 1 and 2.
        /// </summary>
        private static Attribute CreateAttribute(string label, VariableDataType vartype, params string[] levels)
        {
            return new Attribute(label, vartype, levels: levels.Select((l, i) => new AttributeLevel(l, i + 1)));
        }

        [Fact]
        public void AttributeTable_RoundTripsThroughXml()
        {
            var table = new AttributeTable();
            table.AddAttribute(CreateAttribute("Brand", VariableDataType.Categorical, "A", "B"));
            // Price uses non-default settings (a price flag, a continuous type, no rank order, and
            // level values 100 and 150) so that the round trip is tested on more than defaults.
            table.AddAttribute(new Attribute("Price", VariableDataType.ContinuousReal, AttributeRankOrder.None, isPrice: true,
                levels: new[] { new AttributeLevel("$100", 100), new AttributeLevel("$150", 150) }));

            var read = XmlSerializer<AttributeTable>.ReadFromString(XmlSerializer<AttributeTable>.WriteToString(table));

            Assert.Equal(new[] { "Brand", "Price" }, read.Attributes.Select(a => a.Label));
            Assert.Equal(new[] { false, true }, read.Attributes.Select(a => a.IsPrice));
            Assert.Equal(VariableDataType.ContinuousReal, read[1].VariableType);
            Assert.Equal(AttributeRankOrder.None, read[1].RankOrder);
            Assert.Equal(new[] { "$100", "$150" }, read[1].Levels.Select(l => l.Label));
            Assert.Equal(new[] { 100.0, 150.0 }, read[1].Levels.Select(l => l.Value));
        }

        [Fact]
        public void GetInteractionLabels_FollowTheUtilities_FirstAttributeOuter()
        {
            var model = new AttributeModel();
            model.AddAttribute(CreateAttribute("Brand", VariableDataType.Categorical, "A", "B"));
            model.AddAttribute(CreateAttribute("Size", VariableDataType.Categorical, "S", "L"));
            model.AddAttribute(CreateAttribute("Price", VariableDataType.ContinuousReal, "Low", "High"));
            model.AddInteraction(0, 1);
            // The pair order is kept: (0, 1) puts Brand outer and Size inner, giving A x S, A x L,
            // B x S, B x L; (2, 0) puts Price first, and it is labelled by the attribute name,
            // once for each Brand level.
            model.AddInteraction(2, 0);

            Assert.Equal(new[] { "A x S", "A x L", "B x S", "B x L" }, model.GetInteractionLabels(0));
            Assert.Equal(new[] { "Price x A", "Price x B" }, model.GetInteractionLabels(1));
        }
    }
}
