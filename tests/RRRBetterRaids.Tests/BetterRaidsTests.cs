/*
 * Starts the raid plugin and the other mods through the loader, with a config asking three more
 * raid names to scale, and checks the raids it builds. The checks cover the generated raid list,
 * the progression keys each tier requires and forbids, the tier copies of game and configured
 * raids, and the game's raid behaviour: monster flags, raid start and time, spawners, map pins and
 * kill keys. The constructor clears monsters, the running raid and the global keys before each
 * test, so each starts with no raid and no progression.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using RRRBetterRaids;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RRRBetterRaids.Tests
{
    /// The plugin and the other RRR mods loaded once by the loader, with other raids to scale in
    /// the config, in a game started as the example starts it, up to the raid system's start.
    public sealed class GameFixture
    {
        public GameFixture()
        {
            Paths.GameRootPath = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Paths.ConfigPath);
            // The config is written before the loader starts so the plugin reads it: custom_raid
            // only exists once added below, wolves is a game raid, and no_such_raid names no raid
            // at all.
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.britera.rrrbetterraids.cfg"),
                "[zOtherMods.ScaleOtherRaids]\nScaleT3 = custom_raid, wolves, no_such_raid\n");
            Chainloader.Start(AppContext.BaseDirectory);
            GameWorld.Start();
            // Added after the game starts but before the frame the fixture runs, so the generated
            // raids include tier copies of it; its own key custom_key has to survive the tier
            // changes.
            RandEventSystem.instance.m_events.Add(new RandomEvent { m_name = "custom_raid", m_requiredGlobalKeys = { "custom_key", "defeated_eikthyr" } });
            Frames.Run();
        }
    }

    public class BetterRaidsTests : IClassFixture<GameFixture>
    {
        private static RandEventSystem Raids => RandEventSystem.instance;

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every one; the spawn, pin
        /// and key counts below depend on starting from nothing.
        /// </summary>
        public BetterRaidsTests()
        {
            BaseAI.GetAllInstances().ForEach(ai => Object.DestroyImmediate(ai.gameObject));
            Raids.m_randomEvent = null;
            ZoneSystem.instance.m_globalKeys.Clear();
        }

        private static RandomEvent Raid(string name) => Raids.m_events.Single(e => e.m_name == name);

        private static MonsterAI Spawn(string prefab, bool eventCreature)
        {
            // Sets the event flag directly, so raid and wild monsters of the same prefab can be
            // compared.
            var ai = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab)).GetComponent<MonsterAI>();
            ai.m_eventCreature = eventCreature;
            ai.transform.position = new Vector3(1000f, 0f, 0f);
            return ai;
        }

        [Fact]
        public void StartWritesEverySectionAndPatchesEachFeature()
        {
            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "com.britera.rrrbetterraids.cfg"));
            foreach (string section in new[] { "Config.Values", "Feature.Optional", "Feature.MayBreakIfChanged", "Raids.Enabled", "zOtherMods.RRRNpcs", "zOtherMods.RRRMonsters", "zOtherMods.ScaleOtherRaids" })
            {
                Assert.Contains($"[{section}]", cfg);
            }
            // Ten methods carry patches under the plugin's Harmony id; adding or removing a patch
            // means changing this count.
            Assert.Equal(10, new Harmony("com.britera.rrrbetterraids").GetPatchedMethods().Count());
        }

        [Fact]
        public void RaidSystemStartSetsUpTheRaids()
        {
            Assert.Equal(6f, Raids.m_eventIntervalMin);
            Assert.Equal(17f, Raids.m_eventChance);
            // Not every tier has a version of each series: the ghosts start at T2 and the
            // deathsquitos have no T4.
            Assert.DoesNotContain(Raids.m_events, e => e.m_name == "RRR_EvGhosts_T1" || e.m_name == "RRR_EvDeathsquitos_T4");
            RandomEvent ghosts = Raid("RRR_EvGhosts_T2");
            Assert.Equal(("The dead shall have their toll...", "Darklands_dark"), (ghosts.m_startMessage, ghosts.m_forceEnvironment));
            Assert.Equal(new[] { "killed_ghost", "defeated_eikthyr" }, ghosts.m_requiredGlobalKeys);
            Assert.Equal(new[] { "defeated_gdking" }, ghosts.m_notRequiredGlobalKeys);
            Assert.Equal(new[] { "Ghost" }, ghosts.m_spawn.Select(s => s.m_prefab.name));
            Assert.Equal(new[] { "Ghost", "RRR_GhostVengeful" }, Raid("RRR_EvGhosts_T3").m_spawn.Select(s => s.m_prefab.name));
            Assert.Equal(new[] { "Ghost", "RRR_GhostVengeful", "Wraith" }, Raid("RRR_EvGhosts_T6").m_spawn.Select(s => s.m_prefab.name));
            Assert.Equal(new[] { 3, 2, 2 }, Raid("RRR_EvGhosts_T6").m_spawn.Select(s => s.m_maxLevel));
            Assert.Equal("Deathsquito", Raid("RRR_EvDeathsquitos_T6").m_spawn[0].m_prefab.name);
            Assert.Equal("RRR_Hostile_T1", Raid("RRR_EvHostiles_T1").m_spawn[0].m_prefab.name);
            Assert.Equal("RRR_TrollTosser", Raid("RRR_EvTrollTosser_T3").m_spawn[0].m_prefab.name);
            Assert.True(Raid("army_eikthyr").m_spawn[0].m_huntPlayer);
            // Goblin armies get no tier copies, and every raid, the game's own included, is set to
            // all biomes.
            Assert.Equal(new[] { "army_goblin" }, Raids.m_events.Where(e => e.m_name.StartsWith("army_goblin")).Select(e => e.m_name));
            Assert.All(Raids.m_events, e => Assert.Equal(CustomEvents.ALL_BIOMES, e.m_biome));
        }

        [Fact]
        public void GameRaidsHaveOneVersionPerTierAboveTheirOwn()
        {
            // Copies start at T3, so foresttrolls itself counts as tier 2, with one copy for each
            // tier up to T6.
            Assert.Equal(new[] { "foresttrolls", "foresttrolls_T3", "foresttrolls_T4", "foresttrolls_T5", "foresttrolls_T6" },
                Raids.m_events.Where(e => e.m_name.StartsWith("foresttrolls")).Select(e => e.m_name));
            RandomEvent top = Raid("foresttrolls_T6");
            // At T6 all five boss keys are required and none forbidden, and levels are fixed at 3;
            // the original keeps max level 1 and forbids defeated_gdking, the key T3 first
            // requires.
            Assert.Equal(new[] { "defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon", "defeated_goblinking" }, top.m_requiredGlobalKeys);
            Assert.Empty(top.m_notRequiredGlobalKeys);
            Assert.Equal((3, 3), (top.m_spawn[0].m_minLevel, top.m_spawn[0].m_maxLevel));
            Assert.Equal(1, Raid("foresttrolls").m_spawn[0].m_maxLevel);
            Assert.Equal(new[] { "defeated_gdking" }, Raid("foresttrolls").m_notRequiredGlobalKeys);
        }

        [Fact]
        public void OtherRaidsScaleFromTheirConfiguredTierKeepingTheirOwnKeys()
        {
            // Slot 2 of AllEvents keeps its own two names and then the configured custom_raid and
            // no_such_raid; wolves is not added and gets no T4 copy, and no_such_raid makes no
            // raid.
            Assert.Equal(new[] { "army_theelder", "skeletons", "custom_raid", "no_such_raid" }, Events.AllEvents[2]);
            Assert.DoesNotContain(Raids.m_events, e => e.m_name.StartsWith("no_such_raid") || e.m_name == "wolves_T4");
            // custom_raid itself is moved to its configured tier 3, gaining defeated_gdking, and
            // T4 adds defeated_bonemass; custom_key stays first in both.
            Assert.Equal(new[] { "custom_key", "defeated_eikthyr", "defeated_gdking", "defeated_bonemass" }, Raid("custom_raid_T4").m_requiredGlobalKeys);
            Assert.Equal(new[] { "custom_key", "defeated_eikthyr", "defeated_gdking" }, Raid("custom_raid").m_requiredGlobalKeys);
        }

        [Fact]
        public void AdjustToTierSetsProgressionKeysAtTheTierEdges()
        {
            var ev = new RandomEvent { m_requiredGlobalKeys = { "defeated_bonemass", "custom_key" }, m_notRequiredGlobalKeys = { "defeated_dragon", "other_key" } };

            // Tier 1 drops defeated_bonemass from the required keys and defeated_dragon from the
            // forbidden ones, keeps the keys that are no boss keys, and forbids defeated_eikthyr.
            Events.AdjustToTier(ev, 1);
            Assert.Equal(new[] { "custom_key" }, ev.m_requiredGlobalKeys);
            Assert.Equal(new[] { "other_key", "defeated_eikthyr" }, ev.m_notRequiredGlobalKeys);

            // At the top tier the five boss keys join custom_key for six required, and no boss key
            // is forbidden.
            Events.AdjustToTier(ev, Events.EvProgMaxTier);
            Assert.Equal(6, ev.m_requiredGlobalKeys.Count);
            Assert.Equal(new[] { "other_key" }, ev.m_notRequiredGlobalKeys);
        }

        [Theory]
        [InlineData(true, new[] { "Ghost", "RRR_GhostVengeful" }, 3)]
        [InlineData(false, new[] { "Ghost" }, 5)]
        public void VengefulGhostComesFromRRRMonstersEntryElseTwoMoreGhosts(bool entry, string[] prefabs, int ghosts)
        {
            // Binding the same section and key returns the monsters plugin's existing entry, so
            // setting it changes what generation sees; it is put back to true after generating.
            var monsters = Chainloader.PluginInfos["com.britera.rrrmonsters"].Instance.Config.Bind("Monsters.Enabled", "RRR_GhostVengeful", true);
            monsters.Value = entry;
            var go = new GameObject("Scratch");
            // The GameObject is made inactive before AddComponent so the scratch system's Awake
            // does not run; generation is then called on it directly.
            go.SetActive(false);
            RandEventSystem scratch = go.AddComponent<RandEventSystem>();

            CustomEvents.GenerateEvents(scratch);
            monsters.Value = true;

            RandomEvent tier3 = scratch.m_events.Single(e => e.m_name == "RRR_EvGhosts_T3");
            Assert.Equal(prefabs, tier3.m_spawn.Select(s => s.m_prefab.name));
            // Without the vengeful ghost, T3's plain ghost entry spawns up to 5 instead of 3.
            Assert.Equal(ghosts, tier3.m_spawn[0].m_maxSpawned);
        }

        [Fact]
        public void RaidMonstersNeverFleeAndAreAlwaysAlerted()
        {
            MonsterAI raider = Spawn("Ghost", true);
            MonsterAI wild = Spawn("Ghost", false);

            // After one frame the raid ghost no longer flees and is alerted, while the wild ghost
            // keeps fleeing and is not alerted.
            Frames.Run();

            Assert.Equal((false, true), (raider.m_fleeIfHurtWhenTargetCantBeReached, raider.m_alerted));
            Assert.Equal((true, false), (wild.m_fleeIfHurtWhenTargetCantBeReached, wild.m_alerted));
        }

        [Fact]
        public void NoRaidStartsWhileOneRuns()
        {
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            Raids.StartRandomEvent();
            Assert.NotNull(Raids.m_randomEvent);

            // Starting again while wolves runs leaves wolves in place, so a running raid is not
            // replaced.
            Raids.SetRandomEventByName("wolves", new Vector3());
            Raids.StartRandomEvent();

            Assert.Equal("wolves", Raids.m_randomEvent.m_name);
        }

        [Fact]
        public void RaidTimeIsHeldBackWhileItsMonstersLive()
        {
            Raids.SetRandomEventByName("wolves", new Vector3());
            Raids.m_randomEvent.m_time = 11f;
            Spawn("Wolf", true);

            Frames.Run();
            // A live raid wolf pulls the time from 11 down to 5; with no monsters left the frame
            // only adds 0.02 to 11. Both compare to 3 decimal places.
            Assert.Equal(5f, Raids.m_randomEvent.m_time, 3);

            BaseAI.GetAllInstances().ForEach(ai => Object.DestroyImmediate(ai.gameObject));
            Raids.m_randomEvent.m_time = 11f;
            Frames.Run();
            Assert.Equal(11.02f, Raids.m_randomEvent.m_time, 3);
        }

        [Fact]
        public void RaidSpawnersSpawnInTheFirstSecondsOnly()
        {
            Raids.SetRandomEventByName("wolves", new Vector3());
            SpawnSystem spawner = new GameObject("SpawnSystem").AddComponent<SpawnSystem>();

            // At the raid's start the spawner makes the 3 raid wolves; with m_time at 5 it makes
            // none.
            spawner.UpdateSpawnList(Raids.m_randomEvent.m_spawn, true);
            Assert.Equal(3, BaseAI.GetAllInstances().Count(ai => ai.IsEventCreature()));

            BaseAI.GetAllInstances().ForEach(ai => Object.DestroyImmediate(ai.gameObject));
            Raids.m_randomEvent.m_time = 5f;
            spawner.UpdateSpawnList(Raids.m_randomEvent.m_spawn, true);
            Object.DestroyImmediate(spawner.gameObject);
            Assert.Empty(BaseAI.GetAllInstances());
        }

        [Fact]
        public void RaidCheckComesBackInAMinuteAtFullChanceWhenNoRaidIsPossible()
        {
            // With no global keys only the hostiles raids are possible, and finding them sets no
            // fallback; only an empty raid list sets the timer to 300 and the chance to 100, and
            // the next call that finds raids sets the chance back to 17.
            Assert.Empty(Raids.GetPossibleRandomEvents().Where(e => !e.Key.m_name.StartsWith("RRR_EvHostiles")));
            RandomEvent[] all = Raids.m_events.ToArray();
            Raids.m_events.Clear();
            Raids.GetPossibleRandomEvents();
            Raids.m_events.AddRange(all);
            Assert.Equal((300f, 100f), (Raids.m_eventTimer, Raids.m_eventChance));

            Assert.NotEmpty(Raids.GetPossibleRandomEvents());
            Assert.Equal(17f, Raids.m_eventChance);
        }

        [Fact]
        public void MapPinsMarkEachRaidMonsterAndAreRenewed()
        {
            Minimap map = Minimap.instance;
            Raids.SetRandomEventByName("wolves", new Vector3());
            Spawn("Wolf", true);
            Spawn("Wolf", true);
            Spawn("Wolf", false);

            // Two updates leave three raid pins rather than more, so each update renews the pins
            // instead of adding; with no raid all pins are gone.
            map.UpdateEventPin();
            map.UpdateEventPin();

            Assert.Equal(3, map.m_pins.Count(p => p.m_type == Minimap.PinType.RandomEvent));
            Raids.m_randomEvent = null;
            map.UpdateEventPin();
            Assert.Empty(map.m_pins);
        }

        [Fact]
        public void EveryRaidCountsAsInItsBiome()
        {
            Assert.True(new RandomEvent { m_biome = Heightmap.Biome.None }.InEventBiome(Heightmap.Biome.Meadows));
        }

        [Theory]
        [InlineData("Ghost", "killed_ghost")]
        [InlineData("Deathsquito", "killed_deathsquito")]
        public void KillingAGhostOrADeathsquitoSetsItsKey(string prefab, string key)
        {
            Character mob = Spawn(prefab, false).GetComponent<Character>();

            // 1000 damage kills the monster; its key is then the only global key, since the
            // constructor cleared the rest.
            mob.RPC_Damage(0L, new HitData { m_damage = { m_damage = 1000f } });

            Assert.Equal(new[] { key }, ZoneSystem.instance.GetGlobalKeys());
        }
    }
}
