/*
 * Defines the data shapes of conjoint simulation results: per-respondent shares with segment
 * flags, option/variable/value settings kept unique per pair, value-error pairs with a 95% normal
 * confidence interval, and a per-objective map of such pairs. Most types carry protobuf member
 * numbers, and those numbers fix the wire layout.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    [Serializable]
    [ProtoContract]
    class IndividualShareInfo : ISerializable
    {
        [ProtoMember(1)]
        public string ID { get; set; }
        [ProtoMember(2)]
        public bool[] SegmentMembership { get; set; }
        [ProtoMember(3)]
        public double[] Shares { get; set; }

        public IndividualShareInfo() { }
        /// <summary>
        /// Reads back the same three keys that GetObjectData writes, so the key strings in both
        /// methods must stay identical.
        /// </summary>
        public IndividualShareInfo(SerializationInfo info, StreamingContext context): this()
        {
            this.ID = info.GetString("ID");
            this.SegmentMembership = (bool[])info.GetValue("SegmentMembership", typeof(bool[]));
            this.Shares = (double[])info.GetValue("Shares", typeof(double[]));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ID", this.ID);
            info.AddValue("SegmentMembership", this.SegmentMembership);
            info.AddValue("Shares", this.Shares);
        }
    }

    [ProtoContract]
    public class OptionVariableValueTuple
    {
        [ProtoMember(1)]
        public int Option { get; set; }
        [ProtoMember(2)]
        public int Variable { get; set; }
        [ProtoMember(3)]
        public double Value { get; set; }

        public OptionVariableValueTuple() { }
        public OptionVariableValueTuple(int option, int variable, double value)
        {
            this.Option = option;
            this.Variable = variable;
            this.Value = value;
        }
    }

    public class OptionVariableValueTupleList : List<OptionVariableValueTuple>
    {
        /// <summary>
        /// Removes every entry with the same option and variable before appending, so each pair
        /// appears at most once and a replaced entry moves to the end of the list.
        /// </summary>
        public void AddOrReplace(int option, int variable, double value)
        {
            if(this.Any(x=>x.Option == option && x.Variable == variable))
            {
                this.RemoveAll(x => x.Option == option && x.Variable == variable);
            }
            this.Add(new OptionVariableValueTuple(option, variable, value));
        }
    }

    [ProtoContract]
    public class ValueErrorPair
    {
        [ProtoMember(1)]
        public double Value { get; set; }
        [ProtoMember(2)]
        public double Error { get; set; }

        /// <summary>
        /// 1.96 is the two-sided 95% normal quantile; for Value 0.30 and Error 0.05 the interval
        /// runs from 0.202 to 0.398.
        /// </summary>
        [ProtoIgnore]
        public double LowerCI { get { return Value - Error * 1.96; } }
        [ProtoIgnore]
        public double UpperCI { get { return Value + Error * 1.96; } }
    }

    [ProtoContract]
    public class ObjectivesResultItem : Dictionary<ObjectiveFunction, ValueErrorPair>
    {
        /// <summary>
        /// Uses the indexer, so a second call for the same function overwrites its pair instead of
        /// throwing as Dictionary.Add would.
        /// </summary>
        public void Add(ObjectiveFunction func, double value, double error)
        {
            this[func] = new ValueErrorPair() { Value = value, Error = error };
        }
    }
}
