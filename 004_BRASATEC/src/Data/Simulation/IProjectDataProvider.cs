/*
 * Exposes the project's variables by index: their labels and data types and, per option, a label
 * and numeric value, singly or as whole sequences.
 */
using System.Collections.Generic;

namespace BRASATEC.Data.Simulation
{
    public interface IProjectDataProvider
    {
        IEnumerable<string> VariableLabels { get; }
        IEnumerable<string> GetOptionLabels(int var);
        string GetOptionLabel(int var, int opt);
        IEnumerable<VariableDataType> VariableTypes { get; }
        VariableDataType GetVariableType(int var);
        IEnumerable<double> GetOptionValues(int var);
        double GetOptionValue(int var, int opt);
    }
}
