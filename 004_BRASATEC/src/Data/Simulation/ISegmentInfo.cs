namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by anything that returns
    /// segment information
    /// </summary>
    public interface ISegmentInfo
    {
        /// <summary>
        /// The number of segments in the segment variables
        /// </summary>
        int NumSegments { get; set; }

        /// <summary>
        /// Whether a specific segment is included
        /// </summary>
        /// <param name="iSegment">The index of the segment</param>
        /// <param name="adDemographics">The values of the demographics</param>
        bool IsIncludedInSegment(int iSegment, double[] adDemographics);
    }
}
