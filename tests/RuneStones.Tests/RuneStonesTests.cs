/*
 * Drives the rune stone pieces inside a running game fixture. Each test places stones or changes
 * settings, advances the game with Frames.Run, then checks prefabs, placed copies, piece health in
 * the ZDO, water tiles, spawn checks and the game's comfort set. Setting changes only take effect
 * on the next frame, so tests change a value, run a frame and read the result. Changed values are
 * set back to their defaults, usually before the asserts, because every test in the class shares
 * one fixture. Stones sit at widely separated x positions, so each test's stone stays away from
 * the pieces, tiles and spawn points used by the others.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using RuneStones.Core;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RuneStones.Tests
{
    /// <summary>
    /// xUnit gives all tests here one GameFixture, so prefabs, settings and the log carry over from
    /// one test to the next, and the tests in one class run one after another.
    /// </summary>
    public class RuneStonesTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture game;

        public RuneStonesTests(GameFixture game)
        {
            this.game = game;
            // xUnit builds a new instance for each test, so clearing here means log assertions
            // only see this test's output; the startup output stays in StartLog.
            game.Log.GetStringBuilder().Clear();
        }

        /// <summary>
        /// Resolves the registered prefab through the catalog's prefab name; the null-forgiving
        /// operator assumes every RuneKind has a catalog entry.
        /// </summary>
        private static GameObject Prefab(RuneKind kind) => ZNetScene.instance.GetPrefab(RuneCatalog.Get(kind)!.Prefab);

        /// <summary>
        /// Settings tests check both such a copy and the prefab, since a change has to reach stones
        /// already placed as well as later ones.
        /// </summary>
        private static GameObject Place(RuneKind kind, float x = 0f) => Object.Instantiate(Prefab(kind), new Vector3(x, 0f, 0f), Quaternion.identity);

        private static WearNTear Damaged(float x, float health)
        {
            // A guard_stone piece gives a damageable WearNTear, and its health is written straight
            // into the ZDO, where Health reads it back.
            GameObject piece = Object.Instantiate(ZNetScene.instance.GetPrefab("guard_stone"), new Vector3(x, 0f, 0f), Quaternion.identity);
            piece.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_health, health);
            return piece.GetComponent<WearNTear>();
        }

        private static float Health(WearNTear piece) => piece.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_health);

        private static void RunSeconds(int seconds)
        {
            // One frame per requested second, each with an argument of 1f; the repair test passes
            // its intervals with 11 and then 10 of these.
            for (int i = 0; i < seconds; i++)
            {
                Frames.Run(1f);
            }
        }

        [Fact]
        public void StartBindsAdminOnlySettingsAndTranslationsAndChecksThePatches()
        {
            // Each synced entry must carry ConfigurationManagerAttributes marked admin-only as its
            // first tag, while GlowIntensity has no tags; the server config test shows a server
            // value does not override it.
            ConfigEntryBase[] entries = { Settings.Of(RuneKind.Repair).Recipe, Settings.Of(RuneKind.Ward).Radius!, Settings.RepairMaxPieces, Settings.CalmVisualRadius, Settings.ComfortBonus };
            Assert.All(entries, e => Assert.True(((ConfigurationManagerAttributes)e.Description.Tags[0]).IsAdminOnly));
            Assert.Empty(Settings.GlowIntensity.Description.Tags);
            // Comfort has no radius entry; its strength comes from ComfortBonus instead.
            Assert.Null(Settings.Of(RuneKind.Comfort).Radius);
            Assert.Contains("[Info: Rune Stones] Rune Stones 0.1.3 загружен, патчи WaterVolume.CalcWave, WaterVolume.Start, SpawnSystem.IsSpawnPointGood и WearNTear.Awake применены.", game.StartLog);

            // The language is switched back before any assert, so a failing assert cannot leave
            // Russian active for later tests.
            Localization.instance.SetupLanguage("Russian");
            string russian = Localization.instance.Localize("$elralix_runestone_calm: $elralix_runestone_calm_desc");
            Localization.instance.SetupLanguage("English");
            Assert.Equal("Рунный камень: Штиль: Волны рядом с камнем не качают корабли и пловцов при любом ветре.", russian);
            Assert.Equal("Runestone: Calm", Localization.instance.Localize("$elralix_runestone_calm"));
        }

        [Fact]
        public void StartKeepsTheDefaultOfAValueThatDoesNotReadAndReadsTheRest()
        {
            // The fixture's config file holds a non-numeric Hearth radius. BepInEx warns and keeps
            // the default of 10, but other entries are still read: the Clarity recipe starts with
            // BlackMarble:10, and the prefab's first resource amount is 10.
            Assert.Contains("[Warning: BepInEx] [Hearth] Radius = abc in ", game.StartLog);
            Assert.Equal(10f, Settings.Of(RuneKind.Hearth).Radius!.Value);
            Assert.Equal("BlackMarble:10, Wisp:10, Eitr:5, Crystal:1", Settings.Of(RuneKind.Clarity).Recipe.Value);
            Assert.Equal(10, Prefab(RuneKind.Clarity).GetComponent<Piece>().m_resources[0].m_amount);
        }

        [Fact]
        public void SixPiecesAreBuiltFromTheWardStoneAndAddedToTheHammer()
        {
            // All six catalog kinds must be registered, and the log names them in this order.
            Assert.Contains("Рунные камни: зарегистрировано построек 6 из 6: elralix_runestone_repair, elralix_runestone_calm, elralix_runestone_hearth, elralix_runestone_clarity, elralix_runestone_comfort, elralix_runestone_ward.", game.StartLog);
            List<GameObject> hammer = ZNetScene.instance.GetPrefab("Hammer").GetComponent<PieceTable>().m_pieces;
            foreach (RuneDef rune in RuneCatalog.All)
            {
                GameObject prefab = Prefab(rune.Kind);
                Assert.Contains(prefab, hammer);
                // Each rune is cloned from the ward stone without its PrivateArea and without the
                // AreaMarker, GuidePoint and PlayerBase children, and its "new" child is scaled by
                // 1.5.
                Assert.Null(prefab.GetComponent<PrivateArea>());
                Assert.All(new[] { "AreaMarker", "GuidePoint", "PlayerBase" }, child => Assert.Null(prefab.transform.Find(child)));
                Assert.Equal(1.5f, prefab.transform.Find("new").localScale.x);
                // m_kind holds the RuneKind as an int.
                Assert.Equal((int)rune.Kind, prefab.GetComponent<RuneStone>().m_kind);
                RuneCatalog.TryParseColor(rune.ColorHex, out float r, out float g, out float b);
                // The first Light, inactive ones included, takes the catalog colour parsed from
                // ColorHex.
                Assert.Equal(new Color(r, g, b), prefab.GetComponentsInChildren<Light>(true)[0].color);
                Piece piece = prefab.GetComponent<Piece>();
                // Every rune keeps its name token and default station and has exactly four
                // resources.
                Assert.Equal((rune.NameToken, rune.DefaultStation, 4), (piece.m_name, piece.m_craftingStation.name, piece.m_resources.Length));
                Assert.NotNull(piece.m_icon);
            }
            // Kind-specific parts: Hearth gets a Heat EffectArea with radius 10, Clarity a
            // demister with end range 20, and Comfort a comfort value of 2.
            Assert.Equal(EffectArea.Type.Heat, Prefab(RuneKind.Hearth).transform.Find("RuneArea").GetComponent<EffectArea>().m_type);
            Assert.Equal(10f, Prefab(RuneKind.Hearth).transform.Find("RuneArea").GetComponent<SphereCollider>().radius);
            Assert.Equal(20f, Prefab(RuneKind.Clarity).transform.Find("RuneDemister").GetComponent<ParticleSystemForceField>().endRange);
            Assert.NotNull(Prefab(RuneKind.Clarity).transform.Find("RuneDemister").GetComponent<Demister>());
            Assert.Equal(2, Prefab(RuneKind.Comfort).GetComponent<Piece>().m_comfort);
        }

        /// <summary>
        /// Case one drops the unknown item, keeps Stone:5 and uses the forge. In case two nothing
        /// valid remains, so the default recipe is used, and an empty station means no crafting
        /// station. In case three the unknown station falls back to piece_stonecutter while the
        /// recipe stays.
        /// </summary>
        [Theory]
        [InlineData("Stone:5, Unobtainium:3", "forge", "Stone:5", "предмета Unobtainium нет в игре")]
        [InlineData("Unobtainium:3", "", "Stone:30, Iron:10, ElderBark:20, SurtlingCore:5", "взят рецепт по умолчанию")]
        [InlineData("Stone:5", "no_station", "Stone:5", null)]
        public void RecipeSkipsUnknownItemsAndFallsBackToTheDefault(string recipe, string station, string costs, string? problem)
        {
            RuneSettings repair = Settings.Of(RuneKind.Repair);
            repair.Recipe.Value = recipe;
            repair.Station.Value = station;
            // The changes only apply on the next frame, so the result is read after this run.
            Frames.Run();
            Piece piece = Prefab(RuneKind.Repair).GetComponent<Piece>();
            // Turns the prefab's resources back into recipe text, so they can be compared as one
            // string.
            string built = RecipeParser.Format(piece.m_resources.Select(r => new Cost(r.m_resItem.name, r.m_amount)).ToList());
            string? builtAt = piece.m_craftingStation?.name;
            string log = game.Log.ToString();
            // Defaults go back, with another frame to apply them, before any assert, so a failure
            // cannot leave the repair recipe changed for later tests.
            repair.Recipe.Value = (string)repair.Recipe.DefaultValue;
            repair.Station.Value = (string)repair.Station.DefaultValue;
            Frames.Run();

            Assert.Equal(costs, built);
            // The expected station follows the cases: none for an empty name, forge as given, and
            // piece_stonecutter for the unknown name.
            Assert.Equal(station == "" ? null : station == "forge" ? "forge" : "piece_stonecutter", builtAt);
            if (problem != null)
            {
                Assert.Contains("[Warning: Rune Stones] Рунные камни: рецепт «Рунный камень: Починка» — " + problem + ".", log);
            }
            else
            {
                Assert.Contains("станка no_station нет в игре — «Рунный камень: Починка» строится у piece_stonecutter.", log);
            }
        }

        [Fact]
        public void SettingsApplyOnceInTheNextFrameAndPlacedStonesFollow()
        {
            GameObject hearth = Place(RuneKind.Hearth);
            Settings.Of(RuneKind.Hearth).Radius!.Value = 15f;
            Settings.Of(RuneKind.Ward).Radius!.Value = 40f;
            // Setting two values in one frame logs nothing yet.
            Assert.DoesNotContain("Рунные камни: настройки", game.Log.ToString());

            Frames.Run();
            // Assert.Single requires exactly one summary line naming both changes, so the two
            // edits are applied together on one frame.
            Assert.Single(game.Log.ToString().Split('\n'), l => l.Contains("Рунные камни: настройки изменены. Repair 20 м, Calm 30 м, Hearth 15 м, Clarity 20 м, Comfort +2, Ward 40 м"));
            Assert.Equal(15f, hearth.transform.Find("RuneArea").GetComponent<SphereCollider>().radius);

            // Server values arrive through Jotunn's SynchronizationManager. Hearth and Ward follow
            // them, but Visual.GlowIntensity keeps 0.15, so this setting is not taken from the
            // server.
            SynchronizationManager.ReceiveServerConfig(new Dictionary<string, string> { ["Hearth.Radius"] = "12", ["Ward.Radius"] = "30", ["Visual.GlowIntensity"] = "1" }, true);
            Frames.Run();
            Assert.Contains("Рунные камни: получены настройки сервера. Repair 20 м, Calm 30 м, Hearth 12 м, Clarity 20 м, Comfort +2, Ward 30 м", game.Log.ToString());
            Assert.Equal((12f, 0.15f), (hearth.transform.Find("RuneArea").GetComponent<SphereCollider>().radius, Settings.GlowIntensity.Value));
            // The prefab follows as well, so stones placed later match the server radius.
            Assert.Equal(12f, Prefab(RuneKind.Hearth).transform.Find("RuneArea").GetComponent<SphereCollider>().radius);
            // Puts Hearth back at its default of 10 for the later tests.
            Settings.Of(RuneKind.Hearth).Radius!.Value = 10f;
            Frames.Run();
        }

        [Fact]
        public void HoverShowsTheNameInTheGamesLanguageAndWhenTheRuneIsOff()
        {
            Hoverable stone = Place(RuneKind.Repair).GetComponent<Hoverable>();
            Assert.Equal("Runestone: Repair", stone.GetHoverText());

            // A disabled rune adds a grey line under its name in the hover text, in the current
            // language.
            Settings.Of(RuneKind.Repair).Enabled.Value = false;
            Localization.instance.SetupLanguage("Russian");
            string off = stone.GetHoverText();
            Localization.instance.SetupLanguage("English");
            Settings.Of(RuneKind.Repair).Enabled.Value = true;

            Assert.Equal("Рунный камень: Починка\n<color=#A0A0A0>Руна отключена на сервере</color>", off);
        }

        [Fact]
        public void GlowScalesLightParticlesAndEmissionFromThePaintedBase()
        {
            GameObject stone = Place(RuneKind.Ward);
            RuneCatalog.TryParseColor(RuneCatalog.Get(RuneKind.Ward)!.ColorHex, out float r, out float g, out float b);
            // Repeating 0.5 checks that applying the same value twice does not compound: the
            // emission is worked out from the painted base colour each time, not from the current
            // emission.
            foreach (float glow in new[] { 0.5f, 0.5f, 1f, GlowMath.Default })
            {
                Settings.GlowIntensity.Value = glow;
                Frames.Run();
                foreach (GameObject shown in new[] { stone, Prefab(RuneKind.Ward) })
                {
                    // The placed stone and the prefab both follow the glow: the light intensity
                    // and the particle start alpha equal it.
                    Assert.Equal(glow, shown.GetComponentsInChildren<Light>(true)[0].intensity, 5);
                    Assert.Equal(glow, shown.GetComponentsInChildren<ParticleSystem>(true)[0].main.startColor.color.a, 5);
                    Material rune = shown.GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterials[1];
                    // The stone's second material is a per-rune copy named after the rune.
                    Assert.Equal("guardstone_Glow_Ward", rune.name);
                    // Emission is the base colour times 2 × glow, so at 0.5 it is the base colour
                    // itself and at 1 it is twice that.
                    Assert.Equal(new Color(r, g, b) * (2f * glow), rune.GetColor("_EmissionColor"));
                }
            }
        }

        [Fact]
        public void RepairHealsTheMostDamagedPiecesNearTheStoneEachInterval()
        {
            // The pieces are 5, 10 and 30 m from the stone at 1000. The one 30 m away is beyond
            // the 20 m repair radius in the settings log, and its health stays 50.
            WearNTear[] pieces = { Damaged(1005f, 60f), Damaged(1010f, 40f), Damaged(1030f, 50f) };
            Settings.RepairMaxPieces.Value = 1;
            GameObject stone = Place(RuneKind.Repair, 1000f);

            // With a cap of one piece, the first pass heals only the most damaged piece in range,
            // 40 to 42, and leaves 60 alone.
            RunSeconds(11);
            float[] first = pieces.Select(Health).ToArray();
            Settings.RepairMaxPieces.Value = RepairMath.DefaultMaxPieces;
            // With the default cap, the next pass heals both pieces in range by 2: 60 to 62 and 42
            // to 44.
            RunSeconds(10);
            // The stone is removed, and a frame run, so it does not keep healing during later
            // tests.
            Object.Destroy(stone);
            Frames.Run();

            Assert.Equal(new[] { 60f, 42f, 50f }, first);
            Assert.Equal(new[] { 62f, 44f, 50f }, pieces.Select(Health));
        }

        [Fact]
        public void APiecesOwnerCapsTheHealByItsOwnSettingsAndTellsEverybody()
        {
            // Only heals that change health are broadcast. The owner applies its own settings,
            // whatever value is sent: at the default percent 50 becomes 52, and while disabled
            // nothing happens. At 100 percent the piece reaches 100, and the two later sends,
            // already at full health, tell no one.
            WearNTear piece = Damaged(1500f, 50f);
            var told = new List<float>();
            piece.GetComponent<ZNetView>().Register<float>("RPC_HealthChanged", (_, health) => told.Add(health));

            RepairRpc.Send(piece, 0.5f);
            Settings.Of(RuneKind.Repair).Enabled.Value = false;
            RepairRpc.Send(piece, 0.5f);
            Settings.Of(RuneKind.Repair).Enabled.Value = true;
            Settings.RepairHealPercent.Value = 100f;
            RepairRpc.Send(piece, 0.5f);
            RepairRpc.Send(piece, 0.5f);
            RepairRpc.Send(piece, 0.5f);
            Settings.RepairHealPercent.Value = RepairMath.DefaultHealPercent;
            Frames.Run();

            Assert.Equal(new[] { 52f, 100f }, told);
            Assert.Equal(100f, Health(piece));
        }

        [Fact]
        public void CalmStillsWavesAndWaterTilesNearTheStoneUntilItGoesOrIsTurnedOff()
        {
            WaterVolume near = Water(3000f), far = Water(3256f);
            // A frame runs first so the new tiles start before the stone exists.
            Frames.Run();
            GameObject stone = Place(RuneKind.Calm, 3000f);
            // Called again after the stone is destroyed, Wave gives the plain values the calmed
            // ones are compared with.
            float Wave(float x) => near.CalcWave(new Vector3(x, 0f, 0f), 1f, 0.5f, 1f, 1f);
            float[] calmed = { Wave(3000f), Wave(3025f), Wave(3040f) };
            // Both tiles are read while calm is active: the tile under the stone is flattened, and
            // the one 256 m away is not.
            float[] nearDepths = Depths(near), farDepths = Depths(far);
            float oneDepth = Traverse.Create(near).Field<float>("m_oneDepth").Value;
            Settings.Of(RuneKind.Calm).Enabled.Value = false;
            Frames.Run();
            float[] off = Depths(near);
            Settings.Of(RuneKind.Calm).Enabled.Value = true;
            Frames.Run();
            float onAgain = Depths(near)[0];
            Object.Destroy(stone);
            Frames.Run();

            // Near the stone the wave is 0, 25 m away it is half the plain wave, and at 40 m it is
            // unchanged. The plain wave at the stone is not 0, so the first check means something.
            Assert.Equal((0f, Wave(3040f)), (calmed[0], calmed[2]));
            Assert.Equal(0.5f * Wave(3025f), calmed[1], 5);
            Assert.NotEqual(0f, Wave(3000f));
            // The near tile's depths and m_oneDepth are zeroed, and they are zeroed again when the
            // rune is switched back on.
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 0f, 0f }, nearDepths.Append(oneDepth).Append(onAgain));
            // Depths return to 1 when the rune is off or the stone is gone, and the tile template
            // itself is never touched.
            Assert.All(new[] { farDepths, off, Depths(near), Depths(s_tilePrefab) }, depths => Assert.Equal(new[] { 1f, 1f, 1f, 1f }, depths));
        }

        /// <summary>
        /// Shared by every Water call, so all tiles are copies of one template.
        /// </summary>
        private static readonly WaterVolume s_tilePrefab = TilePrefab();

        private static WaterVolume Water(float x) => Object.Instantiate(s_tilePrefab, new Vector3(x, 0f, 0f), Quaternion.identity);

        /// A water tile prefab under an inactive holder, so that only its copies wake.
        private static WaterVolume TilePrefab()
        {
            var tile = new GameObject("WaterVolume");
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            tile.transform.SetParent(holder.transform);
            // A 64 m square collider, so the tile at 3256 lies well outside the stone at 3000.
            tile.AddComponent<BoxCollider>().size = new Vector3(64f, 10f, 64f);
            WaterVolume volume = tile.AddComponent<WaterVolume>();
            volume.m_heightmap = tile.AddComponent<Heightmap>();
            volume.m_waterSurface = tile.AddComponent<MeshRenderer>();
            volume.m_waterSurface.sharedMaterials = new[] { new Material(Shader.Find("Custom/Water")) };
            return volume;
        }

        /// <summary>
        /// The array is cloned because the patch changes it in place, and a snapshot taken earlier
        /// would otherwise change along with it.
        /// </summary>
        private static float[] Depths(WaterVolume volume) => (float[])Traverse.Create(volume).Field<float[]>("m_normalizedDepth").Value.Clone();

        [Fact]
        public void WardRefusesSpawnPointsWithinItsRadiusUntilItGoes()
        {
            SpawnSystem spawns = new GameObject("SpawnSystem").AddComponent<SpawnSystem>();
            bool Good(float x)
            {
                Vector3 point = new Vector3(x, 0f, 5f);
                // The spawn point is set 5 m off the stone's line on z, so distances to it are
                // slightly longer than the x offsets.
                return spawns.IsSpawnPointGood(new SpawnSystem.SpawnData(), ref point);
            }
            bool before = Good(5010f);
            GameObject stone = Place(RuneKind.Ward, 5000f);
            // Points 10 and 25 m along x from the stone are refused, and the one 30 m along is
            // allowed.
            bool[] warded = { Good(5010f), Good(4975f), Good(5030f) };
            Settings.Of(RuneKind.Ward).Enabled.Value = false;
            Frames.Run();
            bool off = Good(5010f);
            Settings.Of(RuneKind.Ward).Enabled.Value = true;
            Frames.Run();
            bool onAgain = Good(5010f);
            Object.Destroy(stone);
            Frames.Run();

            Assert.Equal((true, false, false, true), (before, warded[0], warded[1], warded[2]));
            Assert.Equal((true, false, true), (off, onAgain, Good(5010f)));
        }

        [Fact]
        public void HearthAndClarityReachTheirRadiusAndAreOffWhenTheRuneIs()
        {
            // The child names come from the RuneStone constants that the stones themselves use.
            Transform heat = Place(RuneKind.Hearth, 7000f).transform.Find(RuneStone.AreaChild);
            Transform demister = Place(RuneKind.Clarity, 7000f).transform.Find(RuneStone.DemisterChild);
            Settings.Of(RuneKind.Hearth).Radius!.Value = 14f;
            Settings.Of(RuneKind.Clarity).Radius!.Value = 35f;
            Frames.Run();
            (float, float) radii = (heat.GetComponent<SphereCollider>().radius, demister.GetComponent<ParticleSystemForceField>().endRange);
            // While on, the children are active and have kept their Heat area and Demister.
            bool[] on = { heat.gameObject.activeSelf, demister.gameObject.activeSelf, heat.GetComponent<EffectArea>().m_type == EffectArea.Type.Heat, demister.GetComponent<Demister>() != null };
            Settings.Of(RuneKind.Hearth).Enabled.Value = false;
            Settings.Of(RuneKind.Clarity).Enabled.Value = false;
            Frames.Run();
            // Turning a rune off deactivates these children rather than destroying them, and
            // turning it on again brings them back.
            bool[] off = { heat.gameObject.activeSelf, demister.gameObject.activeSelf };
            foreach (RuneKind kind in new[] { RuneKind.Hearth, RuneKind.Clarity })
            {
                Settings.Of(kind).Enabled.Value = true;
                // Enabled and the radii go back to their defaults in one frame, leaving later
                // tests the default stones.
                Settings.Of(kind).Radius!.Value = (float)Settings.Of(kind).Radius!.DefaultValue;
            }
            Frames.Run();

            Assert.Equal((14f, 35f), radii);
            Assert.All(on, Assert.True);
            Assert.All(off, Assert.False);
            Assert.True(heat.gameObject.activeSelf && demister.gameObject.activeSelf);
        }

        [Fact]
        public void ComfortStoneGivesItsBonusInTheGamesComfortSetAndLeavesItWhenOffOrDestroyed()
        {
            // Reads Piece's private static s_allComfortPieces through Harmony's Traverse, the set
            // the game uses to find comfort pieces.
            HashSet<Piece> comfort = Traverse.Create<Piece>().Field<HashSet<Piece>>("s_allComfortPieces").Value;
            GameObject stone = Place(RuneKind.Comfort, 8000f);
            Piece piece = stone.GetComponent<Piece>();
            (int, bool) placed = (piece.m_comfort, comfort.Contains(piece));
            Settings.ComfortBonus.Value = 4;
            Frames.Run();
            int raised = piece.m_comfort;
            Settings.Of(RuneKind.Comfort).Enabled.Value = false;
            Frames.Run();
            (int, bool) off = (piece.m_comfort, comfort.Contains(piece));
            Settings.Of(RuneKind.Comfort).Enabled.Value = true;
            Settings.ComfortBonus.Value = 2;
            Frames.Run();
            bool onAgain = comfort.Contains(piece);
            Object.Destroy(stone);
            Frames.Run();

            // Placed: comfort 2 and in the set. Bonus 4 raises it to 4. Off: comfort 0 and out of
            // the set. On again: back in the set. Once destroyed, the stone has left the set.
            Assert.Equal(((2, true), 4, (0, false), true), (placed, raised, off, onAgain));
            Assert.DoesNotContain(piece, comfort);
        }
    }
}
