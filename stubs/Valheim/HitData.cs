// Stand-in for the game's hit data: who hit, and the damage of a hit by type.
public class HitData
{
    public enum DamageModifier
    {
        Normal
    }

    public struct DamageTypes
    {
        public float m_damage;
        public float m_fire;
    }

    public DamageTypes m_damage;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;

    public float GetTotalDamage() => m_damage.m_damage + m_damage.m_fire;

    public void ApplyModifier(float multiplier)
    {
        m_damage.m_damage *= multiplier;
        m_damage.m_fire *= multiplier;
    }
}
