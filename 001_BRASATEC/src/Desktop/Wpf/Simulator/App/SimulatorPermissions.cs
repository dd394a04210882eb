/*
 * Permission profiles map each simulator permission to two flags, one for client mode and one for
 * server mode. The manager adds a non-serialized client-mode switch and can be filled by copying
 * entries from another permissions source or from a profile.
 */
using BRASATEC;
using BRASATEC.Extensions.Core;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public class PermissionsProfile : SerializableDictionary<SimulatorPermission, (bool ClientMode, bool ServerMode)>, System.IEquatable<PermissionsProfile>
    {
        public PermissionsProfile() : base()
        {
        }

        /// <summary>
        /// Compares both flags for every key of this profile, looking each key up in other; keys
        /// found only in other are never visited.
        /// </summary>
        public bool Equals(PermissionsProfile other)
        {
            if ((object)other == null)
            {
                return false;
            }
            foreach (var key in Keys)
            {
                if (this[key].ClientMode != other[key].ClientMode)
                {
                    return false;
                }
                if (this[key].ServerMode != other[key].ServerMode)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class SimulatorPermissionsManager : PermissionsProfile, ISimulatorPermissions
    {
        /// <summary>
        /// XmlIgnore keeps this flag out of the serialized dictionary, so a loaded manager starts
        /// with true.
        /// </summary>
        [XmlIgnore]
        internal bool IsClientMode { get; set; } = true;
        public SimulatorPermissionsManager() : base()
        {
        }

        /// <summary>
        /// Copies entries one key at a time; a null source leaves the manager empty, as FromProfile
        /// does for a null profile.
        /// </summary>
        public SimulatorPermissionsManager(ISimulatorPermissions other) : this()
        {
            if (other != null)
            {
                foreach (var key in other.Keys)
                {
                    this[key] = other[key];
                }
            }
        }

        public static SimulatorPermissionsManager FromProfile(PermissionsProfile profile)
        {
            SimulatorPermissionsManager retValue = new SimulatorPermissionsManager();
            if (profile != null)
            {
                foreach (var key in profile.Keys)
                {
                    retValue[key] = profile[key];
                }
            }
            return retValue;
        }

        /// <summary>
        /// Builds a new three-element array on every access.
        /// </summary>
        public static IEnumerable<SimulatorPermission> FixedPermissions =>
            new SimulatorPermission[]
            {
                SimulatorPermission.NewProject,
                SimulatorPermission.ProjectDataUtilityRuns,
                SimulatorPermission.ClientSimulations
            };
    }
}
