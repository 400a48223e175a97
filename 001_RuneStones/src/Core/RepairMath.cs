namespace RuneStones.Core
{
    /// <summary>
    /// Расчёт одного шага починки части.
    /// </summary>
    public static class RepairMath
    {
        /// <summary>
        /// These constants bound the HealPercent and MaxPiecesPerTick config ranges.
        /// </summary>
        public const float DefaultHealPercent = 2f;
        public const float MinHealPercent = 0.1f;
        public const float MaxHealPercent = 100f;
        public const int DefaultMaxPieces = 20;
        public const int MaxPiecesLimit = 100;

        /// <summary>Процент в долю от 0 до 1.</summary>
        public static float Fraction(float percent)
        {
            // NaN and values of 0 or less give 0. 2 gives 0.02, and anything from 100 up gives 1.
            if (!(percent > 0f))
            {
                return 0f;
            }
            float fraction = percent / MaxHealPercent;
            return fraction < 1f ? fraction : 1f;
        }

        /// <summary>
        /// Прочность после шага: добавка — меньшая из fraction и limit доля полной прочности, не выше полной.
        /// Разрушенные, целые и части с неверной полной прочностью не меняются.
        /// </summary>
        public static float Heal(float current, float max, float fraction, float limit)
        {
            // Also covers NaN.
            if (!(max > 0f) || float.IsInfinity(max))
            {
                return current;
            }
            // Destroyed (0 or less), already full, or NaN current health is returned as is.
            if (!(current > 0f) || !(current < max))
            {
                return current;
            }
            if (!(fraction > 0f) || !(limit > 0f))
            {
                return current;
            }
            // Example: current 50, max 200, fraction 0.5, limit 0.02: the step is 0.02, so 4 is
            // added and the result is 54.
            float step = fraction < limit ? fraction : limit;
            if (step > 1f)
            {
                step = 1f;
            }
            float next = current + step * max;
            return next < max ? next : max;
        }
    }
}
