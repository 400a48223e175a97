/*
 * Drives the Trials of Odin plugin inside a game fixture. Tests spawn bosses and mobs, deal damage
 * through RPC_Damage, and read back health, speed, levels, level looks, enemy HUD icons, raid
 * events and global keys. The constructor runs every test as server, with difficulty forced and a
 * forced player count of 3. Tests that change the level chances set them back to 1, 4 and 95, and
 * the boss-add test turns adds off again. A Harmony instance under the plugin's GUID counts the
 * patches, and the version test puts back any patches it removed.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Telretia.TrialsOfOdin;
using Telretia.TrialsOfOdin.Patches;
using UnityEngine;
using Xunit;
using Config = Telretia.TrialsOfOdin.Config.Configurator.TrialsOfOdinConfig;

namespace TrialsOfOdin.Tests
{
    public class TrialsOfOdinTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture game;
        /// <summary>
        /// Shares the plugin's GUID, so UnpatchAll and PatchAll act on the plugin's own patches.
        /// </summary>
        private readonly Harmony harmony = new Harmony(TrialsOfOdinPlugin.GUID);

        public TrialsOfOdinTests(GameFixture game)
        {
            this.game = game;
            game.Log.GetStringBuilder().Clear();
            // Every test starts as server, with difficulty forced to three players; tests that
            // need otherwise change these first.
            ZNet.instance.m_isServer = true;
            Config.ForceDifficulty.Value = true;
            Config.ForcedPlayerCount.Value = 3;
        }

        private string Log => game.Log.ToString();

        private static Character Spawn(string name) =>
            UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(name)).GetComponent<Character>();

        private static Character Mob()
        {
            var go = new GameObject("Boar");
            go.AddComponent<ZNetView>();
            go.AddComponent<MonsterAI>();
            return go.AddComponent<Character>();
        }

        private static Player OtherPlayer(float x, long id)
        {
            // Extra players are positioned along x, so their distance to mobs and bosses at the
            // origin decides whether they count as near.
            Player player = UnityEngine.Object.Instantiate(Game.instance.m_playerPrefab).GetComponent<Player>();
            player.transform.position = new Vector3(x, 0f, 0f);
            player.m_playerID = id;
            return player;
        }

        private static void Hit(Character target, float damage, Character attacker = null) =>
            target.RPC_Damage(0L, new HitData { m_damage = { m_damage = damage }, m_attacker = attacker });

        [Fact]
        public void StartWritesTheConfigAndAppliesEveryPatch()
        {
            string cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "OdinConfig.cfg"));
            // Counts entries by occurrences of " = " in the written config: there must be 17.
            Assert.Equal(17, cfg.Split(" = ").Length - 1);
            Assert.Contains("[Message: TrialsofOdin] Trials of Odin started:", game.StartLog);
            Assert.Equal(9, harmony.GetPatchedMethods().Count());
        }

        [Theory]
        [InlineData(false, 7, true)]
        [InlineData(false, 99, false)]
        [InlineData(true, 99, true)]
        public void VersionCheckPatchesOnlyAListedGameVersionUnlessIgnored(bool ignore, int patch, bool starts)
        {
            // Removes the patches first, so the count afterwards shows only what the new plugin
            // instance applied.
            harmony.UnpatchAll(TrialsOfOdinPlugin.GUID);
            Config.IgnoreVersionCheck.Value = ignore;
            Version.m_patch = patch;

            // Adding the component creates a new plugin instance, which runs its version check
            // with the patch number set above.
            new GameObject("Plugin").AddComponent<TrialsOfOdinPlugin>();

            // The version and the ignore flag go back before asserting, so a failure cannot leak
            // them into later tests.
            Version.m_patch = 7;
            Config.IgnoreVersionCheck.Value = false;
            Assert.Equal(starts, Log.Contains("Trials of Odin started:"));
            Assert.Equal(!starts, Log.Contains("[Error: TrialsofOdin] Mod MOD_NAME disabled, incompatible game version 0.148.99"));
            Assert.Equal(starts ? 9 : 0, harmony.GetPatchedMethods().Count());
            if (!starts)
            {
                // When the check refused to patch, the patches are put back for the other tests.
                harmony.PatchAll(typeof(TrialsOfOdinPlugin).Assembly);
            }
        }

        [Fact]
        public void BossHitsAreScaledByDifficulty()
        {
            Character boss = Spawn("Eikthyr");
            Character victim = Mob();
            victim.SetMaxHealth(100f);

            Hit(victim, 10f, boss);
            Hit(victim, 10f, victim);

            // A boss hit of 10 becomes 10 × (1 + 2 × 0.4 × 0.666) ≈ 15.33, while the self-hit
            // stays 10, leaving about 74.67.
            Assert.Equal(100f - 10f * (1f + 2 * 0.4f * 0.666f) - 10f, victim.GetHealth(), 3);
        }

        [Theory]
        [InlineData("Eikthyr", 500f * 1.8f)]
        [InlineData("Bonemass", 500f * 1.8f * 0.65f)]
        public void BossMaxHealthIsScaledByTheForcedPlayerCount(string boss, float health)
        {
            // With three forced players Eikthyr gets 500 × 1.8 = 900, and Bonemass a further ×
            // 0.65 = 585.
            Assert.Equal(health, Spawn(boss).GetMaxHealth(), 3);
        }

        [Fact]
        public void MobMaxHealthCountsPlayersNearAndLevelButNeverFallsBelowBase()
        {
            Config.ForceDifficulty.Value = false;
            Character mob = Mob();

            mob.SetLevel(1);
            mob.SetupMaxHealth();
            // Level 1 stays at the base of 10, however many players count.
            Assert.Equal(10f, mob.GetMaxHealth());

            mob.SetLevel(5);
            mob.SetupMaxHealth();
            // One player near counts as two.
            Assert.Equal(10f * 1.4f * 5 / 2, mob.GetMaxHealth(), 3);

            // Two players within range and one at 500 m outside it raise the factor from 1.4 to
            // 1.8: 10 × 1.8 × 5 / 2 = 45.
            Player[] others = { OtherPlayer(50f, 2L), OtherPlayer(60f, 3L), OtherPlayer(500f, 4L) };
            mob.SetupMaxHealth();
            // Destroyed at once so they cannot count as near in later tests.
            Array.ForEach(others, p => UnityEngine.Object.DestroyImmediate(p.gameObject));
            Assert.Equal(10f * 1.8f * 5 / 2, mob.GetMaxHealth(), 3);
        }

        [Fact]
        public void SpawnedMobIsBuffedOnceAndReloadedKeepsItsSpeedAndHearingWithoutANewRoll()
        {
            // A 100 percent high chance makes the rolled level fall in the high band of 8 to 10.
            Config.HighLevelChance.Value = 100;
            Config.MedLevelChance.Value = 0;
            Config.LowLevelChance.Value = 0;

            Character mob = Mob();

            Assert.InRange(mob.GetLevel(), 8, 10);
            Assert.Equal(10f * 1.8f * mob.GetLevel() / 2, mob.GetMaxHealth(), 3);
            Assert.Equal(18f, mob.m_speed, 3);
            Assert.Equal(30f, mob.m_baseAI.m_hearRange);
            // The buff is marked in the ZDO under "buffedBool".
            Assert.True(mob.m_nview.GetZDO().GetBool("buffedBool".GetStableHashCode()));

            // m_initZDO makes the next ZNetView adopt this existing ZDO, as when a mob is loaded
            // again.
            ZNetView.m_initZDO = mob.m_nview.GetZDO();
            Character loaded = Mob();

            // The reloaded mob is not rolled again and stays at level 1, but speed and hearing are
            // applied again from the buff.
            Assert.Equal(1, loaded.GetLevel());
            Assert.Equal(18f, loaded.m_speed, 3);
            Assert.Equal(30f, loaded.m_baseAI.m_hearRange);
            Assert.Contains($"Mob: {loaded.m_name} {loaded.GetZDOID().id} has already been buffed.", Log);
            Config.HighLevelChance.Value = 1;
            Config.MedLevelChance.Value = 4;
            Config.LowLevelChance.Value = 95;
        }

        [Theory]
        [InlineData("Eikthyr", 10f * 1.8f)]
        [InlineData("Bonemass", 10f * 1.8f * 0.45f)]
        public void BossSpeedIsScaledAndItsStatsLogged(string name, float speed)
        {
            Character boss = Spawn(name);

            // Boss speed is 10 × 1.8 = 18 with three players; Bonemass gets a further × 0.45. The
            // boss level stays 1.
            Assert.Equal(speed, boss.m_speed, 3);
            Assert.Equal(1, boss.GetLevel());
            Assert.Contains($"[Info: TrialsofOdin] Boss Name: {boss.m_name}", Log);
        }

        /// <summary>
        /// Level bands: 5 to 7 give tier 1 and 8 to 10 give tier 2, while 4 and 11 fall outside and
        /// show the base look.
        /// </summary>
        [Theory]
        [InlineData(4, 0)]
        [InlineData(5, 1)]
        [InlineData(7, 1)]
        [InlineData(8, 2)]
        [InlineData(10, 2)]
        [InlineData(11, 0)]
        public void LevelsMapToStarTiersForLooksAndColours(int level, int tier)
        {
            Character mob = Spawn("Boar");
            mob.SetLevel(level);
            LevelEffects effects = mob.GetComponentsInChildren<LevelEffects>()[0];

            effects.SetupLevelVisualization(level);
            effects.GetColorChanges(out float hue, out _, out _);

            // For tier 0 a fresh LevelSetup supplies the expected scale and hue; otherwise the
            // setup for that tier is used.
            LevelEffects.LevelSetup setup = tier > 0 ? effects.m_levelSetups[tier - 1] : new LevelEffects.LevelSetup();
            Assert.Equal(tier == 0, effects.m_baseEnableObject.activeSelf);
            Assert.Equal(tier == 2, effects.transform.Find("Level3").gameObject.activeSelf);
            Assert.Equal(setup.m_scale, effects.transform.localScale.x);
            Assert.Equal(setup.m_hue, hue);
            Assert.Equal(setup.m_hue, effects.m_mainRender.sharedMaterials[0].GetFloat("_Hue"));
        }

        [Theory]
        [InlineData(4, false, false)]
        [InlineData(5, true, false)]
        [InlineData(8, true, true)]
        public void EnemyHudShowsLevelIconsByTheThresholds(int level, bool level2, bool level3)
        {
            Character mob = Mob();
            mob.SetLevel(level);

            EnemyHud.instance.UpdateHuds(Player.m_localPlayer, 0.02f);

            // Level 5 and up shows the level-2 icon, and 8 and up also shows the level-3 icon.
            Assert.Equal(level2, EnemyHud.instance.m_huds[mob].m_level2.gameObject.activeSelf);
            Assert.Equal(level3, EnemyHud.instance.m_huds[mob].m_level3.gameObject.activeSelf);
        }

        [Fact]
        public void RaidMobsOnTheHighBandKeepTheirLevelAndShowTheTopLooksAndHudIcon()
        {
            Config.HighLevelChance.Value = 100;
            Config.MedLevelChance.Value = 0;
            Config.LowLevelChance.Value = 0;

            RandEventSystem.instance.SetRandomEventByName("army_eikthyr", new Vector3(9000f, 0f, 0f));
            // Two frames let the raid at 9000 spawn its mobs before the event is cleared.
            Frames.Run();
            Frames.Run();
            RandEventSystem.instance.m_randomEvent = null;
            // Only boars beyond x 8000 come from this raid.
            Character[] boars = Character.s_characters.FindAll(c => c.name == "Boar(Clone)" && c.transform.position.x > 8000f).ToArray();
            Config.HighLevelChance.Value = 1;
            Config.MedLevelChance.Value = 4;
            Config.LowLevelChance.Value = 95;

            Assert.Equal(3, boars.Length);
            Assert.All(boars, boar =>
            {
                Assert.InRange(boar.GetLevel(), 8, 10);
                LevelEffects effects = boar.GetComponentsInChildren<LevelEffects>()[0];
                effects.GetColorChanges(out float hue, out _, out _);
                LevelEffects.LevelSetup top = effects.m_levelSetups[1];
                Assert.Equal((top.m_scale, top.m_hue, true, false), (effects.transform.localScale.x, hue, effects.transform.Find("Level3").gameObject.activeSelf, effects.m_baseEnableObject.activeSelf));
                Assert.Equal(top.m_hue, effects.m_mainRender.sharedMaterials[0].GetFloat("_Hue"));
                Assert.True(EnemyHud.instance.m_huds[boar].m_level3.gameObject.activeSelf);
            });
        }

        [Theory]
        [InlineData(true, 1f)]
        [InlineData(false, 2f)]
        public void BossAtHalfHealthEnragesOnceOnTheServer(bool server, float attackInterval)
        {
            ZNet.instance.m_isServer = server;
            // Eikthyr has 900 health here: the 400 hit leaves 500, still above half, and the two
            // 50 hits take it to 450 and then 400.
            Character boss = Spawn("Eikthyr");

            Hit(boss, 400f);
            Assert.Equal(2f, boss.GetComponent<MonsterAI>().m_minAttackInterval);
            Hit(boss, 50f);
            Hit(boss, 50f);

            // Only the server enrages the boss, lowering the attack interval from 2 to 1; a client
            // keeps 2.
            Assert.Equal(attackInterval, boss.GetComponent<MonsterAI>().m_minAttackInterval);
        }

        [Fact]
        public void BossAddsStartTheBossRaidOncePerFight()
        {
            Config.EnableBossAdds.Value = true;
            Character boss = Spawn("Bonemass");
            boss.transform.position = new Vector3(10f, 0f, 5f);

            // The first hit starts the Bonemass raid at the boss's position, and a second hit in
            // the same fight starts nothing.
            Hit(boss, 1f);
            Assert.Equal(EventNames.Bonemass, RandEventSystem.instance.m_randomEvent.m_name);
            Assert.Equal(boss.transform.position, RandEventSystem.instance.m_randomEvent.m_pos);
            RandEventSystem.instance.m_randomEvent = null;
            Hit(boss, 1f);
            Assert.Null(RandEventSystem.instance.m_randomEvent);

            // 1000 damage kills the 585-health boss, and the first hit on a new Bonemass starts
            // the raid again.
            Hit(boss, 1000f);
            Hit(Spawn("Bonemass"), 1f);
            Config.EnableBossAdds.Value = false;
            Assert.Equal(EventNames.Bonemass, RandEventSystem.instance.m_randomEvent.m_name);
        }

        [Theory]
        [InlineData(false, new[] { "defeated_dragon_PID1", "defeated_dragon_PID2" })]
        [InlineData(true, new[] { "defeated_dragon" })]
        public void ClientTurnsABossKeyIntoKeysForThePlayersNear(bool server, string[] keys)
        {
            ZNet.instance.m_isServer = server;
            ZoneSystem.instance.m_globalKeys.Clear();
            Player near = OtherPlayer(150f, 2L);
            Player far = OtherPlayer(250f, 3L);

            // As a client, the dragon kill gives keys for PID1 and for PID2, the player at 150 m,
            // but none for PID3 at 250 m. As server the plain key is kept.
            Hit(Spawn("Dragon"), 10000f);
            UnityEngine.Object.DestroyImmediate(near.gameObject);
            UnityEngine.Object.DestroyImmediate(far.gameObject);

            Assert.Equal(keys, ZoneSystem.instance.GetGlobalKeys().OrderBy(k => k));
        }

        [Fact]
        public void PlayerSpawnRemovesEveryKeyThatIsNotAPlayers()
        {
            ZoneSystem.instance.m_globalKeys.Clear();
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
            ZoneSystem.instance.SetGlobalKey("defeated_eikthyr_PID1");

            Player local = Player.m_localPlayer;
            // Spawning a player strips defeated_eikthyr but keeps the PID-suffixed key; the local
            // player is put back afterwards.
            Player player = Game.instance.SpawnPlayer(new Vector3());
            UnityEngine.Object.DestroyImmediate(player.gameObject);
            Player.m_localPlayer = local;

            Assert.Equal(new[] { "defeated_eikthyr_PID1" }, ZoneSystem.instance.GetGlobalKeys());
            Assert.Contains("Key Removed: defeated_eikthyr", Log);
        }
    }
}
