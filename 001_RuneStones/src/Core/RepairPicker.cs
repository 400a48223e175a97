/*
 * Chooses which damaged pieces near a Repair stone are healed in one step. Candidates are dropped
 * if they lie outside the radius or if their health is not strictly between 0 and 1. The rest are
 * ordered by lowest health, then by nearest distance, then by lowest id, and the ids of the first
 * count are returned. IsDue decides whether the next step may run, with an interval never shorter
 * than one second.
 */
using System;
using System.Collections.Generic;

namespace RuneStones.Core
{
    /// <summary>Повреждённая часть рядом с камнем.</summary>
    public struct RepairCandidate
    {
        /// <summary>
        /// The caller uses this index to map a picked entry back to its own object. RuneStone
        /// passes the entry's position in its parallel list of pieces.
        /// </summary>
        public int Id;
        public float HealthFraction;
        public float Distance;

        public RepairCandidate(int id, float healthFraction, float distance)
        {
            Id = id;
            HealthFraction = healthFraction;
            Distance = distance;
        }
    }

    /// <summary>
    /// Выбор частей для шага починки: сначала самые повреждённые, при равенстве — ближние.
    /// </summary>
    public static class RepairPicker
    {
        public const float MinInterval = 1f;

        /// <summary>
        /// The delegate is cached so Sort does not allocate a new one on each call. s_pool is a
        /// shared scratch list, and the lock in Pick keeps concurrent callers from mixing their
        /// entries in it.
        /// </summary>
        private static readonly Comparison<RepairCandidate> s_compare = Compare;
        private static readonly List<RepairCandidate> s_pool = new List<RepairCandidate>();

        public static List<int> Pick(IList<RepairCandidate> candidates, float radius, int count)
        {
            List<int> picked = new List<int>();
            Pick(candidates, radius, count, picked);
            return picked;
        }

        public static void Pick(IList<RepairCandidate> candidates, float radius, int count, List<int> picked)
        {
            picked.Clear();
            if (candidates == null || count <= 0)
            {
                return;
            }
            lock (s_pool)
            {
                s_pool.Clear();
                for (int i = 0; i < candidates.Count; i++)
                {
                    RepairCandidate candidate = candidates[i];
                    if (candidate.HealthFraction > 0f && candidate.HealthFraction < 1f && candidate.Distance <= radius)
                    {
                        s_pool.Add(candidate);
                    }
                }
                s_pool.Sort(s_compare);
                for (int i = 0; i < s_pool.Count && i < count; i++)
                {
                    picked.Add(s_pool[i].Id);
                }
                s_pool.Clear();
            }
        }

        public static bool IsDue(float elapsed, float interval)
        {
            // Intervals below one second fall back to MinInterval, and so does NaN, because the
            // comparison fails. Example: with interval 0.5, an elapsed time of 1 is already due.
            float step = interval > MinInterval ? interval : MinInterval;
            return elapsed >= step;
        }

        private static int Compare(RepairCandidate a, RepairCandidate b)
        {
            int byHealth = a.HealthFraction.CompareTo(b.HealthFraction);
            if (byHealth != 0)
            {
                return byHealth;
            }
            int byDistance = a.Distance.CompareTo(b.Distance);
            return byDistance == 0 ? a.Id.CompareTo(b.Id) : byDistance;
        }
    }
}
