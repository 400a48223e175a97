namespace RuneStones.Core
{
    /// <summary>
    /// Глубины четырёх углов плитки воды под камнями Штиля.
    /// </summary>
    public static class CalmDepth
    {
        /// <summary>
        /// Corners are numbered 0 to 3, and every array passed here must hold at least four values.
        /// </summary>
        public const int Corners = 4;

        /// <summary>Признак того, что у углов нет одной общей глубины.</summary>
        public const float NoSingleDepth = -1f;

        /// <summary>Знак угла по X: 1 для углов 1 и 2, иначе -1.</summary>
        public static int SignX(int corner) { return corner == 1 || corner == 2 ? 1 : -1; }
        /// <summary>Знак угла по Z: 1 для углов 0 и 1, иначе -1.</summary>
        public static int SignZ(int corner) { return corner == 0 || corner == 1 ? 1 : -1; }

        /// <summary>Плитку гасим только при наличии карты высот и без заданной глубины.</summary>
        public static bool Tracks(bool hasHeightmap, float forceDepth)
        {
            // A negative forceDepth means no depth is forced. With a heightmap, -1 is tracked but
            // 0 is not.
            return hasHeightmap && forceDepth < 0f;
        }

        /// <summary>Умножает глубину каждого угла на его множитель: 1 и больше — без изменений, 0 и меньше — ноль.</summary>
        public static void Apply(float[] original, float[] factors, float[] target)
        {
            for (int i = 0; i < Corners; i++)
            {
                float factor = factors[i];
                // NaN counts as no change. A depth of 10 with factor 0.25 becomes 2.5.
                if (float.IsNaN(factor) || factor >= 1f)
                {
                    target[i] = original[i];
                }
                else if (factor <= 0f)
                {
                    target[i] = 0f;
                }
                else
                {
                    target[i] = original[i] * factor;
                }
            }
        }

        public static bool IsIdentity(float[] factors)
        {
            for (int i = 0; i < Corners; i++)
            {
                // A NaN factor fails this test and so counts as no change, which matches Apply.
                if (factors[i] < 1f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Общая глубина всех четырёх углов или <see cref="NoSingleDepth"/>, если они различаются.
        /// </summary>
        public static float OneDepth(float[] depths)
        {
            // Equals treats NaN as equal to NaN, unlike ==. The three checks together mean all
            // four corners match.
            return depths[0].Equals(depths[2]) && depths[1].Equals(depths[3]) && depths[0].Equals(depths[1]) ? depths[0] : NoSingleDepth;
        }
    }
}
