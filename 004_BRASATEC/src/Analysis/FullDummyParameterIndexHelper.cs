using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// Finds a level's utility in a case laid out with one utility per level of every discrete
    /// attribute: main effects in attribute order, one utility for each single-column attribute,
    /// none for excluded ones, then the interactions and the none option.
    /// </summary>
    public class FullDummyParameterIndexHelper
    {
        private int[] offsets;
        private int[] widths;
        private bool[] perlevel;

        private FullDummyParameterIndexHelper()
        {
        }

        public static FullDummyParameterIndexHelper Create(IAttributeModel model)
        {
            var helper = new FullDummyParameterIndexHelper();
            int count = model.AttributeCount;
            helper.offsets = new int[count];
            helper.widths = new int[count];
            helper.perlevel = new bool[count];

            int offset = 0;
            for (int a = 0; a < count; a++)
            {
                AttributeCodingMethod method = model.GetAttributeCodingMethod(a);
                helper.offsets[a] = offset;
                helper.widths[a] = method.GetParameterCount(model.GetAttributeLevelCount(a), true);
                helper.perlevel[a] = method.IsPerLevel();
                offset += helper.widths[a];
            }
            helper.MainEffectCount = offset;

            return helper;
        }

        /// <summary>
        /// The index of the utility of a level, or -1 when the attribute has no utility per level
        /// (single-column or excluded attributes) or the level does not exist.
        /// </summary>
        public int GetIndex(int att, int lev)
        {
            if (!perlevel[att] || lev < 0 || lev >= widths[att])
                return -1;

            return offsets[att] + lev;
        }

        /// <summary>
        /// The index of the attribute's first utility.
        /// </summary>
        internal int GetOffset(int att) => offsets[att];

        /// <summary>
        /// The number of utilities the attribute takes.
        /// </summary>
        internal int GetWidth(int att) => widths[att];

        /// <summary>
        /// The number of main-effect utilities; interactions and the none option follow them.
        /// </summary>
        internal int MainEffectCount { get; private set; }
    }
}
