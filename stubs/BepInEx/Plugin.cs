// Stand-in for the BepInEx mod loader: the plugin base class, its attributes, paths and
// the one helper the plugins call.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) => this.ProcessName = ProcessName;

        public string ProcessName { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public sealed class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// Reads the plugin's BepInPlugin attribute; its config file is <ConfigPath>/<GUID>.cfg.
        protected BaseUnityPlugin()
        {
            // A class without BepInPlugin fails here with a NullReferenceException, while BepInEx
            // throws an InvalidOperationException that names the class and the missing attribute.
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata, Instance = this };
            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        /// The game folder, set by the host.
        public static string GameRootPath { get; set; } = Directory.GetCurrentDirectory();
        /// <summary>
        /// Recomputed from GameRootPath on each read, which the host may set, whereas BepInEx fixes
        /// its paths once at startup.
        /// </summary>
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(string self) => string.IsNullOrWhiteSpace(self);
    }
}
