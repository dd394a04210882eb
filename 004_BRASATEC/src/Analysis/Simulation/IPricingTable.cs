/*
 * Pricing tables are either cost or incremental price. Each is keyed by level tuples over its
 * participating attributes for one price attribute. Values are read and written as strings, and a
 * tuple can be fetched by index or its index found from levels.
 */
namespace BRASATEC.Analysis.Simulation
{
    public enum PricingTableType
    {
        Cost,
        IncrementalPrice,
    }

    public interface IPricingTable
    {
        string Label { get; }
        PricingTableType Type { get; }

        int AttributeCount { get; }
        int[] ParticipatingAttributes { get; }
        int PriceAttribute { get; }
        int TupleCount { get; }

        int[] GetTuple(int idx);
        int GetTupleIndex(params int[] levels);
        string GetValue(int[] levels);
        void SetValue(int[] levels, string value);
    }
}
