/*
 * Checks that the plugin, loaded once by the shared fixture, puts its own Harmony prefixes on the
 * damage-adding methods of burning and poison, and what an effect holds after a hit. A new burning
 * hit keeps the larger total rather than the sum, spreads it over whole ticks of the effect's time
 * and restarts the clock. A larger poison hit replaces what is left and takes a new time from the
 * player's or the monster's time per damage, while a smaller one changes nothing.
 */
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace BepInExPlugin.Tests
{
    public class FirePoisonDelayTests : IClassFixture<GameFixture>
    {
        private const string Guid = "com.github.modauthor.FirePoisonDelay";

        [Fact]
        public void StartPatchesBurningAndPoison()
        {
            Assert.True(Chainloader.PluginInfos.ContainsKey(Guid));
            // Matching on the owner ties each prefix to this plugin's id, so a prefix from some
            // other patcher on the same method would not pass.
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(SE_Burning), nameof(SE_Burning.AddFireDamage))).Prefixes, p => p.owner == Guid);
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(SE_Poison), nameof(SE_Poison.AddDamage))).Prefixes, p => p.owner == Guid);
        }

        [Fact]
        public void BurningKeepsTheLargerTotalSpreadOverWholeTicks()
        {
            var fire = new SE_Burning { m_ttl = 5.5f, m_totalDamage = 4f, m_time = 3f };

            fire.AddFireDamage(10f);
            // 10, not the game's 4 + 10, over the 2 ticks of 2 seconds in 5.5 seconds.
            Assert.Equal(2f, fire.m_damageInterval);
            Assert.Equal(10f, fire.m_totalDamage);
            Assert.Equal(5f, fire.m_damage.m_fire);
            Assert.Equal(0f, fire.m_time);

            // A smaller hit of 5 leaves the total and the per-tick fire at 10 and 5, yet the clock
            // is still reset; m_time is set to 1 first so that this reset can be seen.
            fire.m_time = 1f;
            fire.AddFireDamage(5f);
            Assert.Equal(10f, fire.m_totalDamage);
            Assert.Equal(5f, fire.m_damage.m_fire);
            Assert.Equal(0f, fire.m_time);

            // Under one tick, the whole total in one.
            fire.m_ttl = 0.5f;
            fire.AddFireDamage(5f);
            Assert.Equal(10f, fire.m_damage.m_fire);
        }

        [Fact]
        public void PoisonOnThePlayerRestartsWithThePlayersTimePerDamage()
        {
            var poison = new SE_Poison
            {
                m_character = Player.m_localPlayer, m_damageLeft = 5f, m_time = 3f,
                m_baseTTL = 1f, m_TTLPerDamagePlayer = 2f, m_TTLPerDamage = 8f, m_TTLPower = 0.5f
            };

            // 8 is larger than the 5 left, so it replaces it rather than adding up to 13.
            poison.AddDamage(8f);
            // Time = 1 + (8 * 2) ^ 0.5 = 5; 8 damage over the 2 ticks of 2 seconds in it.
            Assert.Equal(2f, poison.m_damageInterval);
            Assert.Equal(8f, poison.m_damageLeft);
            Assert.Equal(5f, poison.m_ttl);
            Assert.Equal(4f, poison.m_damagePerHit);
            Assert.Equal(0f, poison.m_time);
        }

        [Fact]
        public void PoisonOnAMonsterUsesItsOwnTimePerDamage()
        {
            // A bare Character is not Player.m_localPlayer, so the monster rate m_TTLPerDamage of
            // 8 applies; it differs from the player's 2 so the two tests' times differ.
            var poison = new SE_Poison
            {
                m_character = new GameObject("Boar").AddComponent<Character>(),
                m_baseTTL = 1f, m_TTLPerDamagePlayer = 2f, m_TTLPerDamage = 8f, m_TTLPower = 0.5f
            };

            poison.AddDamage(8f);
            // Time = 1 + (8 * 8) ^ 0.5 = 9.
            Assert.Equal(9f, poison.m_ttl);
        }

        [Fact]
        public void SmallerPoisonHitChangesNothing()
        {
            // Every field starts away from what a hit would write, so any change from this
            // 4-damage hit, smaller than the 5 left, would show, including the interval's default
            // of 1.
            var poison = new SE_Poison
            {
                m_character = Player.m_localPlayer, m_damageLeft = 5f, m_ttl = 4f, m_time = 3f, m_damagePerHit = 1f
            };

            poison.AddDamage(4f);
            Assert.Equal(1f, poison.m_damageInterval);
            Assert.Equal(5f, poison.m_damageLeft);
            Assert.Equal(4f, poison.m_ttl);
            Assert.Equal(1f, poison.m_damagePerHit);
            Assert.Equal(3f, poison.m_time);
        }
    }
}
