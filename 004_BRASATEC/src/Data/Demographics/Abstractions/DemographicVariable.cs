using BRASATEC.Data.Abstractions;

namespace BRASATEC.Data.Demographics.Abstractions
{
    /// <summary>
    /// One demographic question (column) of the respondents' data.
    /// </summary>
    public class DemographicVariable
    {
        public string Label { get; set; }

        public VariableType VariableType { get; set; }

        /// <summary>
        /// The answers a categorical or logic variable can take, or null when none are defined.
        /// </summary>
        public Category[] Categories { get; set; }

        /// <summary>
        /// A variable of the given type and label without categories.
        /// </summary>
        public static DemographicVariable Create(VariableType type, string label)
        {
            return new DemographicVariable() { Label = label, VariableType = type };
        }

        /// <summary>
        /// One answer of a categorical variable: the text shown and the value in the data.
        /// </summary>
        public class Category
        {
            public string Label { get; set; }

            public string Value { get; set; }
        }
    }
}
