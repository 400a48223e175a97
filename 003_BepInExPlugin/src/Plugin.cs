/*
 * Replaces the game's burning and poison stacking with Harmony prefixes. Awake applies every patch
 * class in this assembly. Each prefix returns false, so the game's own method never runs. Both
 * prefixes set a two-second interval and spread the effect's total damage evenly over its
 * lifetime.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BepInExPlugin
{
    [BepInPlugin(PluginInfo.PLUGIN_ID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            new Harmony(PluginInfo.PLUGIN_ID).PatchAll(System.Reflection.Assembly.GetExecutingAssembly());
        }

        [HarmonyPatch(typeof(SE_Burning), nameof(SE_Burning.AddFireDamage))]
        public static class DelayFire
        {
            [HarmonyPrefix]
            private static bool AddFireDamage(SE_Burning __instance, ref float damage)
            {
                __instance.m_damageInterval = 2f;
                // The total keeps the larger of the old and new amounts rather than adding them,
                // so a weaker hit only refreshes the timer.
                __instance.m_totalDamage = Mathf.Max(__instance.m_totalDamage, damage);
                // With a ttl of 5 and an interval of 2, the tick count truncates to 2, so a total
                // of 10 deals 5 per tick. The floor of 1 avoids dividing by zero.
                int tickCount = (int)Mathf.Max(1f, __instance.m_ttl / __instance.m_damageInterval);
                float damagePerTick = __instance.m_totalDamage / tickCount;
                __instance.m_damage.m_fire = damagePerTick;
                __instance.ResetTime();
                return false;
            }
        }

        [HarmonyPatch(typeof(SE_Poison), nameof(SE_Poison.AddDamage))]
        public static class DelayPoison
        {
            [HarmonyPrefix]
            private static bool AddDamage(SE_Poison __instance, ref float damage)
            {
                // A hit weaker than the damage still pending is ignored entirely.
                if (damage >= __instance.m_damageLeft)
                {
                    __instance.m_damageInterval = 2f;
                    __instance.m_damageLeft = damage;
                    float ttlPerDamage = __instance.m_character.IsPlayer() ? __instance.m_TTLPerDamagePlayer : __instance.m_TTLPerDamage;
                    // The lifetime grows with the remaining damage, using the player-specific rate
                    // when the target is a player.
                    __instance.m_ttl = __instance.m_baseTTL + Mathf.Pow(__instance.m_damageLeft * ttlPerDamage, __instance.m_TTLPower);
                    int tickCount = (int)Mathf.Max(1f, __instance.m_ttl / __instance.m_damageInterval);
                    __instance.m_damagePerHit = __instance.m_damageLeft / tickCount;
                    __instance.ResetTime();
                }
                return false;
            }
        }
    }
}
