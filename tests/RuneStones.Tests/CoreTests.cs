/*
 * Unit tests, with no game fixture, for the rune stones' plain logic: recipe text, hex colours,
 * the rune catalog, and the maths of glow, ward cover, calm strength, water depth and repair. Most
 * cases fix what empty, zero, negative and NaN inputs must give.
 */
using System.Collections.Generic;
using System.Linq;
using RuneStones.Core;
using Xunit;

namespace RuneStones.Tests
{
    public class CoreTests
    {
        [Theory]
        [InlineData("Stone:30, Iron:10,", "Stone:30, Iron:10", null)]
        [InlineData("  ", "", "рецепт пуст")]
        [InlineData(" , ,", "", "рецепт пуст")]
        [InlineData("Stone, Iron:0, Wood:x, Resin:1:2, Coal:2", "Coal:2", "запись «Stone» не разобрана")]
        [InlineData("Stone:1, Stone:2", "Stone:1", "предмет Stone указан дважды")]
        [InlineData("A:1, B:2, C:3, D:4, E:5, F:6", "A:1, B:2, C:3, D:4", "в рецепте больше 4 предметов")]
        public void RecipeParsingKeepsGoodEntriesAndNamesTheBadOnes(string text, string costs, string? error)
        {
            var errors = new List<string>();

            // Bad entries are dropped and good ones kept: a trailing comma is ignored; an entry
            // without a count, with 0, with a non-number or with two colons is rejected; a
            // repeated item keeps its first count; only the first four items stay. Only the start
            // of the first error is checked.
            List<Cost> parsed = RecipeParser.Parse(text, errors);

            Assert.Equal(costs, RecipeParser.Format(parsed));
            if (error == null)
            {
                Assert.Empty(errors);
            }
            else
            {
                Assert.StartsWith(error, errors[0]);
            }
        }

        [Theory]
        [InlineData("FF8000", true, 1f, 128 / 255f, 0f)]
        [InlineData(" #2E9BFF ", true, 46 / 255f, 155 / 255f, 1f)]
        [InlineData(null, false, 0f, 0f, 0f)]
        [InlineData("FFF", false, 0f, 0f, 0f)]
        [InlineData("0xFF80", false, 0f, 0f, 0f)]
        [InlineData("GG0000", false, 0f, 0f, 0f)]
        public void ColoursParseFromSixHexDigits(string? hex, bool parsed, float r, float g, float b)
        {
            // Six hex digits with an optional # and outer spaces are accepted; FF8000 gives 1,
            // 128/255 and 0. Any failure leaves all three outputs at 0.
            Assert.Equal(parsed, RuneCatalog.TryParseColor(hex, out float pr, out float pg, out float pb));
            Assert.Equal((r, g, b), (pr, pg, pb));
        }

        [Fact]
        public void CatalogHoldsTheSixRunesInKindOrder()
        {
            Assert.Equal(new[] { RuneKind.Repair, RuneKind.Calm, RuneKind.Hearth, RuneKind.Clarity, RuneKind.Comfort, RuneKind.Ward }, RuneCatalog.All.Select(r => r.Kind));
            RuneDef comfort = RuneCatalog.Get(RuneKind.Comfort)!;
            Assert.Equal(("elralix_runestone_comfort", "$elralix_runestone_comfort_desc", false), (comfort.Prefab, comfort.DescriptionToken, comfort.HasRadius));
            Assert.True(RuneCatalog.Get(RuneKind.Ward)!.HasRadius);
            // Looking up the int 6 gives null.
            Assert.Null(RuneCatalog.Get(6));
        }

        [Theory]
        [InlineData(2f, 0.15f, 0.3f)]
        [InlineData(2f, 1f, 2f)]
        [InlineData(2f, float.NaN, 2f)]
        [InlineData(2f, 0f, 0f)]
        [InlineData(2f, -1f, 0f)]
        public void GlowScalesAValueByTheIntensity(float value, float glow, float scaled)
        {
            // The value times the glow, as in 2 × 0.15 = 0.3; NaN acts as 1 and a negative glow as
            // 0.
            Assert.Equal(scaled, GlowMath.Scale(value, glow), 5);
        }

        /// <summary>
        /// (10, 10) is about 14.1 from the stone at (0, 0) and (50, 10) is 10 from the one at (50,
        /// 0), both inside 30; (0, 30) lies on the radius and is not covered, (-100, 0) shows the
        /// lone -100 makes no stone, and a radius of 0 or NaN covers nothing.
        /// </summary>
        [Theory]
        [InlineData(30f, 10f, 10f, true)]
        [InlineData(30f, 50f, 10f, true)]
        [InlineData(30f, 0f, 30f, false)]
        [InlineData(30f, -100f, 0f, false)]
        [InlineData(0f, 0f, 0f, false)]
        [InlineData(float.NaN, 0f, 0f, false)]
        public void WardCoversPointsWithinTheRadiusOfAnyStone(float radius, float x, float z, bool covered)
        {
            // Stones at (0, 0) and (50, 0), and a trailing value without a pair.
            Assert.Equal(covered, WardMath.Covers(new[] { 0f, 0f, 50f, 0f, -100f }, radius, x, z));
            Assert.False(WardMath.Covers(new float[0], radius, x, z));
        }

