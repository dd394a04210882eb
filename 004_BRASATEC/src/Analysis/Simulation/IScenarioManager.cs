/*
 * IScenario gives each scenario a label and type texts, and IScenario<T> adds typed settings.
 * IScenarioManager holds scenarios keyed by label, with lookup, existence checks, label
 * suggestions and generic add, get, set and remove. Two delegates describe callbacks: one for
 * removing scenarios by label, and one for simulating labeled scenarios into a report grid that
 * returns a bool.
 */
using BRASATEC.Data;
using BRASATEC.Shared.ReportGrid.Abstractions;
using System.Collections;
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation
{
    public delegate void RemoveScenarioHandler(params string[] astrLabels);
    public delegate bool SimulationEventHandler(IEnumerable<string> scenariolabels, IReportGrid reportgrid);
    public interface IScenario
    {
        string ScenarioType { get; }
        string ScenarioTypeMenuText { get; }
        string Label { get; set; }
    }
    /// <summary>
    /// The constraint ties Settings to a type that implements IScenarioSettings.
    /// </summary>
    public interface IScenario<T> : IScenario where T : IScenarioSettings
    {
        T Settings { get; }
    }

    public interface IScenarioManager
    {
        IEnumerable<string> ScenarioTypeNames { get; }
        IEnumerable<string> ScenarioTypeMenuText { get; }
        bool ShowDuplicateMenu { get; }

        int ScenarioCount { get; }
        IScenario this[string strLabel]
        { get; }

        #region General Information

        bool DoesScenarioExist(string strLabel);

        IEnumerable<string> ScenarioLabels { get; }
        IEnumerable<string> ScenarioTypes { get; }

        string SuggestLabel(string strCandidate = "");
        #endregion

        #region Scenario Handling
        void AddScenario<T>(T scenario) where T : class, IScenario;
        void RemoveScenario(string label);

        T GetScenario<T>(string label) where T : class, IScenario;
        void SetScenario<T>(string label, T scenario) where T : class, IScenario;
        #endregion

    }
}
