using System.Collections.Generic;
using System.Linq;

namespace RRRBetterRaids
{
    internal static class Events
    {
        // Six progression tiers: tier 1 before any boss, one more for each boss defeated
        internal const int EvProgMaxTier = 6;

        private static readonly string[] ProgressionKeys =
            {"defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon", "defeated_goblinking"};

        // The raids to scale, one list per tier (index tier - 1): the game's raids at their own tier, plus ScaleT1..ScaleT6
        internal static readonly List<string>[] AllEvents =
        {
            new List<string>(),
            new List<string> {"army_eikthyr", "foresttrolls"},
            new List<string> {"army_theelder", "skeletons"},
            new List<string> {"army_bonemass", "blobs"},
            new List<string> {"army_moder", "wolves"},
            new List<string> {"army_goblin", "surtlings"}
        };

        // A raid of a tier needs the keys of the bosses before it and not the next boss's key; other keys stay
        internal static void AdjustToTier(RandomEvent ev, int tier)
        {
            ev.m_requiredGlobalKeys.RemoveAll(ProgressionKeys.Contains);
            ev.m_notRequiredGlobalKeys.RemoveAll(ProgressionKeys.Contains);
            ev.m_requiredGlobalKeys.AddRange(ProgressionKeys.Take(tier - 1));
            if (tier <= ProgressionKeys.Length) ev.m_notRequiredGlobalKeys.Add(ProgressionKeys[tier - 1]);
        }

        // Every two tiers above the spawn's base tier raise its levels by one
        internal static void ScaleEvProgLevel(SpawnSystem.SpawnData spawn, int baseTier, int newTier)
        {
            var raise = (newTier - baseTier) / 2;
            spawn.m_minLevel += raise;
            spawn.m_maxLevel += raise;
        }

        // The game's raids spawn with the base settings that this mod's raids start from
        internal static void FirstFixes(RandEventSystem res)
        {
            var fixes = CustomEvents.MakeBaseSpawnData();
            foreach (var s in res.m_events.SelectMany(ev => ev.m_spawn))
            {
                s.m_biome = fixes.m_biome;
                s.m_huntPlayer = fixes.m_huntPlayer;
                s.m_minAltitude = fixes.m_minAltitude;
            }
        }

        // Each listed raid that exists keeps to its tier and gets a copy <name>_T<x> for each higher tier
        internal static void ScaleEvents(RandEventSystem res)
        {
            for (var tier = 1; tier <= EvProgMaxTier; tier++)
                foreach (var name in AllEvents[tier - 1])
                {
                    var ev = res.m_events.Find(e => e.m_name == name);
                    if (ev == null) continue;
                    AdjustToTier(ev, tier);
                    for (var x = tier + 1; x <= EvProgMaxTier; x++)
                    {
                        var copy = ev.Clone();
                        copy.m_name = $"{name}_T{x}";
                        AdjustToTier(copy, x);
                        copy.m_spawn.ForEach(s => ScaleEvProgLevel(s, tier, x));
                        res.m_events.Add(copy);
                    }
                }
        }

        // Every raid's spawn counts take EventMobCountMulti; with AllEventsAllBiomes every raid runs in any biome
        internal static void ModifyAllEvents(RandEventSystem res)
        {
            foreach (var ev in res.m_events)
            {
                ev.m_spawn.ForEach(s => s.m_maxSpawned *= Plugin.EventMobCountMulti);
                if (Util.IsFeatureEnabled(Plugin.Conf_AllBiomes)) ev.m_biome = CustomEvents.ALL_BIOMES;
            }
        }
    }
}
