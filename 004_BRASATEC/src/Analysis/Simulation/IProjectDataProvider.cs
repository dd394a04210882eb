/*
 * Describes project variables by index: the labels and data types of all variables, plus each
 * variable's category labels and values, either all at once or by category index.
 */
using System.Collections.Generic;
using BRASATEC.Data;

namespace BRASATEC.Analysis.Simulation
{
    public interface IProjectDataProvider
    {
        IEnumerable<string> VariableLabels { get; }
        IEnumerable<VariableDataType> VariableTypes { get; }

        VariableDataType GetVariableType(int var);

        IEnumerable<string> GetCategoryLabels(int var);
        string GetCategoryLabel(int var, int cat);
        IEnumerable<double> GetCategoryValues(int var);
        double GetCategoryValue(int var, int cat);
    }
}
