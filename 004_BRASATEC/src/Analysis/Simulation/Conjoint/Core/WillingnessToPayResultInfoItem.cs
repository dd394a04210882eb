using ProtoBuf;

namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// The willingness to pay for one level of one attribute in one segment, measured against the
    /// attribute's reference level. Protobuf field numbers identify members in stored results;
    /// changing them breaks reading stored data.
    /// </summary>
    [ProtoContract]
    public class WillingnessToPayResultInfoItem
    {
        [ProtoMember(1)]
        public string Segment { get; set; }
        /// <summary>
        /// The attribute index.
        /// </summary>
        [ProtoMember(2)]
        public int Attribute { get; set; }
        [ProtoMember(3)]
        public double LevelValue { get; set; }
        [ProtoMember(4)]
        public double ReferenceValue { get; set; }
        [ProtoMember(5)]
        public double WtpAverage { get; set; }
        /// <summary>
        /// double.Epsilon when there is no standard error.
        /// </summary>
        [ProtoMember(6)]
        public double WtpStandardError { get; set; }
        /// <summary>
        /// The number of sampling draws that converged, out of WtpExpectedBasis.
        /// </summary>
        [ProtoMember(7)]
        public int WtpBasis { get; set; }
        [ProtoMember(8)]
        public int WtpExpectedBasis { get; set; }
        /// <summary>
        /// The fraction of sampling draws that gave extrapolated values, e.g. 0.125 for 12.5%.
        /// </summary>
        [ProtoMember(9)]
        public double ExtrapolationPct { get; set; }
    }
}
