/*
 * Holds the horizontal positions of registered calm rune stones and turns them into damping
 * factors for any world point. Register and Unregister maintain the stone list, and each change
 * calls Rebuild. Rebuild copies the stones' x/z positions and the current settings into an entry
 * array, then makes CalmWater reapply depths to every tracked tile. Factor uses each entry's own
 * radius, while VisualFactor uses the visual radius setting for all entries. Both start from 1 and
 * fold in each stone's value with CalmMath.Combine.
 */
using System.Collections.Generic;
using RuneStones.Core;
using UnityEngine;

namespace RuneStones
{
    /// <summary>
    /// Поля всех живых Штилей. Один источник правды: его читают и патч CalcWave
    /// (физика волн), и глубина водяного тайла (видимая поверхность) — и оба
    /// меняются одновременно.
    /// </summary>
    internal static class CalmField
    {
        private struct Entry
        {
            public float X, Z, Radius;
        }

        private static readonly List<RuneStone> s_stones = new List<RuneStone>();
        /// <summary>
        /// Replaced as a whole array by Rebuild and never edited in place. An empty array means no
        /// calm anywhere, and Count reads its length.
        /// </summary>
        private static Entry[] s_entries = new Entry[0];
        private static float s_edge;
        private static float s_strength;
        private static float s_visualRadius;

        public static int Count => s_entries.Length;

        public static void Register(RuneStone stone)
        {
            // A duplicate registration adds nothing but still triggers a Rebuild.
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
            // Destroyed Unity objects compare equal to null, so stones destroyed without
            // unregistering are dropped here before their transforms are read.
            s_stones.RemoveAll(s => s == null);
            float radius = Settings.Radius(RuneKind.Calm);
            s_edge = Settings.CalmEdgeWidth.Value;
            s_strength = Settings.CalmStrength.Value;
            s_visualRadius = Settings.CalmVisualRadius.Value;

            // Any of these conditions leaves no entries. CalcWavePatch then skips its work, and
            // tiles that were scaled return to their original depths through ApplyAll.
            if (!Settings.Enabled(RuneKind.Calm) || radius <= 0f || s_strength <= 0f ||
                s_stones.Count == 0)
            {
                s_entries = System.Array.Empty<Entry>();
            }
            else
            {
                var entries = new Entry[s_stones.Count];
                for (int i = 0; i < entries.Length; i++)
                {
                    // Positions are captured only here. A stone that moves afterwards keeps its
                    // old entry until the next Rebuild.
                    Vector3 p = s_stones[i].transform.position;
                    entries[i] = new Entry { X = p.x, Z = p.z, Radius = radius };
                }
                s_entries = entries;
            }
            CalmWater.ApplyAll();
        }

        /// <summary>
        /// Только для отрисовки: считается по видимому радиусу.
        /// Физику волн читает Factor.
        /// </summary>
        public static float VisualFactor(float x, float z)
        {
            float factor = 1f;
            // A visual radius of zero or less turns off the visible effect only; Factor still
            // damps the physics.
            if (s_visualRadius <= 0f)
            {
                return factor;
            }
            for (int i = 0; i < s_entries.Length; i++)
            {
                float dx = x - s_entries[i].X;
                float dz = z - s_entries[i].Z;
                factor = CalmMath.Combine(
                    factor,
                    CalmMath.FactorSqr(dx * dx + dz * dz, s_visualRadius, s_edge, s_strength));
            }
            return factor;
        }

        public static float Factor(float x, float z)
        {
            // The array reference is read once, so a Rebuild that swaps s_entries during the loop
            // cannot mix two arrays.
            Entry[] entries = s_entries;
            float factor = 1f;
            for (int i = 0; i < entries.Length; i++)
            {
                float dx = x - entries[i].X;
                float dz = z - entries[i].Z;
                factor = CalmMath.Combine(
                    factor,
                    CalmMath.FactorSqr(dx * dx + dz * dz, entries[i].Radius, s_edge, s_strength));
            }
            return factor;
        }
    }
}
