// Stand-in for the game's characters (any character, and the player) and their AI.
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public bool m_boss;
    public string m_defeatSetGlobalKey = "";
    public float m_health = 10f;
    public float m_speed = 10f;
    public float m_runSpeed = 20f;
    public float m_turnSpeed;
    public float m_runTurnSpeed;
    public float m_flySlowSpeed;
    public float m_flyFastSpeed;
    public float m_flyTurnSpeed;
    public ZNetView m_nview;
    public BaseAI m_baseAI;
    private int m_level = 1;
    private float m_maxHealth;
    private float m_currentHealth;

    public void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>();
        m_baseAI = GetComponent<BaseAI>();
        SetupMaxHealth();
    }

    public void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public void RPC_Damage(long sender, HitData hit)
    {
        // The whole hit comes off health here, while the game's RPC_Damage first checks ownership
        // and weighs the hit against the character's damage modifiers.
        ApplyDamage(hit, true, true);
    }

    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        // The text and effect flags and the modifier are ignored here, while the game uses them to
        // show damage numbers and hit effects.
        m_currentHealth -= hit.GetTotalDamage();
        if (m_currentHealth <= 0f)
        {
            OnDeath();
        }
    }

    public void OnDeath()
    {
        if (!string.IsNullOrEmpty(m_defeatSetGlobalKey))
        {
            ZoneSystem.instance.SetGlobalKey(m_defeatSetGlobalKey);
        }
        Destroy(gameObject);
    }

    public void SetupMaxHealth() => SetMaxHealth(m_health);

    /// A character whose max health is set has full health.
    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        m_currentHealth = health;
    }

    public float GetMaxHealth() => m_maxHealth;

    public float GetHealth() => m_currentHealth;

    public bool IsBoss() => m_boss;

    public virtual bool IsPlayer() => false;

    public int GetLevel() => m_level;

    public void SetLevel(int level) => m_level = level;

    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
}

public class Player : Character
{
    public static Player m_localPlayer;

    public long m_playerID;

    public static void GetPlayersInRange(Vector3 point, float range, List<Player> players)
    {
        players.AddRange(s_characters.FindAll(c => c is Player && Vector3.Distance(c.transform.position, point) < range).ConvertAll(c => (Player)c));
    }

    public long GetPlayerID() => m_playerID;

    public override bool IsPlayer() => true;
}

public class BaseAI : MonoBehaviour
{
    private static readonly List<BaseAI> s_instances = new List<BaseAI>();

    public float m_hearRange = 50f;
    public bool m_eventCreature;

    public void Awake()
    {
        s_instances.Add(this);
    }

    public void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public static List<BaseAI> GetAllInstances() => new List<BaseAI>(s_instances);

    public bool IsEventCreature() => m_eventCreature;
}

public class MonsterAI : BaseAI
{
    public float m_minAttackInterval = 2f;
    public bool m_fleeIfHurtWhenTargetCantBeReached = true;
    public bool m_alerted;

    public void Start()
    {
    }

    private void Update()
    {
        UpdateAI(Time.deltaTime);
    }

    /// A monster is alerted while a player is within its hearing.
    public void UpdateAI(float dt)
    {
        var players = new List<Player>();
        Player.GetPlayersInRange(transform.position, m_hearRange, players);
        m_alerted = players.Count > 0;
    }

    public void Alert()
    {
        m_alerted = true;
    }
}
