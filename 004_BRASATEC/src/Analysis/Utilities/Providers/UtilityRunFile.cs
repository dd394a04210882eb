/*
 * Writes and reads the binary utility-run format, field by field in one fixed order. WriteAsync
 * takes a provider's model, None flag and utility count, then the records of the chosen
 * respondents, and writes them through a BinaryWriter. Read consumes the same fields in the same
 * order to rebuild the model and the record list. A nullable value (the model, a record's ID) is
 * preceded by a boolean presence flag. The stream has no field tags, so WriteModel and ReadModel
 * must mirror each other exactly, or every later read shifts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Utilities.Providers
{
    /// <summary>
    /// The binary file of a utility run that a project archive stores: a signature and version,
    /// the attribute model (attributes with their levels, coding methods and interactions), whether
    /// the utilities end with the None utility, the utility count, and the utility records (ID,
    /// fit, weight and utilities). The binary utility providers write and read it.
    /// </summary>
    internal class UtilityRunFile
    {
        /// <summary>
        /// Read checks both header values before anything else, so changing either makes files
        /// written earlier fail as "not a utility run".
        /// </summary>
        private const string Signature = "BRASATEC utility run";
        private const int Version = 1;

        public IAttributeModel Model { get; private set; }

        public bool ContainsNone { get; private set; }

        public int UtilityCount { get; private set; }

        public List<UtilityRecord> Records { get; private set; }

        /// <summary>
        /// Writes the provider's model and the records of the given respondents, in that order.
        /// </summary>
        public static async Task WriteAsync(string file, IConjointUtilityProvider provider, IEnumerable<string> ids)
        {
            // The IDs are materialised so their count can be written before the records, and so
            // the sequence is enumerated only once.
            string[] respondents = ids.ToArray();
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write(Signature);
                writer.Write(Version);

                IAttributeModel model = provider.Model;
                writer.Write(model != null);
                if (model != null)
                {
                    WriteModel(writer, model);
                }
                writer.Write(provider.ContainsNoneParameter);
                writer.Write(provider.UtilityCount);

                writer.Write(respondents.Length);
                foreach (string id in respondents)
                {
                    // Records are fetched one at a time in ID order. A provider that throws for an
                    // unknown ID, as the .hbu provider does, ends the write with the exception.
                    UtilityRecord record = await provider.GetUtilitiesAsync(id).ConfigureAwait(false);
                    // Aggregate utilities are one record without an ID.
                    writer.Write(record.ID != null);
                    if (record.ID != null)
                    {
                        writer.Write(record.ID);
                    }
                    writer.Write(record.Fit);
                    writer.Write(record.Weight);
                    // Each record stores its own utility count, so Read sizes each array from the
                    // stream rather than from UtilityCount.
                    writer.Write(record.Utilities.Length);
                    foreach (double utility in record.Utilities)
                    {
                        writer.Write(utility);
                    }
                }
            }
        }

        public static UtilityRunFile Read(string file)
        {
            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                // The Version is read only when the signature matches, and a mismatch in either
                // gives InvalidDataException.
                if (reader.ReadString() != Signature || reader.ReadInt32() != Version)
                {
                    throw new InvalidDataException("The file '" + file + "' is not a utility run.");
                }

                var run = new UtilityRunFile();
                // The flag written by WriteAsync decides whether a model block follows. Without
                // it, Model stays null.
                run.Model = reader.ReadBoolean() ? ReadModel(reader) : null;
                run.ContainsNone = reader.ReadBoolean();
                run.UtilityCount = reader.ReadInt32();

                int count = reader.ReadInt32();
                // The stored count gives the list its capacity and the exact number of records to
                // read.
                run.Records = new List<UtilityRecord>(count);
                for (int r = 0; r < count; r++)
                {
                    var record = new UtilityRecord();
                    record.ID = reader.ReadBoolean() ? reader.ReadString() : null;
                    record.Fit = reader.ReadDouble();
                    record.Weight = reader.ReadDouble();
                    record.Utilities = new double[reader.ReadInt32()];
                    for (int u = 0; u < record.Utilities.Length; u++)
                    {
                        record.Utilities[u] = reader.ReadDouble();
                    }
                    run.Records.Add(record);
                }
                return run;
            }
        }

        private static void WriteModel(BinaryWriter writer, IAttributeModel model)
        {
            writer.Write(model.AttributeCount);
            for (int a = 0; a < model.AttributeCount; a++)
            {
                writer.Write(model.GetAttributeLabel(a));
                // Enums are stored as their integer values, so renumbering or reordering enum
                // members changes what stored files mean.
                writer.Write((int)model.GetAttributeVariableType(a));
                writer.Write((int)model.GetAttributeRankOrder(a));
                writer.Write(model.GetAttributeIsPrice(a));
                writer.Write((int)model.GetAttributeCodingMethod(a));
                writer.Write(model.GetAttributeLevelCount(a));
                for (int l = 0; l < model.GetAttributeLevelCount(a); l++)
                {
                    // Each level is a label followed by its value, the pair that ReadModel passes
                    // to AddAttributeLevel.
                    writer.Write(model.GetAttributeLevelLabel(a, l));
                    writer.Write(model.GetAttributeLevelValue(a, l, false));
                }
            }

            writer.Write(model.InteractionCount);
            for (int i = 0; i < model.InteractionCount; i++)
            {
                int att1 = -1, att2 = -1;
                // GetInteraction fills both attribute indexes through ref; the -1 starting values
                // only satisfy definite assignment.
                model.GetInteraction(i, ref att1, ref att2);
                writer.Write(att1);
                writer.Write(att2);
            }
        }

        private static IAttributeModel ReadModel(BinaryReader reader)
        {
            var model = new AttributeModel();
            int attributes = reader.ReadInt32();
            for (int a = 0; a < attributes; a++)
            {
                // C# evaluates arguments left to right, so the label, variable type, rank order
                // and price flag are read in the order WriteModel wrote them.
                model.AddAttribute(reader.ReadString(), (VariableDataType)reader.ReadInt32(), (AttributeRankOrder)reader.ReadInt32(), reader.ReadBoolean());
                // The coding method comes before the level count in the stream, so it is read here
                // and applied once the levels are added.
                var coding = (AttributeCodingMethod)reader.ReadInt32();
                int levels = reader.ReadInt32();
                for (int l = 0; l < levels; l++)
                {
                    model.AddAttributeLevel(a, reader.ReadString(), reader.ReadDouble());
                }
                model.SetAttributeCodingMethod(a, coding);
            }

            int interactions = reader.ReadInt32();
            for (int i = 0; i < interactions; i++)
            {
                model.AddInteraction(reader.ReadInt32(), reader.ReadInt32());
            }
            return model;
        }
    }
}
