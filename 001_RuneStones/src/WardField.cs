/*
 * Keeps a flat array of the x and z positions of live Ward stones and uses it with the configured
 * radius to veto spawn points. The array is rebuilt whenever a stone registers or unregisters and
 * whenever settings are reapplied. The Harmony postfix on SpawnSystem.IsSpawnPointGood only turns
 * an accepted point into a rejected one, and only when WardField.Covers reports the point.
 */
using System.Collections.Generic;
using HarmonyLib;
using RuneStones.Core;
using UnityEngine;

namespace RuneStones
{
    /// <summary>
    /// Координаты живых камней Оберега (x, z парами) для проверки точек появления монстров.
    /// </summary>
    internal static class WardField
    {
        private static readonly List<RuneStone> s_stones = new List<RuneStone>();
        /// <summary>
        /// A shared empty array meaning that no ward is active. Count reads its length, so a
        /// disabled setting, a radius that is not positive or having no stones all make Count zero
        /// and skip the spawn check.
        /// </summary>
        private static readonly float[] s_none = new float[0];

        private static float s_radius;
        private static float[] s_xz = s_none;

        public static int Count
        {
            get { return s_xz.Length; }
        }

        public static void Register(RuneStone stone)
        {
            if (!s_stones.Contains(stone))
            {
                s_stones.Add(stone);
            }
            Rebuild();
        }

        public static void Unregister(RuneStone stone)
        {
            if (s_stones.Remove(stone))
            {
                Rebuild();
            }
        }

        public static void Rebuild()
        {
            s_stones.RemoveAll(s => s == null);
            s_radius = Settings.Radius(RuneKind.Ward);
            if (!Settings.Enabled(RuneKind.Ward) || !(s_radius > 0f) || s_stones.Count == 0)
            {
                s_xz = s_none;
                return;
            }
            // Positions are copied at rebuild time, so a stone moved later keeps its old entry
            // until the next Rebuild. Example: two stones give [x0, z0, x1, z1].
            float[] xz = new float[s_stones.Count * 2];
            for (int i = 0; i < s_stones.Count; i++)
            {
                Vector3 position = s_stones[i].transform.position;
                xz[i * 2] = position.x;
                xz[i * 2 + 1] = position.z;
            }
            s_xz = xz;
        }

        public static bool Covers(float x, float z)
        {
            return WardMath.Covers(s_xz, s_radius, x, z);
        }
    }

    /// <summary>Точка внутри радиуса Оберега не годится для появления монстров.</summary>
    [HarmonyPatch(typeof(SpawnSystem), "IsSpawnPointGood")]
    internal static class SpawnPointPatch
    {
        private static void Postfix(Vector3 spawnPoint, ref bool __result)
        {
            if (__result && WardField.Count != 0 && WardField.Covers(spawnPoint.x, spawnPoint.z))
            {
                __result = false;
            }
        }
    }
}
