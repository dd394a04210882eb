namespace BRASATEC.Data
{
    /// <summary>
    /// The kind of values a project variable or attribute holds.
    /// </summary>
    public enum VariableDataType
    {
        /// <summary>
        /// A fixed set of levels.
        /// </summary>
        Categorical,
        /// <summary>
        /// Any whole number between the levels.
        /// </summary>
        ContinuousInteger,
        /// <summary>
        /// Any real number between the levels.
        /// </summary>
        ContinuousReal,
        /// <summary>
        /// Options chosen by their labels.
        /// </summary>
        Text,
        /// <summary>
        /// Options chosen by their values.
        /// </summary>
        Numeric,
        /// <summary>
        /// Values the user types in.
        /// </summary>
        User_Entered
    }
}
