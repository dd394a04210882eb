namespace BRASATEC.Analysis
{
    /// <summary>
    /// How utilities are rescaled for reports and comparisons. None keeps the raw utilities.
    /// NoRange centres each discrete attribute's level utilities on zero. ZeroCentered does the
    /// same and then scales every utility so that the attributes' ranges add up to 100 times the
    /// number of attributes (zero-centered diffs).
    /// </summary>
    public enum UtilityConversionType
    {
        None,
        NoRange,
        ZeroCentered
    }
}
