namespace BRASATEC.Analysis.Mathematics
{
    /// <summary>
    /// The distribution whose quantile gives the critical value of a confidence interval:
    /// Student's t with the sample size less one as its degrees of freedom, or the standard normal.
    /// </summary>
    public enum CriticalValueTable
    {
        StudentsT,
        Z
    }
}
