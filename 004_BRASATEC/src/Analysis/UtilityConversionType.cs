using System.ComponentModel;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// How utilities are rescaled for reports and comparisons. None keeps the raw utilities.
    /// NoRange centres each discrete attribute's level utilities on zero. ZeroCentered does the
    /// same and then scales every utility so that the attributes' ranges add up to 100 times the
    /// number of attributes (zero-centered diffs). Points and Differences move each discrete
    /// attribute's lowest level utility to zero; Points then scales so that the level utilities
    /// add up to 100 times the number of attributes, Differences so that the ranges do.
    /// </summary>
    public enum UtilityConversionType
    {
        [Description("Raw")]
        None,
        NoRange,
        [Description("Zero-Centered Differences")]
        ZeroCentered,
        Points,
        Differences
    }
}
