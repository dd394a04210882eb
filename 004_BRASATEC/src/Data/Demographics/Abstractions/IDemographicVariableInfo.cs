using System.Collections.Generic;

namespace BRASATEC.Data.Demographics.Abstractions
{
    /// <summary>
    /// The demographic variables of a project, with their types and categories.
    /// </summary>
    public interface IDemographicVariableInfo
    {
        IEnumerable<DemographicVariable> DemographicVariables { get; }
    }
}
