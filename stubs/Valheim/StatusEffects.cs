// Stand-in for the game's status effects: the base with its time to live, burning and poison.
public class StatusEffect
{
    public float m_ttl;
    public float m_time;
    public Character m_character;

    public void ResetTime() => m_time = 0f;
}

public class SE_Burning : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_totalDamage;
    public HitData.DamageTypes m_damage;

    public void AddFireDamage(float damage) => m_totalDamage += damage;
}

public class SE_Poison : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_damageLeft;
    public float m_damagePerHit;
    public float m_baseTTL = 2f;
    public float m_TTLPerDamagePlayer = 5f;
    public float m_TTLPerDamage = 1f;
    public float m_TTLPower = 0.5f;

    public void AddDamage(float damage) => m_damageLeft += damage;
}
