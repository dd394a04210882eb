namespace BRASATEC.Analysis
{
    /// <summary>
    /// The kind of utilities a provider presents. Individual and Aggregate tell the shape of the
    /// data (a set per respondent, or one set); Raw, Coded, Zero, ZeroMinimum, Probability and
    /// ShareOfPreference tell the scale a simulation method accepts; IndividualDraws are several
    /// sampled sets per respondent.
    /// </summary>
    public enum UtilityType
    {
        Individual,
        Aggregate,
        Coded,
        Zero,
        ZeroMinimum,
        Raw,
        Probability,
        ShareOfPreference,
        IndividualDraws
    }
}
