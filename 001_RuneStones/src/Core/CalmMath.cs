/*
 * Computes the factor applied to wave height at a given distance from a Calm stone. Inside the
 * inner radius it returns the calm level set by strength, across the edge band it blends back to 1
 * with a smoothstep, and outside the radius or for a non-positive or NaN radius it returns 1.
 * FactorSqr takes a squared distance and skips the square root for points outside. Combine merges
 * the factors of several stones by taking the smaller.
 */
using System;

namespace RuneStones.Core
{
    /// <summary>
    /// Множитель высоты волны у камня Штиля: внутри радиуса — 1 - Strength, в переходной полосе плавно растёт до 1.
    /// </summary>
    public static class CalmMath
    {
        public static float Factor(float distance, float radius, float edge, float strength)
        {
            if (!(radius > 0f) || float.IsNaN(distance))
            {
                return 1f;
            }
            float calm = 1f - Clamp01(strength);
            if (distance >= radius)
            {
                return 1f;
            }
            // The edge width is clamped to the range 0 to radius. Example: radius 30 and edge 10
            // give inner 20, and distance 25 gives t 0.5 and smooth 0.5, so with strength 1 the
            // factor is 0.5.
            float edgeWidth = float.IsNaN(edge) || edge < 0f ? 0f : Math.Min(edge, radius);
            float inner = radius - edgeWidth;
            if (distance <= inner || edgeWidth <= 0f)
            {
                return calm;
            }
            float t = (distance - inner) / edgeWidth;
            float smooth = t * t * (3f - 2f * t);
            return calm + (1f - calm) * smooth;
        }

        public static float FactorSqr(float distanceSqr, float radius, float edge, float strength)
        {
            if (!(radius > 0f) || float.IsNaN(distanceSqr) || distanceSqr >= radius * radius)
            {
                return 1f;
            }
            return Factor((float)Math.Sqrt(Math.Max(0f, distanceSqr)), radius, edge, strength);
        }

        /// <summary>Из двух множителей берётся меньший.</summary>
        public static float Combine(float a, float b)
        {
            return a < b ? a : b;
        }

        private static float Clamp01(float value)
        {
            if (float.IsNaN(value) || value <= 0f)
            {
                return 0f;
            }
            return value >= 1f ? 1f : value;
        }
    }
}
