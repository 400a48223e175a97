// Stand-in for the RRRCore mod: the shared helpers of the RRR mods. Config entries are bound and
// stored under the mod's name and key; a toggle patch is applied only when its entry is on.
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;

namespace RRRCore
{
    [BepInPlugin("com.britera.rrrcore", "RRRCore", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
    }

    public static class Util
    {
        private static readonly Dictionary<(string, string), ConfigEntryBase> Stored = new Dictionary<(string, string), ConfigEntryBase>();

        public static ConfigEntry<T> BindAndStore<T>(ConfigFile config, string modName, string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = config.Bind(section, key, defaultValue, description);
            Stored[(modName, key)] = entry;
            return entry;
        }

        public static bool ConfigBool(string modName, string key) => ((ConfigEntry<bool>)Stored[(modName, key)]).Value;

        /// False where nothing is stored.
        public static bool ConfigBoolNullSafe(string modName, string key) => Stored.ContainsKey((modName, key)) && ConfigBool(modName, key);

        public static bool DoesPluginExist(string guid) => Chainloader.PluginInfos.ContainsKey(guid);
    }

    public static class RRRPluginGuids
    {
        public static string FromName(string name) => "com.britera." + name.ToLowerInvariant();
    }

    /// A patch class that its mod can switch off: a bool entry named after the class.
    public abstract class RRRTogglePatch
    {
        public string section;
        public string description;

        public void BindPatchConfig(string modName, ConfigFile config, Harmony harmony)
        {
            if (Util.BindAndStore(config, modName, section, GetType().Name, true, description).Value)
            {
                harmony.CreateClassProcessor(GetType()).Patch();
            }
        }
    }
}
