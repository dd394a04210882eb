using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace BRASATEC.Analysis.Simulation
{
    using BRASATEC.Application;

    /// <summary>
    /// Provides an abstract implementation of the IScenarioManager interface.
    /// </summary>
    public abstract class ScenarioManagerBase : IScenarioManager, ISupportDirtyEvents
    {

        private event DirtyEventHandler eventDirtyChanged;

        private bool bIsDirty; // false implicitly

        /// <summary>
        /// Gets an enumeration on the valid scenario types.
        /// </summary>
        public abstract IEnumerable<string> ScenarioTypeNames { get; }

        /// <summary>
        /// Gets an enumeration of the scenario type menu text.
        /// </summary>
        public abstract IEnumerable<string> ScenarioTypeMenuText { get; }

        /// <summary>
        /// Determines if the 'Duplicate' menu option should be shown.
        /// </summary>
        public abstract bool ShowDuplicateMenu { get; }

        /// <summary>
        /// Gets the number of scenarios in this manager.
        /// </summary>
        public abstract int ScenarioCount { get; }

        /// <summary>
        /// A protected UniqueLabelManager object.
        /// </summary>
        protected UniqueLabelManager labelmgr = new UniqueLabelManager();

        /// <summary>
        /// Gets an IScenario object using a label.
        /// </summary>
        /// 
        /// <param name="strLabel">The label of the IScenario.</param>
        /// 
        /// <returns>The IScenario object.</returns>
        public abstract IScenario this[string strLabel] { get; }

        /// <summary>
        /// Gets an enumeration of the Scenario labels.
        /// </summary>
        public abstract IEnumerable<string> ScenarioLabels { get; }

        /// <summary>
        /// Gets an enumeration of the Scenario types.
        /// </summary>
        public abstract IEnumerable<string> ScenarioTypes { get; }

        /// <summary>
        /// A public add method to add scenarios.
        /// </summary>
        /// 
        /// <typeparam name="T">The type of scenario being added.</typeparam>
        /// 
        /// <param name="scenario">The scenario being added.</param>
        public abstract void AddScenario<T>(T scenario) where T : class, IScenario;

        /// <summary>
        /// A public remove method to remove scenarios based on label.
        /// </summary>
        /// 
        /// <param name="label">The label of the scenario.</param>
        public abstract void RemoveScenario(string label);

        /// <summary>
        /// Looks up scenario by label and if successful returns it as Type T. 
        /// If the label doesn't exist the method should throw an exception. 
        /// If the label doesn't map to a scenario of Type T an exception should be thrown.
        /// </summary>
        /// 
        /// <typeparam name="T">The type of scenario being selected.</typeparam>
        /// 
        /// <param name="label">The scenario label.</param>
        /// 
        /// <returns>The scenario of type T.</returns>
        public abstract T GetScenario<T>(string label) where T : class, IScenario;

        /// <summary>
        /// Sets a scenario of Type T. <note>If 'label' matches an existing scenario this operation should succeed and replace the existing scenario.
        /// <para>If an different scenario type T is assigned to the same label an exception should be thrown.</para>
        /// <para>If a scenario of type T (scenario.GetType()) doesn't exist a new one should be created and returned.</para></note>
        /// </summary>
        /// 
        /// <typeparam name="T">The type of scenario being set.</typeparam>
        /// 
        /// <param name="label">The label of the scenario being set.</param>
        /// <param name="scenario">The scenario of type T.</param>
        public abstract void SetScenario<T>(string label, T scenario) where T : class, IScenario;
        /// <summary>
        /// Checks to see if the Scenario exists or not.
        /// </summary>
        /// 
        /// <param name="strLabel">The Scenario label.</param>
        /// 
        /// <returns>True when the Scenario exists.</returns>
        public bool DoesScenarioExist(string strLabel)
        {
            // A label already held by the label manager is no longer unique, which is what marks
            // the scenario as existing.
            return labelmgr.IsUnique(strLabel) == false;
        }

        /// <summary>
        /// Used to suggest a label for a scenario.
        /// </summary>
        /// 
        /// <param name="strCandidate">The scenario label.</param>
        /// 
        /// <returns>The new scenario label or a suggested label.</returns>
        public string SuggestLabel(string strCandidate)
        {
            // Blank or null candidates start from "Scenario1"; either way the label manager
            // adjusts the text until it is unique.
            return String.IsNullOrEmpty(strCandidate) ? labelmgr.Uniqueify("Scenario1", false) : labelmgr.Uniqueify(strCandidate, false);
        }

        #region ISupportDirtyEvents Members

        /// <summary>
        /// Event used for when one or more scenarios have been changed.
        /// </summary>
        public event DirtyEventHandler DirtyChanged
        {
            add
            {
                // A handler already in the invocation list is not added again, so one subscriber
                // is never notified twice.
                if (eventDirtyChanged == null || !eventDirtyChanged.GetInvocationList().Contains(value))
                {
                    eventDirtyChanged += value;
                }
            }

            remove { eventDirtyChanged -= value; }
        }

        /// <summary>
        /// Gets a value indicating whether the object is dirty or not.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return bIsDirty;
            }
        }

        /// <summary>
        /// Sets the object as dirty.
        /// </summary>
        public void SetDirty()
        {
            bool bDirty = true;
            // Dirtiness only accumulates here; only ClearDirty resets it.
            bIsDirty |= bDirty;

            // The delegate is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            var dirtyChanged = this.eventDirtyChanged;
            if (dirtyChanged != null)
            {
                // Listeners are raised on every call, even when the object was already dirty.
                dirtyChanged(this, bIsDirty == true ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
            }
        }

        /// <summary>
        /// Sets the object as if it is not dirty.
        /// </summary>
        public void ClearDirty()
        {
            bIsDirty = false;

            var dirtyChanged = this.eventDirtyChanged;
            if (dirtyChanged != null)
            {
                // Raised even when the object was already clean, so listeners can see repeated
                // NotDirty events.
                dirtyChanged(this, bIsDirty == true ? DirtyEventArgs.Dirty : DirtyEventArgs.NotDirty);
            }
        }

        #endregion ISupportDirtyEvents Members
    }
}
