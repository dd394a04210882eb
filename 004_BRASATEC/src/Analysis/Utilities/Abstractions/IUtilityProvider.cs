namespace BRASATEC.Analysis.Utilities.Abstractions
{
    /// <summary>
    /// A source of utilities of one kind.
    /// </summary>
    public interface IUtilityProvider
    {
        UtilityType UtilityType { get; }
    }
}
