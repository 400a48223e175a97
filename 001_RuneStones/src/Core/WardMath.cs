namespace RuneStones.Core
{
    /// <summary>
    /// Покрытие Оберега: точка внутри радиуса хотя бы одного камня (по горизонтали).
    /// </summary>
    public static class WardMath
    {
        /// <summary>Лежит ли точка x, z ближе радиуса к одному из камней.</summary>
        public static bool Covers(float[] xz, float radius, float x, float z)
        {
            // A radius of 0 or less, or NaN, covers nothing, and so does an empty array.
            if (!(radius > 0f))
            {
                return false;
            }
            // Stones come as x, z pairs. A trailing odd value has no pair and is ignored.
            for (int i = 0; i + 1 < xz.Length; i += 2)
            {
                float dx = x - xz[i];
                float dz = z - xz[i + 1];
                // Squared distances avoid a root. A point exactly on the radius is outside, as
                // in CalmMath.
                if (dx * dx + dz * dz < radius * radius)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
