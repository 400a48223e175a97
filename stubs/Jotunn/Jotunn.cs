// Stand-in for the modding library: a plugin that tells mods when the game's prefabs are ready,
// adds their pieces to the piece tables and the scene, feeds their translations to the game,
// hands them a server's config values, and renders piece icons (as blank sprites).
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn
{
    [BepInPlugin(ModGuid, "Jotunn", "2.0.0")]
    public class Main : BaseUnityPlugin
    {
        public const string ModGuid = "com.jotunn.jotunn";

        private void Awake()
        {
            new Harmony(ModGuid).PatchAll(typeof(Main).Assembly);
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class VanillaPrefabsAvailable
        {
            private static void Postfix() => PrefabManager.RaiseVanillaPrefabsAvailable();
        }

        [HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
        private static class AddTranslations
        {
            private static void Postfix(Localization __instance, string language) => LocalizationManager.Instance.AddWords(__instance, language);
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel
    {
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        Minor
    }

    /// Which peers must have the mod, at which version. This process is the only peer, so
    /// nothing is compared.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
        }
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string PieceTable { get; set; } = "";
        public string Category { get; set; } = "";
    }
}

namespace Jotunn.Entities
{
    /// A copy of a game prefab under a new name, kept inactive until the piece is placed.
    public class CustomPiece
    {
        private static GameObject s_container;

        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            PieceConfig = pieceConfig;
            GameObject source = PrefabManager.Instance.GetPrefab(baseName);
            if (source == null)
            {
                return;
            }
            if (!s_container)
            {
                s_container = new GameObject("CustomPrefabs");
                s_container.SetActive(false);
            }
            PiecePrefab = Object.Instantiate(source, s_container.transform);
            PiecePrefab.name = name;
            Piece piece = PiecePrefab.GetComponent<Piece>();
            piece.m_name = pieceConfig.Name;
            piece.m_description = pieceConfig.Description;
        }

        public GameObject PiecePrefab { get; }
        public PieceConfig PieceConfig { get; }
    }

    /// A mod's translations by language and key.
    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> m_translations = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, string key, string value)
        {
            if (!m_translations.TryGetValue(language, out Dictionary<string, string> words))
            {
                m_translations[language] = words = new Dictionary<string, string>();
            }
            words[key] = value;
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static readonly PrefabManager Instance = new PrefabManager();

        /// Raised when the game's prefabs are in its scene.
        public static event Action OnVanillaPrefabsAvailable;

        internal static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        public GameObject GetPrefab(string name) => ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;

        public static class Cache
        {
            /// The component of the prefab with that name.
            public static T GetPrefab<T>(string name) where T : Component
            {
                GameObject prefab = Instance.GetPrefab(name);
                return prefab ? prefab.GetComponent<T>() : null;
            }
        }
    }

    public class PieceManager
    {
        public static readonly PieceManager Instance = new PieceManager();

        /// Adds the piece to its table and to the game's scene, so that it can be built and placed.
        public bool AddPiece(CustomPiece customPiece)
        {
            PieceTable table = PrefabManager.Cache.GetPrefab<PieceTable>(customPiece.PieceConfig.PieceTable);
            if (customPiece.PiecePrefab == null || table == null || ZNetScene.instance.GetPrefab(customPiece.PiecePrefab.name))
            {
                return false;
            }
            table.m_pieces.Add(customPiece.PiecePrefab);
            ZNetScene.instance.m_prefabs.Add(customPiece.PiecePrefab);
            return true;
        }
    }

    public class LocalizationManager
    {
        public static readonly LocalizationManager Instance = new LocalizationManager();

        private readonly CustomLocalization m_localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => m_localization;

        internal void AddWords(Localization localization, string language)
        {
            if (m_localization.m_translations.TryGetValue(language, out Dictionary<string, string> words))
            {
                foreach (KeyValuePair<string, string> word in words)
                {
                    localization.AddWord(word.Key, word.Value);
                }
            }
        }
    }

    public class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; set; }
    }

    public static class SynchronizationManager
    {
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        /// The host's call when a server's values arrive: each admin-only entry of the loaded
        /// plugins takes its value (by "Section.Key"), then the mods are told.
        public static void ReceiveServerConfig(IDictionary<string, string> values, bool initial)
        {
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                ConfigFile config = info.Instance.Config;
                foreach (ConfigDefinition definition in config.Keys)
                {
                    ConfigEntryBase entry = config[definition];
                    bool adminOnly = Array.Exists(entry.Description.Tags, tag => tag?.GetType().GetField("IsAdminOnly")?.GetValue(tag) is true);
                    if (adminOnly && values.TryGetValue(definition.Section + "." + definition.Key, out string text))
                    {
                        entry.SetSerializedValue(text);
                    }
                }
            }
            OnConfigurationSynchronized?.Invoke(null, new ConfigurationSynchronizationEventArgs { InitialSynchronization = initial });
        }
    }

    public class RenderManager
    {
        public static readonly RenderManager Instance = new RenderManager();

        public static readonly Quaternion IsometricRotation = new Quaternion(0.2f, 0.4f, -0.1f, 0.9f);

        public class RenderRequest
        {
            public RenderRequest(GameObject target) => Target = target;

            public GameObject Target { get; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public float ParticleSimulationTime { get; set; }
        }

        /// Nothing is drawn here: the icon is a blank sprite named after the prefab.
        public Sprite Render(RenderRequest renderRequest) => new Sprite { name = renderRequest.Target.name };
    }
}
