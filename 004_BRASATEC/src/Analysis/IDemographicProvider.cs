namespace BRASATEC.Analysis
{
    /// <summary>
    /// The demographic (segmentation) data of a conjoint project's respondents.
    /// </summary>
    public interface IDemographicProvider
    {
    }
}
