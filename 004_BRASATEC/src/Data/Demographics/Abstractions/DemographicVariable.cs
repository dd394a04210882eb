namespace BRASATEC.Data.Demographics.Abstractions
{
    /// <summary>
    /// One demographic question (column) of the respondents' data.
    /// </summary>
    public class DemographicVariable
    {
        public string Label { get; set; }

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
