/*
 * Abstract base for scenario managers: subclasses supply storage and lookup of scenarios by label,
 * while the base keeps a dirty flag that raises DirtyChanged on every set or clear, and a label
 * manager that answers existence checks and proposes unique labels.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using BRASATEC.Application;

namespace BRASATEC.Data.Simulation
{
    public abstract class ScenarioManagerBase : IScenarioManager, ISupportDirtyEvents
    {
        /// <summary>
        /// Protected so subclasses can change it directly, but doing so raises no DirtyChanged
        /// event.
        /// </summary>
        protected bool bIsDirty = false;

        #region IScenarioManager
        public abstract IEnumerable<string> ScenarioTypeNames { get; }

        public abstract IEnumerable<string> ScenarioTypeMenuText { get; }

        public abstract bool ShowDuplicateMenu { get; }

        public abstract int ScenarioCount { get; }

        public abstract IScenario this[ string strLabel ] { get; }

        public abstract IEnumerable<string> ScenarioLabels { get; }

        public abstract IEnumerable<string> ScenarioTypes { get; }

        public abstract void AddScenario<T>(T scenario) where T : class, IScenario;

        public abstract void RemoveScenario(string label);

        public abstract T GetScenario<T>(string strLabel) where T : class, IScenario;

        public abstract void SetScenario<T>(string strLabel, T scenario) where T : class, IScenario;
        #endregion

        /// <summary>
        /// Existence checks and label suggestions consult only the labels this manager knows.
        /// </summary>
        protected UniqueLabelManager labelmgr = new UniqueLabelManager();

        #region ISupportDirtyEvents
        public event BRASATEC.Application.DirtyEventHandler DirtyChanged;

        [XmlIgnore]
        public bool IsDirty { get { return bIsDirty; } }

        public void SetDirty() 
        { 
            var dirty = true;
            // ORing with true leaves the flag set; the event fires on every call, even when the
            // flag was already dirty.
            bIsDirty |= dirty; if (null != DirtyChanged) { DirtyChanged(this, bIsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty); } 
        }

        public void ClearDirty() 
        { 
            // Always raises the event with NotDirty.
            bIsDirty = false; if (null != DirtyChanged) { DirtyChanged(this, bIsDirty ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty); } 
        }
        #endregion

        #region API
        public bool DoesScenarioExist(string strLabel) { return !labelmgr.IsUnique(strLabel); }

        /// <summary>
        /// A null or empty candidate falls back to "Scenario1" before being made unique.
        /// </summary>
        public string SuggestLabel(string strCandidate) { return string.IsNullOrEmpty(strCandidate) ? labelmgr.Uniqueify("Scenario1") : labelmgr.Uniqueify(strCandidate); }
        #endregion
    }
}
