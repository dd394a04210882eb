using System.Collections.Generic;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// The features a simulator package restricts, each with whether it is granted in client
    /// mode and in server mode.
    /// </summary>
    public interface ISimulatorPermissions : IDictionary<SimulatorPermission, (bool ClientMode, bool ServerMode)>
    {
    }
}
