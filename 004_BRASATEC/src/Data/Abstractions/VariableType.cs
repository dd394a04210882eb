namespace BRASATEC.Data.Abstractions
{
    /// <summary>
    /// The kind of a demographic variable, or of an attribute: the respondents' answers as
    /// categories (segments), as numbers (weights), as free text, or defined by logic over other
    /// variables, which holds no answers of its own.
    /// </summary>
    public enum VariableType
    {
        /// <summary>
        /// Answers from a fixed set of categories; a categorical variable gives segments.
        /// </summary>
        Categorical,
        /// <summary>
        /// Numeric answers; a continuous variable gives respondent weights.
        /// </summary>
        Continuous,
        /// <summary>
        /// Free text, neither segment nor weight.
        /// </summary>
        String,
        /// <summary>
        /// Categories defined by logic rather than by answers.
        /// </summary>
        CategoricalLogic,
        /// <summary>
        /// Values defined by logic rather than by answers.
        /// </summary>
        ContinuousLogic
    }
}
