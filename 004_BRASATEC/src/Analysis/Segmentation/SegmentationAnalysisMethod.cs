namespace BRASATEC.Analysis.Segmentation
{
    /// <summary>
    /// How a scenario's segmented results are worked out; ConstantSum is the default.
    /// </summary>
    public enum SegmentationAnalysisMethod
    {
        ConstantSum,
        Individual
    }
}
