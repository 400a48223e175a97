namespace RuneStones.Core
{
    /// <summary>
    /// Яркость эффектов камня от настройки.
    /// </summary>
    public static class GlowMath
    {
        /// <summary>
        /// The GlowIntensity default in Settings.
        /// </summary>
        public const float Default = 0.15f;

        /// <summary>Значение, умноженное на яркость: 1 и больше — без изменений, 0 и меньше — ноль.</summary>
        public static float Scale(float value, float glow)
        {
            // NaN means full brightness. A value of 2 at glow 0.15 gives 0.3.
            if (float.IsNaN(glow) || glow >= 1f)
            {
                return value;
            }
            return glow <= 0f ? 0f : value * glow;
        }
    }
}
