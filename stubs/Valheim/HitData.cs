// Stand-in for the game's hit data: the damage of a hit by type.
public class HitData
{
    public struct DamageTypes
    {
        public float m_fire;
    }
}
