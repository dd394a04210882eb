using System.Linq;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The utility scaling methods of the utility report, on one case of a model with a
    /// three-level and a two-level attribute.
    /// </summary>
    public class UtilityScalingTests
    {
        private static readonly double[] Utilities = { 1, 2, 4, 0, -2 };

        private static IAttributeModel CreateModel()
        {
            return AttributeModel.Create(AttributeTable.Create(new[] { 3, 2 }));
        }

        [Fact]
        public void Differences_PutsEachLowestLevelAtZero_AndTheRangesAt100PerAttribute()
        {
            double[] result = UtilityConvert.Rescale(UtilityConversionType.Differences, CreateModel(), false, Utilities);

            // Ranges 3 and 2 become 120 and 80.
            Assert.Equal(new[] { 0.0, 40, 120, 80, 0 }, result.Select(u => System.Math.Round(u, 9)));
        }

        [Fact]
        public void Points_PutsEachLowestLevelAtZero_AndTheLevelUtilitiesAt100PerAttribute()
        {
            double[] result = UtilityConvert.Rescale(UtilityConversionType.Points, CreateModel(), false, Utilities);

            Assert.Equal(0.0, result[0]);
            Assert.Equal(0.0, result[4]);
            Assert.Equal(200.0, result.Sum(), 9);
            Assert.Equal(100.0, result[2], 9);
        }
    }
}
