using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Managers;
using RuneStones.Core;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RuneStones.Tests
{
    public class RuneStonesTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture game;

        public RuneStonesTests(GameFixture game)
        {
            this.game = game;
            game.Log.GetStringBuilder().Clear();
        }

        private static GameObject Prefab(RuneKind kind) => ZNetScene.instance.GetPrefab(RuneCatalog.Get(kind)!.Prefab);

        private static GameObject Place(RuneKind kind) => Object.Instantiate(Prefab(kind));

        [Fact]
        public void StartBindsAdminOnlySettingsAndTranslationsAndChecksThePatches()
        {
            ConfigEntryBase[] entries = { Settings.Of(RuneKind.Repair).Recipe, Settings.Of(RuneKind.Ward).Radius!, Settings.RepairMaxPieces, Settings.CalmVisualRadius, Settings.ComfortBonus };
            Assert.All(entries, e => Assert.True(((ConfigurationManagerAttributes)e.Description.Tags[0]).IsAdminOnly));
            Assert.Empty(Settings.GlowIntensity.Description.Tags);
            Assert.Null(Settings.Of(RuneKind.Comfort).Radius);
            Assert.Contains("[Info: Rune Stones] Rune Stones 0.1.3 загружен, патчи WaterVolume.CalcWave, WaterVolume.Start, SpawnSystem.IsSpawnPointGood и WearNTear.Awake применены.", game.StartLog);

            Localization.instance.SetupLanguage("Russian");
            string russian = Localization.instance.Localize("$elralix_runestone_calm: $elralix_runestone_calm_desc");
            Localization.instance.SetupLanguage("English");
            Assert.Equal("Рунный камень: Штиль: Волны рядом с камнем не качают корабли и пловцов при любом ветре.", russian);
            Assert.Equal("Runestone: Calm", Localization.instance.Localize("$elralix_runestone_calm"));
        }

        [Fact]
        public void SixPiecesAreBuiltFromTheWardStoneAndAddedToTheHammer()
        {
            Assert.Contains("Рунные камни: зарегистрировано построек 6 из 6: elralix_runestone_repair, elralix_runestone_calm, elralix_runestone_hearth, elralix_runestone_clarity, elralix_runestone_comfort, elralix_runestone_ward.", game.StartLog);
            List<GameObject> hammer = ZNetScene.instance.GetPrefab("Hammer").GetComponent<PieceTable>().m_pieces;
            foreach (RuneDef rune in RuneCatalog.All)
            {
                GameObject prefab = Prefab(rune.Kind);
                Assert.Contains(prefab, hammer);
                Assert.Null(prefab.GetComponent<PrivateArea>());
                Assert.All(new[] { "AreaMarker", "GuidePoint", "PlayerBase" }, child => Assert.Null(prefab.transform.Find(child)));
                Assert.Equal(1.5f, prefab.transform.Find("new").localScale.x);
                Assert.Equal((int)rune.Kind, prefab.GetComponent<RuneStone>().m_kind);
                RuneCatalog.TryParseColor(rune.ColorHex, out float r, out float g, out float b);
                Assert.Equal(new Color(r, g, b), prefab.GetComponentsInChildren<Light>(true)[0].color);
                Piece piece = prefab.GetComponent<Piece>();
                Assert.Equal((rune.NameToken, rune.DefaultStation, 4), (piece.m_name, piece.m_craftingStation.name, piece.m_resources.Length));
                Assert.NotNull(piece.m_icon);
            }
            Assert.Equal(EffectArea.Type.Heat, Prefab(RuneKind.Hearth).transform.Find("RuneArea").GetComponent<EffectArea>().m_type);
            Assert.Equal(10f, Prefab(RuneKind.Hearth).transform.Find("RuneArea").GetComponent<SphereCollider>().radius);
            Assert.Equal(20f, Prefab(RuneKind.Clarity).transform.Find("RuneDemister").GetComponent<ParticleSystemForceField>().endRange);
            Assert.NotNull(Prefab(RuneKind.Clarity).transform.Find("RuneDemister").GetComponent<Demister>());
            Assert.Equal(2, Prefab(RuneKind.Comfort).GetComponent<Piece>().m_comfort);
        }

        [Theory]
        [InlineData("Stone:5, Unobtainium:3", "forge", "Stone:5", "предмета Unobtainium нет в игре")]
        [InlineData("Unobtainium:3", "", "Stone:30, Iron:10, ElderBark:20, SurtlingCore:5", "взят рецепт по умолчанию")]
        [InlineData("Stone:5", "no_station", "Stone:5", null)]
        public void RecipeSkipsUnknownItemsAndFallsBackToTheDefault(string recipe, string station, string costs, string? problem)
        {
            RuneSettings repair = Settings.Of(RuneKind.Repair);
            repair.Recipe.Value = recipe;
            repair.Station.Value = station;
            Frames.Run();
            Piece piece = Prefab(RuneKind.Repair).GetComponent<Piece>();
            string built = RecipeParser.Format(piece.m_resources.Select(r => new Cost(r.m_resItem.name, r.m_amount)).ToList());
            string? builtAt = piece.m_craftingStation?.name;
            string log = game.Log.ToString();
            repair.Recipe.Value = (string)repair.Recipe.DefaultValue;
            repair.Station.Value = (string)repair.Station.DefaultValue;
            Frames.Run();

            Assert.Equal(costs, built);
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
            Assert.DoesNotContain("Рунные камни: настройки", game.Log.ToString());

            Frames.Run();
            Assert.Single(game.Log.ToString().Split('\n'), l => l.Contains("Рунные камни: настройки изменены. Repair 20 м, Calm 30 м, Hearth 15 м, Clarity 20 м, Comfort +2, Ward 40 м"));
            Assert.Equal(15f, hearth.transform.Find("RuneArea").GetComponent<SphereCollider>().radius);

            SynchronizationManager.ReceiveServerConfig(new Dictionary<string, string> { ["Hearth.Radius"] = "12", ["Ward.Radius"] = "30", ["Visual.GlowIntensity"] = "1" }, true);
            Frames.Run();
            Assert.Contains("Рунные камни: получены настройки сервера. Repair 20 м, Calm 30 м, Hearth 12 м, Clarity 20 м, Comfort +2, Ward 30 м", game.Log.ToString());
            Assert.Equal((12f, 0.15f), (hearth.transform.Find("RuneArea").GetComponent<SphereCollider>().radius, Settings.GlowIntensity.Value));
            Assert.Equal(12f, Prefab(RuneKind.Hearth).transform.Find("RuneArea").GetComponent<SphereCollider>().radius);
            Settings.Of(RuneKind.Hearth).Radius!.Value = 10f;
            Frames.Run();
        }

        [Fact]
        public void HoverShowsTheNameInTheGamesLanguageAndWhenTheRuneIsOff()
        {
            Hoverable stone = Place(RuneKind.Repair).GetComponent<Hoverable>();
            Assert.Equal("Runestone: Repair", stone.GetHoverText());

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
            foreach (float glow in new[] { 0.5f, 0.5f, 1f, GlowMath.Default })
            {
                Settings.GlowIntensity.Value = glow;
                Frames.Run();
                foreach (GameObject shown in new[] { stone, Prefab(RuneKind.Ward) })
                {
                    Assert.Equal(glow, shown.GetComponentsInChildren<Light>(true)[0].intensity, 5);
                    Assert.Equal(glow, shown.GetComponentsInChildren<ParticleSystem>(true)[0].main.startColor.color.a, 5);
                    Material rune = shown.GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterials[1];
                    Assert.Equal("guardstone_Glow_Ward", rune.name);
                    Assert.Equal(new Color(r, g, b) * (2f * glow), rune.GetColor("_EmissionColor"));
                }
            }
        }
    }
}
