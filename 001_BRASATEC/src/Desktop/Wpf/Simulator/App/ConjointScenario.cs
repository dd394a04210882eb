/*
 * Holds a simulation scenario: an ID, a label, a list of options, a none-option flag and settings.
 * The copy constructor clones each option and the settings instead of sharing the source's
 * instances. Options are exposed twice: as an array copy for XML serialization and, through the
 * interface, as the live list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  public class ConjointScenario : IConjointScenario
  {
    readonly List<ScenarioOption> _options = new List<ScenarioOption>();

    public ConjointScenario()
    {
      ID = Guid.NewGuid().ToString();
      Settings = new ConjointScenarioSettings();
      IncludeNoneOption = true;
    }

    /// <summary>
    /// With copyId false the copy gets a fresh GUID, so it can coexist with its source.
    /// </summary>
    public ConjointScenario(IConjointScenario scenario, bool copyId = true)
    {
      if (copyId)
        ID = scenario.ID;
      else
        ID = Guid.NewGuid().ToString();

      Label = scenario.Label;

      foreach (var opt in scenario.Options)
        _options.Add(opt.Clone());

      IncludeNoneOption = scenario.IncludeNoneOption;

      Settings = scenario.Settings.Clone();
    }

    public string ID { get; set; }
    public string Label { get; set; }
    public ScenarioOption[] Options
    {
      // Returns a new array on each call, so changing its elements' order or length does not
      // affect the scenario.
      get { return _options.ToArray(); }
      set
      {
        _options.Clear();
        if (value != null)
          _options.AddRange(value);
      }
    }

    /// <summary>
    /// Hidden from XML serialization. It returns the live list itself, so changes made through the
    /// interface change this scenario.
    /// </summary>
    [XmlIgnore]
    IList<ScenarioOption> IConjointScenario.Options
    {
      get { return _options; }
      set
      {
        _options.Clear();
        if (value != null)
          _options.AddRange(value);
      }
    }

    public bool IncludeNoneOption { get; set; }

    public ConjointScenarioSettings Settings { get; set; }

  }
}
