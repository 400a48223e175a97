/*
 * Scales the wave height that WaterVolume.CalcWave returns by the calm factor at the sample
 * point's horizontal position, and skips the work while no calm entries exist.
 */
using HarmonyLib;
using UnityEngine;

namespace RuneStones
{
    /// <summary>
    /// Коэффициент Calm применяется к готовой высоте волны.
    /// </summary>
    [HarmonyPatch(typeof(WaterVolume), "CalcWave",
        typeof(Vector3), typeof(float), typeof(float), typeof(float), typeof(float))]
    internal static class CalcWavePatch
    {
        private static void Postfix(Vector3 worldPos, ref float __result)
        {
            if (CalmField.Count == 0)
            {
                return;
            }
            __result *= CalmField.Factor(worldPos.x, worldPos.z);
        }
    }
}
