// Stand-in for the BepInEx mod loader's chainloader: finds the plugins in a folder, loads each
// after its dependencies and records them by GUID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    /// <summary>
    /// BepInProcess attributes are never checked here, whereas BepInEx skips a plugin whose listed
    /// processes do not include the running game.
    /// </summary>
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Start(string folder)
        {
            ManualLogSource log = Logging.Logger.CreateLogSource("BepInEx");
            var found = new Dictionary<string, Type>();
            foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (assembly.GetReferencedAssemblies().Any(a => a.Name == "BepInEx"))
                {
                    foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && !t.IsAbstract))
                    {
                        found[type.GetCustomAttribute<BepInPlugin>().GUID] = type;
                    }
                }
            }

            var tried = new HashSet<string>();
            // A plugin loads after its dependencies; a missing hard dependency leaves it out.
            bool Load(string guid)
            {
                if (PluginInfos.ContainsKey(guid))
                {
                    return true;
                }
                if (!found.TryGetValue(guid, out Type type) || !tried.Add(guid))
                {
                    return false;
                }
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
                {
                    if (!Load(dependency.DependencyGUID) && dependency.Flags.HasFlag(BepInDependency.DependencyFlags.HardDependency))
                    {
                        log.LogError($"Could not load [{metadata.Name} {metadata.Version}] because it has a missing dependency: {dependency.DependencyGUID}");
                        return false;
                    }
                }
                log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                // Each plugin gets its own GameObject in this stub, while BepInEx adds every
                // plugin component to one shared manager object.
                var plugin = (BaseUnityPlugin)new GameObject(metadata.Name).AddComponent(type);
                PluginInfos[guid] = plugin.Info;
                return true;
            }

            foreach (string guid in found.Keys.OrderBy(g => g))
            {
                Load(guid);
            }
        }
    }
}
