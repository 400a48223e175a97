/*
 * Thin wrappers that look up boolean toggles stored through RRRCore, keyed by the owning mod's
 * name and the entry name. IsFeatureEnabled, IsMonsterEventUseEnabled and IsEventEnabled all read
 * the same RRRBetterRaids store and differ only in the name passed in.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using RRRCore;
using UnityEngine;

namespace RRRBetterRaids
{
    internal static class Util
    {
        internal static bool IsFeatureEnabled(string name)
        {
            return RRRCore.Util.ConfigBoolNullSafe("RRRBetterRaids", name);
        }

        internal static bool IsNpcEnabled(string name)
        {
            return RRRCore.Util.ConfigBoolNullSafe("RRRNpcs", name);
        }

        internal static bool IsMonsterEnabled(string name)
        {
            return RRRCore.Util.ConfigBoolNullSafe("RRRMonsters", name);
        }
        
        /// <summary>
        /// Per-enemy raid toggles are bound by WriteConfigs under this mod's store, which is why
        /// this reads RRRBetterRaids and not RRRMonsters.
        /// </summary>
        internal static bool IsMonsterEventUseEnabled(string name)
        {
            return RRRCore.Util.ConfigBoolNullSafe("RRRBetterRaids", name);
        }

        internal static bool IsEventEnabled(string name)
        {
            return RRRCore.Util.ConfigBoolNullSafe("RRRBetterRaids", name);
        }
    }
}
