/*
 * Keeps water tile depths in step with the calm field. When a WaterVolume starts, the patch
 * records the tile's live per-corner depth array and collider, plus a copy of the original depths.
 * Apply samples CalmField.VisualFactor at the tile's corners and writes the original depths times
 * those factors back into the live array. It also writes the volume's m_oneDepth field and, when a
 * graphics device exists, the surface material. CalmField.Rebuild calls ApplyAll to repeat this
 * for every tile, and Sweep drops entries for destroyed volumes.
 */
using System.Collections.Generic;
using HarmonyLib;
using RuneStones.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace RuneStones
{
    /// <summary>
    /// Регулярные тайлы воды несут по одному значению глубины на каждый угол.
    /// Патч пишет в живой массив исходные глубины, умноженные на четыре множителя;
    /// тайлы вне Calm получают множитель 1.0 и остаются как были.
    /// </summary>
    [HarmonyPatch(typeof(WaterVolume), "Start")]
    internal static class WaterVolumeStartPatch
    {
        private static void Postfix(
            WaterVolume __instance, float[] ___m_normalizedDepth, Collider ___m_collider)
        {
            // The triple-underscore parameters are Harmony's injection of the instance's private
            // fields m_normalizedDepth and m_collider.
            CalmWater.Track(__instance, ___m_normalizedDepth, ___m_collider);
        }
    }

    internal static class CalmWater
    {
        private static readonly Dictionary<WaterVolume, Tile> s_tiles =
            new Dictionary<WaterVolume, Tile>();

        /// <summary>Через сколько новых тайлов чистить записи уничтоженных.</summary>
        private const int SweepEvery = 64;
        private static int s_sinceSweep;

        private sealed class Tile
        {
            /// <summary>
            /// The volume's own depth array, written in place so the game reads the scaled values.
            /// </summary>
            public float[] Live;
            /// <summary>
            /// A copy taken before any scaling, so every Apply starts from unscaled depths and
            /// repeated rebuilds never compound.
            /// </summary>
            public float[] Original;
            public Collider Collider;
            /// <summary>
            /// True while Live holds scaled values. It lets Apply skip tiles that are outside calm
            /// and already at their originals.
            /// </summary>
            public bool Changed;
        }

        private static bool Headless => SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;

        /// <summary>Запись тайла: снимок глубин и регистрация под Calm.</summary>
        public static void Track(WaterVolume volume, float[] depths, Collider collider)
        {
            if (volume == null || depths == null || depths.Length != CalmDepth.Corners ||
                !CalmDepth.Tracks(volume.m_heightmap, volume.m_forceDepth) ||
                s_tiles.ContainsKey(volume))
            {
                return;
            }
            // Sweeping every 64 newly tracked tiles limits stale entries for destroyed volumes
            // between ApplyAll calls.
            if (++s_sinceSweep >= SweepEvery)
            {
                Sweep();
            }
            var tile = new Tile
            {
                Live = depths,
                Original = (float[])depths.Clone(),
                Collider = collider
            };
            s_tiles[volume] = tile;
            if (CalmField.Count > 0)
            {
                Apply(volume, tile);
            }
        }

        /// <summary>Пересчёт всех тайлов после смены поля.</summary>
        public static void ApplyAll()
        {
            Sweep();
            foreach (KeyValuePair<WaterVolume, Tile> kv in s_tiles)
            {
                Apply(kv.Key, kv.Value);
            }
        }

        private static void Apply(WaterVolume volume, Tile tile)
        {
            bool identity = true;
            if (CalmField.Count > 0 && tile.Collider != null)
            {
                Vector3 size = tile.Collider.bounds.size;
                Transform tr = volume.transform;
                for (int i = 0; i < CalmDepth.Corners; i++)
                {
                    // Each corner is found by offsetting half the collider's bounds size in the
                    // volume's local plane, with signs per corner from CalmDepth, then
                    // transforming to world space.
                    Vector3 world = tr.TransformPoint(new Vector3(
                        CalmDepth.SignX(i) * size.x * 0.5f, 0f,
                        CalmDepth.SignZ(i) * size.z * 0.5f));
                    s_factors[i] = CalmField.VisualFactor(world.x, world.z);
                }
                identity = CalmDepth.IsIdentity(s_factors);
            }

            if (identity)
            {
                if (!tile.Changed)
                {
                    // The tile is outside calm and was never scaled, so there is nothing to write.
                    return;
                }
                // The tile was scaled before but is now outside calm. Factors of 1 restore the
                // original depths once; after that Changed is false and later calls return early.
                for (int i = 0; i < CalmDepth.Corners; i++)
                {
                    s_factors[i] = 1f;
                }
            }
            CalmDepth.Apply(tile.Original, s_factors, tile.Live);
            s_oneDepth(volume) = CalmDepth.OneDepth(tile.Live);
            tile.Changed = !identity;
            // Without a graphics device there is no material to feed, so only the depth values are
            // updated.
            if (!Headless && volume.m_waterSurface != null)
            {
                volume.m_waterSurface.material.SetFloatArray(s_shaderDepth, tile.Live);
            }
        }

        /// <summary>Убирает записи уничтоженных тайлов.</summary>
        private static void Sweep()
        {
            s_sinceSweep = 0;
            s_dead.Clear();
            foreach (KeyValuePair<WaterVolume, Tile> kv in s_tiles)
            {
                // A destroyed volume compares equal to null through Unity's equality, yet its key
                // still removes from the dictionary.
                if (kv.Key == null)
                {
                    s_dead.Add(kv.Key);
                }
            }
            for (int i = 0; i < s_dead.Count; i++)
            {
                s_tiles.Remove(s_dead[i]);
            }
            s_dead.Clear();
        }

        private static readonly List<WaterVolume> s_dead = new List<WaterVolume>();
        /// <summary>
        /// Scratch buffer for Apply's corner factors, reused on every call and holding no state
        /// between calls.
        /// </summary>
        private static readonly float[] s_factors = new float[CalmDepth.Corners];
        private static readonly AccessTools.FieldRef<WaterVolume, float> s_oneDepth =
            AccessTools.FieldRefAccess<WaterVolume, float>("m_oneDepth");
        private static readonly int s_shaderDepth = Shader.PropertyToID("_depth");
    }
}
