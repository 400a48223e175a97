/*
 * Starts the plugin: binds settings, adds Russian and English texts, and hooks piece creation to
 * the moment vanilla prefabs become available. It then applies all Harmony patches and logs which
 * of the four expected postfixes are in place. Local setting changes and server configuration
 * syncs only raise a pending flag. Update later reapplies prefab settings and rune stones in one
 * pass and logs a per-rune summary.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using RuneStones.Core;

namespace RuneStones
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "elralix.RuneStones";
        public const string Name = "Rune Stones";
        public const string Version = "0.1.3";

        internal static ManualLogSource Log;

        private static bool s_applyPending;
        private static string s_applyReason;

        private void Awake()
        {
            Log = Logger;
            Settings.Bind(Config);
            AddLocalization();

            // Every local setting change and every server sync goes through RequestApply, with a
            // reason that appears in the log line.
            Config.SettingChanged += (_, _) => RequestApply("настройки изменены");
            SynchronizationManager.OnConfigurationSynchronized += (_, e) =>
                RequestApply(e.InitialSynchronization
                    ? "получены настройки сервера"
                    : "обновлены настройки сервера");

            PrefabManager.OnVanillaPrefabsAvailable += Prefabs.Create;

            var harmony = new Harmony(Guid);
            // PatchAll applies every HarmonyPatch class in this assembly under the plugin's Guid,
            // which HasPostfix then looks for.
            harmony.PatchAll();

            bool calm = HasPostfix(AccessTools.Method(
                typeof(WaterVolume), "CalcWave",
                new[] { typeof(UnityEngine.Vector3), typeof(float), typeof(float),
                        typeof(float), typeof(float) }));
            bool water = HasPostfix(AccessTools.Method(
                typeof(WaterVolume), "Start"));
            bool spawn = HasPostfix(AccessTools.Method(
                typeof(SpawnSystem), "IsSpawnPointGood"));
            bool mend = HasPostfix(AccessTools.Method(
                typeof(WearNTear), "Awake"));
            // Each missing patch disables one feature, so each one gets its own error instead of
            // the combined success line.
            if (calm && water && spawn && mend)
            {
                Log.LogInfo(Name + " " + Version +
                    " загружен, патчи WaterVolume.CalcWave, WaterVolume.Start, " +
                    "SpawnSystem.IsSpawnPointGood и WearNTear.Awake применены.");
            }
            else
            {
                if (!mend)
                {
                    Log.LogError(Name + " " + Version +
                        ": патч WearNTear.Awake не применён, «Починка» не чинит.");
                }
                if (!calm)
                {
                    Log.LogError(Name + " " + Version +
                        ": патч WaterVolume.CalcWave не применён, «Штиль» не успокаивает " +
                        "физику в точном радиусе.");
                }
                if (!water)
                {
                    Log.LogError(Name + " " + Version +
                        ": патч WaterVolume.Start не применён, видимого штиля не будет.");
                }
                if (!spawn)
                {
                    Log.LogError(Name + " " + Version +
                        ": патч SpawnSystem.IsSpawnPointGood не применён, «Оберег» не запрещает " +
                        "появление монстров.");
                }
            }
        }

        private static bool HasPostfix(System.Reflection.MethodBase target)
        {
            // A null target means AccessTools did not find the method. Counting only postfixes
            // owned by Guid ignores patches from other mods.
            Patches patches = target == null ? null : Harmony.GetPatchInfo(target);
            return patches != null && patches.Postfixes.Any(p => p.owner == Guid);
        }

        /// <summary>
        /// Изменения настроек копятся и применяются здесь, в потоке Unity,
        /// одной пачкой за кадр.
        /// </summary>
        private void Update()
        {
            if (!s_applyPending)
            {
                return;
            }
            // The flag is cleared before applying, so a request raised during the apply schedules
            // another pass for the next frame.
            s_applyPending = false;
            // Passing true means recipe problems are logged again on every reapply.
            Prefabs.ApplySettings(true);
            RuneStone.ApplyAll();
            Log.LogInfo("Рунные камни: " + s_applyReason + ". " + Summary());
        }

        private static void RequestApply(string reason)
        {
            // The local-change reason never overwrites a reason already pending, so a server sync
            // followed by a local change in the same frame is logged as a server update. Any other
            // reason replaces the pending one.
            if (!s_applyPending || reason != "настройки изменены")
            {
                s_applyReason = reason;
            }
            s_applyPending = true;
        }

        private static string Summary()
        {
            // Each rune shows its radius in metres with at most one decimal, for example 12 or
            // 7.5. A rune without a radius shows its comfort bonus as +N, and a disabled rune
            // shows off.
            return string.Join(", ", RuneCatalog.All.Select(r =>
                r.Key + (Settings.Enabled(r.Kind)
                    ? (r.HasRadius
                        ? " " + Settings.Radius(r.Kind).ToString("0.#") + " м"
                        : " +" + Settings.ComfortBonus.Value)
                    : " выкл")));
        }

        private static void AddLocalization()
        {
            CustomLocalization loc = LocalizationManager.Instance.GetLocalization();
            foreach (RuneDef rune in RuneCatalog.All)
            {
                // The first character of each token is dropped to form the translation key.
                loc.AddTranslation("Russian", rune.NameToken.Substring(1), rune.NameRu);
                loc.AddTranslation("Russian", rune.DescriptionToken.Substring(1), rune.DescriptionRu);
                loc.AddTranslation("English", rune.NameToken.Substring(1), rune.NameEn);
                loc.AddTranslation("English", rune.DescriptionToken.Substring(1), rune.DescriptionEn);
            }
            loc.AddTranslation("Russian", "elralix_runestone_off", "Руна отключена на сервере");
            loc.AddTranslation("English", "elralix_runestone_off", "The rune is disabled on the server");
        }
    }
}
