/*
 * Defines this mod's extra raids as plain descriptors and turns each enabled one into tiered
 * RandomEvent entries appended to the game's RandEventSystem. GenerateEvents decides which
 * descriptors apply by checking this mod's toggles. For the two raids built on creatures from
 * other RRR mods, it also checks that the other plugin is loaded and the creature is enabled.
 * Generate builds one event per tier from a fresh base event, copies in the descriptor's text,
 * environment and global keys, lets Events adjust it to the tier, then fills in spawns by
 * dispatching on the descriptor name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RRRBetterRaids
{
    internal static class CustomEvents
    {
        internal const Heightmap.Biome ALL_BIOMES = (Heightmap.Biome)1023;

        /// <summary>
        /// Template for one custom raid; Generate emits one event for every tier from minTier to
        /// maxTier inclusive, so the default range produces six events.
        /// </summary>
        internal class CustomEvent
        {
            public string name;
            public string startMsg;
            public string endMsg;
            public string forceEnv;
            public int minTier = 1;
            public int maxTier = 6;
            /// <summary>
            /// Empty arrays by default, so Generate can AddRange both key lists without a null
            /// check.
            /// </summary>
            public string[] keysReq = new string[0];
            public string[] keysNotReq = new string[0];
        }

        /// <summary>
        /// Only offered once the killed_ghost global key is set, which CatchMobDeathsForKeys does
        /// when a Ghost dies; tiers 2 to 6 give five events.
        /// </summary>
        public static readonly CustomEvent EvGhosts = new CustomEvent
        {
            name = "RRR_EvGhosts",
            startMsg = "The dead shall have their toll...",
            endMsg = "The dead rest...",
            forceEnv = "Darklands_dark",
            minTier = 2,
            keysReq = new[] {Plugin.KeyKilledGhost}
        };

        public static readonly CustomEvent EvDeathsquitos = new CustomEvent
        {
            name = "RRR_EvDeathsquitos",
            startMsg = "A tiny bite can make you itch...",
            endMsg = "The buzzing fades...",
            minTier = 5,
            keysReq = new[] {Plugin.KeyKilledDeathsquito}
        };

        /// <summary>
        /// No required keys and no minimum above tier 1; generated only when the RRRNpcs plugin is
        /// loaded, and its spawn prefab is chosen per tier.
        /// </summary>
        public static readonly CustomEvent EvHostiles = new CustomEvent
        {
            name = "RRR_EvHostiles",
            startMsg = "A dreamy fog rolls in...",
            endMsg = "The fog is passing...",
            forceEnv = "Misty",
            minTier = 1
        };

        public static readonly CustomEvent EvTrollTosser = new CustomEvent
        {
            name = "RRR_EvTrollTosser",
            startMsg = "The ground is rumbling",
            endMsg = "The rumbles start to fade",
            minTier = 3
        };

        /// <summary>
        /// Added feeds the toggles bound in this mod's Raids.Enabled section; the other two lists
        /// are bound under the other mod's section, and only when that mod is loaded.
        /// </summary>
        internal static readonly List<CustomEvent> Added = new[] {EvGhosts, EvDeathsquitos}.ToList();

        internal static readonly List<CustomEvent> OtherModRRRNpcs = new[] {EvHostiles}.ToList();

        internal static readonly List<CustomEvent> OtherModRRRMonsters = new[] {EvTrollTosser}.ToList();

        /// <summary>
        /// Each check reads config toggles bound in Plugin.Awake, so this must run after Awake;
        /// every call appends the enabled raids' events again.
        /// </summary>
        internal static void GenerateEvents(RandEventSystem res)
        {
            if (Util.IsEventEnabled(EvGhosts.name)) Generate(res, EvGhosts);

            if (Util.IsEventEnabled(EvDeathsquitos.name)) Generate(res, EvDeathsquitos);

            if (RRRCore.Util.DoesPluginExist("com.britera.rrrnpcs") && Util.IsEventEnabled(EvHostiles.name) &&
                Util.IsNpcEnabled("RRR_Hostile") && Util.IsMonsterEventUseEnabled("RRR_Hostile"))
                Generate(res, EvHostiles);

            if (RRRCore.Util.DoesPluginExist("com.britera.rrrmonsters") &&
                Util.IsEventEnabled(EvTrollTosser.name) && Util.IsMonsterEnabled("RRR_TrollTosser") &&
                Util.IsMonsterEventUseEnabled("RRR_TrollTosser")) Generate(res, EvTrollTosser);
        }

        private static void Generate(RandEventSystem res, CustomEvent custom)
        {
            // Example: EvDeathsquitos has minTier 5 and maxTier 6, so this loop adds
            // RRR_EvDeathsquitos_T5 and RRR_EvDeathsquitos_T6.
            for (var x = custom.minTier; x <= custom.maxTier; x++)
            {
                var ev = MakeBaseEvent();
                ev.m_name = $"{custom.name}_T{x}";
                ev.m_startMessage = custom.startMsg;
                ev.m_endMessage = custom.endMsg;
                ev.m_forceEnvironment = custom.forceEnv;
                // The descriptor's key lists replace whatever the new event's lists start with, so
                // the tier adjustment below runs on an event that already carries them.
                ev.m_requiredGlobalKeys.Clear();
                ev.m_requiredGlobalKeys.AddRange(custom.keysReq);
                ev.m_notRequiredGlobalKeys.Clear();
                ev.m_notRequiredGlobalKeys.AddRange(custom.keysNotReq);
                Events.AdjustToTier(ev, x);
                // Spawns are filled in after AdjustToTier and receive the raw tier number.
                DoSpawns(ev, custom.name, x);
                res.m_events.Add(ev);
            }
        }

        /// <summary>
        /// Matches on the descriptor name, not the tiered event name; a name matching none of the
        /// four leaves the base spawn entry without a prefab.
        /// </summary>
        private static void DoSpawns(RandomEvent ev, string eventName, int newTier)
        {
            if (eventName == EvDeathsquitos.name) DoSpawnsDeathsquitos(ev, newTier);

            if (eventName == EvGhosts.name) DoSpawnsGhosts(ev, newTier);

            if (eventName == EvHostiles.name) DoSpawnsHostiles(ev, newTier);

            if (eventName == EvTrollTosser.name) DoSpawnsTrollTosser(ev, newTier);
        }

        private static void DoSpawnsDeathsquitos(RandomEvent ev, int newTier)
        {
            // Index 0 is the single spawn entry MakeBaseEvent creates.
            var s = ev.m_spawn[0];
            s.m_name = "Deathsquitos";
            // Tier 5 gives 3 + floor(5/6) = 3 Deathsquitos; tier 6 gives 4.
            s.m_maxSpawned = 3 + Mathf.FloorToInt(newTier / 6f);
            s.m_prefab = ZNetScene.instance.GetPrefab("Deathsquito");
            Events.ScaleEvProgLevel(s, EvDeathsquitos.minTier, newTier);
        }

        private static void DoSpawnsGhosts(RandomEvent ev, int newTier)
        {
            var s = ev.m_spawn[0];
            s.m_name = "Ghosts";
            // Tiers 2 and 3 give 3 Ghosts; tiers 4 to 6 give 4.
            s.m_maxSpawned = 3 + Mathf.FloorToInt(newTier / 4f);
            s.m_prefab = ZNetScene.instance.GetPrefab("Ghost");
            Events.ScaleEvProgLevel(s, EvGhosts.minTier, newTier);

            // 1 Vengeful Ghost (new tier)
            if (newTier >= 3)
            {
                if (RRRCore.Util.DoesPluginExist("com.britera.rrrmonsters") &&
                    Util.IsMonsterEnabled("RRR_GhostVengeful") && Util.IsMonsterEventUseEnabled("RRR_GhostVengeful"))
                {
                    var vghost = MakeBaseSpawnData();
                    ev.m_spawn.Add(vghost);
                    vghost.m_name = "VengefulGhost";
                    vghost.m_maxSpawned = 1;
                    vghost.m_prefab = ZNetScene.instance.GetPrefab("RRR_GhostVengeful");
                    // Scaled from one tier above the raid's minimum, which is tier 3, the first
                    // tier where this spawn appears.
                    Events.ScaleEvProgLevel(vghost, EvGhosts.minTier + 1, newTier);
                }
                else
                {
                    // Without the RRRMonsters ghost, two extra plain Ghosts are added instead, so
                    // tier 3 spawns 5 Ghosts and tier 4 spawns 6 plus the Wraith.
                    s.m_maxSpawned += 2;
                }
            }

            // 1 Wraith (new tier) - Wraith is a valheim mob
            if (newTier >= 4)
            {
                var wraith = MakeBaseSpawnData();
                ev.m_spawn.Add(wraith);
                wraith.m_name = "Wraith";
                wraith.m_maxSpawned = 1;
                wraith.m_prefab = ZNetScene.instance.GetPrefab("Wraith");
                // Its scaling base is minTier + 2, which is tier 4, the first tier where the
                // Wraith appears.
                Events.ScaleEvProgLevel(wraith, EvGhosts.minTier + 2, newTier);
            }
        }

        private static void DoSpawnsHostiles(RandomEvent ev, int newTier)
        {
            var s = ev.m_spawn[0];
            // The spawn entry takes the tiered event name, such as RRR_EvHostiles_T3, and a fixed
            // count of 4 at every tier; only the prefab varies with the tier.
            s.m_name = ev.m_name;
            s.m_maxSpawned = 4;
            s.m_prefab = ZNetScene.instance.GetPrefab(RRRNpcs.Names.HostileTiered(newTier));
        }

        private static void DoSpawnsTrollTosser(RandomEvent ev, int newTier)
        {
            // No m_maxSpawned is set here, so this spawn keeps the SpawnData default count.
            var s = ev.m_spawn[0];
            s.m_name = "Tosser";
            s.m_prefab = ZNetScene.instance.GetPrefab("RRR_TrollTosser");
            Events.ScaleEvProgLevel(s, EvTrollTosser.minTier, newTier);
        }

        /// <summary>
        /// Duration 120 and biome None for every custom event; the one spawn entry is what the
        /// DoSpawns helpers overwrite through index 0.
        /// </summary>
        private static RandomEvent MakeBaseEvent()
        {
            return new RandomEvent
            {
                m_duration = 120,
                m_biome = Heightmap.Biome.None,
                m_spawn = new List<SpawnSystem.SpawnData> {MakeBaseSpawnData()}
            };
        }

        /// <summary>
        /// Common starting point for every spawn built here: ALL_BIOMES as the biome, hunting the
        /// player, minimum altitude 0. Callers then set the name, count and prefab.
        /// </summary>
        internal static SpawnSystem.SpawnData MakeBaseSpawnData()
        {
            return new SpawnSystem.SpawnData
            {
                m_biome = ALL_BIOMES,
                m_huntPlayer = true,
                m_minAltitude = 0f
            };
        }
    }
}
