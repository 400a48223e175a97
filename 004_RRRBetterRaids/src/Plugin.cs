/*
 * Plugin entry point that binds this mod's configuration and installs Harmony patches that retune
 * the game's random raid system. Awake patches CoreFeatures unconditionally, binds values and
 * feature toggles, and hands each optional patch class its own toggle. It also registers extra
 * event names to scale per tier. When RandEventSystem starts, CoreFeatures applies the configured
 * interval and chance, then runs vanilla fixes, custom event generation, scaling and a final pass
 * over all events in that order. The remaining patches change event mob behaviour, spawning, event
 * timing and minimap pins, and several compare against the same static timing fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using RRRCore;
using UnityEngine;
using Logger = BepInEx.Logging.Logger;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace RRRBetterRaids
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("com.britera.rrrcore", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("asharppen.valheim.custom_raids", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.britera.rrrnpcs", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.britera.rrrmonsters", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        private const string GUID = "com.britera.rrrbetterraids";
        private const string NAME = "RRRBetterRaids";
        private const string VERSION = "0.1.2";

        // For easier access in this file or to drill to other files
        internal static ManualLogSource log;

        // Configs
        // Section types should be the same if they are from the same mod
        // Section is shown as a header/dropdown before the config name
        // Section is also shown in debug log when changing a config
        internal static int EventIntervalMin = 6;
        /// <summary>
        /// A percentage; PostponeEventIfNoOneHome writes it back onto RandEventSystem after
        /// temporarily forcing the chance to 100.
        /// </summary>
        internal static int RandomEventChance = 17;
        internal static int EventMobCountMulti = 1;
        /// <summary>
        /// Not bound to config. DontRespawnEventMobs lets event spawners run only while event time
        /// is below EventSpawnPeriod. The mob-found handler rewinds event time to that same value
        /// once it passes EventResetPeriod.
        /// </summary>
        internal static float EventSpawnPeriod = 5f;
        internal static float EventResetPeriod = 10f;
        internal static float EventDuration = 20f;

        // Global Key Names
        public const string Conf_VanillaFixes = "VanillaFixes";
        /// <summary>
        /// Conf_* are config entry names read back by name in CoreFeatures; KeyKilled* are global
        /// keys set on death and required by the custom events' keysReq.
        /// </summary>
        public const string Conf_ScaleEvents = "ScaleEvents";
        public const string Conf_AllBiomes = "AllEventsAllBiomes";
        public const string KeyKilledGhost = "killed_ghost";
        public const string KeyKilledDeathsquito = "killed_deathsquito";

        /// <summary>
        /// Pins created by UpdateEventMobMinimapPins, kept so the next update can remove exactly
        /// those pins.
        /// </summary>
        private static readonly List<Minimap.PinData> EventMobPins = new List<Minimap.PinData>();

        //The Awake() method is run at the very start when the game is initialized.
        private void Awake()
        {
            // Assigned before anything else so patches and helpers can log through it.
            log = Logger;

            var harmony = new Harmony(GUID);
            // CoreFeatures is patched unconditionally; the toggleable patch classes below go
            // through BindPatchConfig instead.
            harmony.CreateClassProcessor(typeof(CoreFeatures)).Patch();

            // Configs used outside patches
            EventIntervalMin = RRRCore.Util.BindAndStore(Config, NAME, "Config.Values", nameof(EventIntervalMin),
                EventIntervalMin,
                "The interval in minutes between each time the game attempts to start an event. Vanilla game default is 46.").Value;

            // .Value is read once here into the static field, so config edits made after Awake do
            // not reach it.
            RandomEventChance = RRRCore.Util.BindAndStore(Config, NAME, "Config.Values", nameof(RandomEventChance),
                RandomEventChance,
                "The percent chance (0-100) that an event starts each EventIntervalMin. Vanilla game default is 20.").Value;

            EventMobCountMulti = RRRCore.Util.BindAndStore(Config, NAME, "Config.Values", nameof(EventMobCountMulti),
                EventMobCountMulti,
                "This will multiply the number of mobs spawned in ALL raids. Increase at your own risk! High settings can spawn a LOT of mobs and may crash your game.").Value;

            // These three flags are only stored here; CoreFeatures reads them by name each time
            // RandEventSystem starts.
            RRRCore.Util.BindAndStore(Config, NAME, "Feature.Optional", Conf_VanillaFixes, true,
                "Applies small fixes to vanilla events. If you modify vanilla events with another mod, you may need to turn this off.");

            RRRCore.Util.BindAndStore(Config, NAME, "Feature.Optional", Conf_ScaleEvents, true,
                "Scale events up through all higher tiers.");

            RRRCore.Util.BindAndStore(Config, NAME, "Feature.Optional", Conf_AllBiomes, true,
                "Allow all events to trigger in any biome.");

            new RaidersActuallyRaid {section = "Feature.Optional"}.BindPatchConfig(NAME, Config, harmony);
            new EventsDontEndUntilMobsDie {section = "Feature.Optional"}.BindPatchConfig(NAME, Config, harmony);
            new DontRespawnEventMobs {section = "Feature.Optional"}.BindPatchConfig(NAME, Config, harmony);
            new DontOverlapRandomEvents {section = "Feature.Optional"}.BindPatchConfig(NAME, Config, harmony);
            new PostponeEventIfNoOneHome {section = "Feature.Optional"}.BindPatchConfig(NAME, Config, harmony);
            new UpdateEventMobMinimapPins {section = "Feature.Optional"}.BindPatchConfig(NAME, Config, harmony);
            new AlwaysForceEventEnvironment {section = "Feature.MayBreakIfChanged"}.BindPatchConfig(NAME, Config, harmony);
            new CatchMobDeathsForKeys {section = "Feature.MayBreakIfChanged"}.BindPatchConfig(NAME, Config, harmony);

            // Toggle for individual additional raids usually provided by this mod
            var strDisable = "Disable to remove this raid.";
            // One enable toggle per raid in CustomEvents.Added, keyed by the raid name that
            // IsEventEnabled later looks up.
            foreach (var custom in CustomEvents.Added)
                RRRCore.Util.BindAndStore(Config, NAME, "Raids.Enabled", custom.name, true, strDisable);

            // Toggle for individual raids provided by other RRR mods
            WriteConfigs(strDisable, "RRRNpcs", CustomEvents.OtherModRRRNpcs);
            WriteConfigs(strDisable, "RRRMonsters", CustomEvents.OtherModRRRMonsters);

            // Event scaling for events not covered by this mod
            for (var x = 1; x <= Events.EvProgMaxTier; x++)
            {
                // One ScaleT setting per tier from 1 through EvProgMaxTier; names listed for tier
                // x go into AllEvents at index x - 1.
                var line = Config.Bind("zOtherMods.ScaleOtherRaids", $"ScaleT{x}", "",
                    "Comma-separated list of custom event names (CASE-SENSITITVE) to be auto-scaled to all tiers above this one. Any global keys not related to tier progression will be preserved.").Value;
                if (Utility.IsNullOrWhiteSpace(line)) continue;
                // Example: "EvA, EvB ,,EvA" in ScaleT2 adds EvA and EvB to AllEvents[1]. The blank
                // entry is skipped, and the second EvA fails IsEventUnique.
                var events = line.Split(',').Select(s => s.Trim());
                foreach (var entry in events)
                    if (!Utility.IsNullOrWhiteSpace(entry) && IsEventUnique(entry))
                        Events.AllEvents[x - 1].Add(entry);
            }
        }

        /// <summary>
        /// Binds toggles in a zOtherMods.&lt;pluginName&gt; section, one per event in customEvents
        /// and one per enemy name from that mod, all defaulting to true. Nothing is bound when the
        /// other plugin is absent, and a pluginName other than RRRNpcs or RRRMonsters throws.
        /// </summary>
        private void WriteConfigs(string strDisable, string pluginName,
            List<CustomEvents.CustomEvent> customEvents)
        {
            if (RRRCore.Util.DoesPluginExist(RRRPluginGuids.FromName(pluginName)))
            {
                // Only the matching arm runs, so the other mod's name list is read only after its
                // presence has been checked.
                var customNames = pluginName switch
                {
                    "RRRNpcs" => GetNpcNames(),
                    "RRRMonsters" => GetMonsterNames(),
                    _ => throw new Exception("Unexpected pluginName: " + pluginName)
                };

                var section = $"zOtherMods.{pluginName}";
                var strRequires = $" Requires other mod: {pluginName}";

                foreach (var custom in customEvents)
                    RRRCore.Util.BindAndStore(Config, NAME, section, custom.name, true, strDisable + strRequires);
                foreach (var name in customNames)
                    RRRCore.Util.BindAndStore(Config, NAME, section, name, true,
                        $"Disable to remove this enemy from raids.{strRequires}.");
            }
        }

        private static List<string> GetMonsterNames()
        {
            return RRRMonsters.Names.All;
        }

        private static List<string> GetNpcNames()
        {
            return RRRNpcs.Names.All;
        }

        /// <summary>
        /// Linear scan over every tier list; a name already present in any tier counts as taken, so
        /// each name is scaled from at most one tier.
        /// </summary>
        private static bool IsEventUnique(string entry)
        {
            foreach (var list in Events.AllEvents)
                foreach (var val in list)
                    if (val == entry)
                        return false;
            return true;
        }

        [HarmonyPatch]
        public class CoreFeatures
        {
            // We use this to hook into EventSystem start and adjust some things
            [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.Start))]
            private static void Postfix(RandEventSystem __instance)
            {
                // This forces the event check which is done every 46 minutes
                // Make it once every N minutes instead
                __instance.m_eventIntervalMin = EventIntervalMin;

                // Make it more or less often
                __instance.m_eventChance = RandomEventChance;

                // Fixes run before the custom events are added, so they act only on the events
                // already in m_events; scaling and ModifyAllEvents run afterwards and receive the
                // list with the custom events included.
                if (RRRCore.Util.ConfigBool(NAME, Conf_VanillaFixes))
                    Events.FirstFixes(__instance);

                CustomEvents.GenerateEvents(__instance);

                if (RRRCore.Util.ConfigBool(NAME, Conf_ScaleEvents))
                    Events.ScaleEvents(__instance);

                Events.ModifyAllEvents(__instance);
            }
        }

        [HarmonyPatch]
        public class RaidersActuallyRaid : RRRTogglePatch
        {
            public RaidersActuallyRaid()
            {
                description =
                    "Soft-touch fixes to MonsterAI for raid mobs to make sure they actually attack you and your base. Don't change this on its own. Without this, event mobs can aggro on, for instance, Deer, chasing them away from the event area. If EventsDontEndUntilMobsDie is still enabled, these 'lost mobs' can prolong an event indefinitely.";
            }

            [HarmonyPostfix]
            [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.Start))]
            private static void NeverFlee(MonsterAI __instance)
            {
                // Applied once when the AI starts: event creatures stop fleeing when hurt and
                // unable to reach their target.
                if (__instance.IsEventCreature()) __instance.m_fleeIfHurtWhenTargetCantBeReached = false;
            }

            [HarmonyPostfix]
            [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.UpdateAI))]
            private static void AlwaysAlert(MonsterAI __instance)
            {
                // Runs on every AI update, so an event creature is put back on alert every tick.
                if (__instance.IsEventCreature()) __instance.Alert();
            }
        }

        [HarmonyPatch]
        public class DontOverlapRandomEvents : RRRTogglePatch
        {
            public DontOverlapRandomEvents()
            {
                description = "Ensures you don't get hit by two events at once.";
            }

            [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.StartRandomEvent))]
            private static bool Prefix(RandEventSystem __instance)
            {
                // Returning false skips the original, so no new random event starts while one is
                // current; this reads the singleton rather than __instance.
                return RandEventSystem.instance.GetCurrentRandomEvent() == null;
            }
        }

        [HarmonyPatch]
        public class EventsDontEndUntilMobsDie : RRRTogglePatch
        {
            /// <summary>
            /// Route name shared by the client-side broadcast and the handler registered when
            /// RandEventSystem starts.
            /// </summary>
            private const string RpcKey = "RRRReportEventMobsFound";

            public EventsDontEndUntilMobsDie()
            {
                description = "Events will extend indefinitely until all event mobs are dead.";
            }

            [HarmonyPostfix]
            [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.RPC_SetEvent))]
            private static void ClientReceivesPing(RandEventSystem __instance, string eventName, float time,
                Vector3 pos)
            {
                // Dedicated servers skip the scan, and so does a blank event name.
                if (ZNet.instance.IsDedicated() || Utility.IsNullOrWhiteSpace(eventName)) return;

                // Check for this mod's event mobs
                var allAi = BaseAI.GetAllInstances();
                // At most one broadcast per call: the loop returns after the first event creature
                // loaded on this client.
                foreach (var ai in allAi)
                    if (ai is MonsterAI monsterAi && monsterAi.IsEventCreature())
                    {
                        ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, RpcKey);
                        return;
                    }
            }

            [HarmonyPostfix]
            [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.Start))]
            private static void RegisterCustomRPC(RandEventSystem __instance)
            {
                // Registered on every peer at RandEventSystem start, so the server has the handler
                // when a client's broadcast arrives.
                ZRoutedRpc.instance.Register(RpcKey, new Action<long>(RPC_RRRReportEventMobsFound));
            }

            /// <summary>
            /// Server-side: any peer reporting living event mobs rewinds the active event's time,
            /// which keeps the event running.
            /// </summary>
            private static void RPC_RRRReportEventMobsFound(long sender)
            {
                // Only server should process this
                if (!ZNet.instance.IsServer()) return;

                // Paranoid sanity checks
                if (RandEventSystem.instance == null || RandEventSystem.instance.m_randomEvent == null) return;
                // Example: with EventResetPeriod 10 and EventSpawnPeriod 5, a time of 12 becomes 5
                // and a time of 8 is left alone. The new value is also the cutoff
                // DontRespawnEventMobs compares GetTime against.
                var ev = RandEventSystem.instance.m_randomEvent;

                // To keep the event going, reset the timer
                if (ev.m_time > EventResetPeriod)
                    // The game will SKIP spawning mobs if the remaining event time is too low
                    ev.m_time = EventSpawnPeriod;
            }
        }

        [HarmonyPatch]
        public class DontRespawnEventMobs : RRRTogglePatch
        {
            public DontRespawnEventMobs()
            {
                description =
                    "Make events spawn all their mobs up front, and not respawn them (one wave). WARNING: IF YOU TURN THIS OFF, you must also turn off EventsDontEndUntilMobsDie or your events will never end!";
            }

            [HarmonyPatch(typeof(SpawnSystem), nameof(SpawnSystem.UpdateSpawnList))]
            private static bool Prefix(SpawnSystem __instance, bool eventSpawners)
            {
                // Only the event-spawner pass is gated; ordinary world spawning always runs the
                // original.
                if (eventSpawners)
                {
                    var curEvent = RandEventSystem.instance.GetCurrentRandomEvent();
                    // Returning false skips the original. With EventSpawnPeriod 5, a time of 3
                    // still spawns, while 5 or later spawns nothing more, leaving one wave.
                    if (curEvent != null && curEvent.GetTime() >= EventSpawnPeriod)
                        return false;
                }

                return true;
            }
        }

        [HarmonyPatch]
        public class PostponeEventIfNoOneHome : RRRTogglePatch
        {
            public PostponeEventIfNoOneHome()
            {
                description =
                    "In vanilla, if an event is randomly chosen to start, and no player is at a base, the event is discarded. This makes accurately tuning event frequency impossible. This setting causes the event to wait until someone returns to base instead of discarding. Turning this off will reduce event frequency more or less depending on how much time you spend at base.";
            }

            [HarmonyPatch(typeof(RandEventSystem), nameof(RandEventSystem.GetPossibleRandomEvents))]
            private static void Postfix(RandEventSystem __instance,
                List<KeyValuePair<RandomEvent, Vector3>> __result)
            {
                // A non-empty result restores the configured chance, replacing any 100 set
                // earlier. An empty result sets the timer to (interval - 1) * 60 and the chance to
                // 100. With EventIntervalMin 6 the timer becomes 300, which is 60 below the 360
                // seconds of a full interval.
                if (__result.Count > 0)
                {
                    __instance.m_eventChance = RandomEventChance;
                    return;
                }

                // Put event check back into the pool for the next round
                __instance.m_eventTimer = (__instance.m_eventIntervalMin - 1) * 60;
                // Ups the odds to 100% the next round if the result was empty (player not home)
                __instance.m_eventChance = 100;
            }
        }

        [HarmonyPatch]
        public class UpdateEventMobMinimapPins : RRRTogglePatch
        {
            public UpdateEventMobMinimapPins()
            {
                description = "Enhances the normal map event markers with pins marking the location of each event mob.";
            }

            [HarmonyPatch(typeof(Minimap), nameof(Minimap.UpdateEventPin))]
            private static void Postfix(Minimap __instance)
            {
                // Old pins are removed before the current-event check, so they disappear as soon
                // as no event is running.
                foreach (var pin in EventMobPins)
                    __instance.RemovePin(pin);
                EventMobPins.Clear();

                var curEvent = RandEventSystem.instance.GetCurrentRandomEvent();
                if (curEvent == null) return;

                // Can't use curEvent.m_pos, it's vector.zero sometimes
                var allAi = BaseAI.GetAllInstances().OfType<MonsterAI>();
                foreach (var ai in allAi)
                {
                    // One RandomEvent pin per event creature at its current position, rebuilt on
                    // every UpdateEventPin call.
                    if (ai is { } && ai.IsEventCreature())
                        EventMobPins.Add(__instance.AddPin(ai.transform.position,
                            Minimap.PinType.RandomEvent, "", false,
                            false));
                }
            }
        }

        [HarmonyPatch]
        public class AlwaysForceEventEnvironment : RRRTogglePatch
        {
            public AlwaysForceEventEnvironment()
            {
                description = "Required for event environments. Only change if you know what you are doing.";
            }

            // Need locations to have InEnvironment consistently true
            [HarmonyPatch(typeof(RandomEvent), nameof(RandomEvent.InEventBiome))]
            private static void Postfix(RandomEvent __instance, ref bool __result)
            {
                // Every RandomEvent reports being in its event biome wherever it is, which matters
                // for the custom events created with biome None.
                __result = true;
            }
        }

        [HarmonyPatch]
        public class CatchMobDeathsForKeys : RRRTogglePatch
        {
            public CatchMobDeathsForKeys()
            {
                description =
                    "Required for events that depend on custom on-death global keys. Only change if you know what you are doing.";
            }

            [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
            private static void Postfix(Character __instance)
            {
                // A prefix match on the GameObject name also counts instantiated names such as
                // Ghost(Clone). These keys unlock EvGhosts and EvDeathsquitos through their
                // keysReq.
                if (__instance.gameObject.name.StartsWith("Ghost")) ZoneSystem.instance.SetGlobalKey(KeyKilledGhost);
                if (__instance.gameObject.name.StartsWith("Deathsquito"))
                    ZoneSystem.instance.SetGlobalKey(KeyKilledDeathsquito);
            }
        }
    }
}
