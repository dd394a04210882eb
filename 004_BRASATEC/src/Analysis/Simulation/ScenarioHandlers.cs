/*
 * Declares two void callback signatures; only the change one also takes a label string.
 */
using System;

namespace BRASATEC.Analysis.Simulation
{
    public delegate void ChangeScenarioHandler(String strType, String strLabel);

    public delegate void CreateScenarioHandler(String strType);
}
