namespace BRASATEC.Analysis
{
    /// <summary>
    /// One respondent's utilities with the respondent's ID and weight.
    /// </summary>
    public class Respondent
    {
        public string ID { get; set; }

        public double Weight { get; set; }

        public double[] Utilities { get; set; }
    }

    /// <summary>
    /// A respondent's utilities as a utility file holds them, with the fit of the estimation.
    /// </summary>
    public class UtilityRecord : Respondent
    {
        public double Fit { get; set; }
    }
}