        [Theory]
        [InlineData(0f, 30f, 10f, 1f, 0f)]
        [InlineData(25f, 30f, 10f, 1f, 0.5f)]
        [InlineData(25f, 30f, 0f, 1f, 0f)]
        [InlineData(15f, 30f, 50f, 1f, 0.5f)]
        [InlineData(30f, 30f, 10f, 1f, 1f)]
        [InlineData(0f, 0f, 10f, 1f, 1f)]
        [InlineData(0f, 30f, 10f, float.NaN, 1f)]
        public void CalmFactorIsFullInsideAndRisesSmoothlyAcrossTheEdge(float distance, float radius, float edge, float strength, float factor)
        {
            // The factor is 0 deep inside and 1 at the radius; 0.5 falls at 25 for radius 30 and
            // edge 10, and at 15 when the edge of 50 is wider than the radius. Radius 0 or NaN
            // strength give 1, and the squared form must agree.
            Assert.Equal(factor, CalmMath.Factor(distance, radius, edge, strength), 5);
            Assert.Equal(factor, CalmMath.FactorSqr(distance * distance, radius, edge, strength), 5);
        }

        [Fact]
        public void CalmDepthsScaleEachCornerFromTheOriginalAndTrackOnlyFreeTiles()
        {
            float[] depths = new float[4];
            float[][] factors = { new[] { 1f, 0.25f, -1f, float.NaN }, new[] { 0f, 0f, 0f, 0f }, new[] { 1f, 2f, 1f, 1f } };
            var results = new List<float[]>();
            foreach (float[] f in factors)
            {
                CalmDepth.Apply(new[] { 10f, 10f, 10f, 10f }, f, depths);
                // ToArray copies depths with OneDepth added, because the next Apply writes into
                // the same array.
                results.Add(depths.Append(CalmDepth.OneDepth(depths)).ToArray());
            }

            // From an original of 10: factor 1 keeps 10, 0.25 gives 2.5, -1 gives 0 and NaN keeps
            // 10; corners that differ have no single depth, while all zeros give 0.
            Assert.Equal(new[] { 10f, 2.5f, 0f, 10f, CalmDepth.NoSingleDepth }, results[0]);
            Assert.Equal(new[] { 0f, 0f, 0f, 0f, 0f }, results[1]);
            Assert.Equal(new[] { false, false, true }, factors.Select(CalmDepth.IsIdentity));
            Assert.Equal(new[] { true, false, false }, new[] { CalmDepth.Tracks(true, -1f), CalmDepth.Tracks(true, 0f), CalmDepth.Tracks(false, -1f) });
            Assert.Equal((1, 1, -1, -1), (CalmDepth.SignX(1), CalmDepth.SignZ(1), CalmDepth.SignX(3), CalmDepth.SignZ(3)));
        }

        [Theory]
        [InlineData(50f, 200f, 2f, 0.5f, 54f)]
        [InlineData(50f, 200f, 100f, 0.01f, 52f)]
        [InlineData(99f, 100f, 2f, 0.5f, 100f)]
        [InlineData(0f, 100f, 2f, 0.5f, 0f)]
        [InlineData(100f, 100f, 2f, 0.5f, 100f)]
        [InlineData(50f, 0f, 2f, 0.5f, 50f)]
        [InlineData(50f, 100f, float.NaN, 0.5f, 50f)]
        public void RepairHealsTheSmallerOfTheAskedAndAllowedShareUpToFull(float current, float max, float percent, float fraction, float healed)
        {
            // The cases fit adding the smaller of percent/100 and fraction of max: 50 of 200 with
            // 2 and 0.5 adds 4 for 54, and 100 with 0.01 adds 2 for 52. Healing stops at max, and
            // 0 health, 0 max or NaN percent leave the value unchanged.
            Assert.Equal(healed, RepairMath.Heal(current, max, fraction, RepairMath.Fraction(percent)), 4);
        }

        [Fact]
        public void RepairPicksTheMostDamagedThenTheNearestWithinTheRadius()
        {
            // By the expected picks, the second value is the health share and the third the
            // distance: 4 lies beyond 20, 3 is at full health and 5 at 0, so none is picked; the
            // rest go most damaged first, the tie at 0.3 going to the nearer 2.
            RepairCandidate[] candidates =
            {
                new RepairCandidate(0, 0.6f, 5f), new RepairCandidate(1, 0.3f, 8f), new RepairCandidate(2, 0.3f, 5f),
                new RepairCandidate(3, 1f, 1f), new RepairCandidate(4, 0.1f, 25f), new RepairCandidate(5, 0f, 1f)
            };

            Assert.Equal(new[] { 2, 1 }, RepairPicker.Pick(candidates, 20f, 2));
            Assert.Equal(new[] { 2, 1, 0 }, RepairPicker.Pick(candidates, 20f, 10));
            Assert.Empty(RepairPicker.Pick(candidates, 20f, 0));
            // IsDue is true once the first value reaches the second, and whenever the second is
            // NaN.
            Assert.Equal(new[] { false, true, true, false }, new[] { RepairPicker.IsDue(9f, 10f), RepairPicker.IsDue(10f, 10f), RepairPicker.IsDue(1f, float.NaN), RepairPicker.IsDue(0f, 0.5f) });
        }
    }
}
