// Stand-in for the game's building pieces: the piece with its recipe and comfort, the piece
// tables, stations, items, wear, and the parts that a ward stone, a fire and a demister carry.
using System.Collections.Generic;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();

    string GetHoverName();
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc
    }

    public enum ComfortGroup
    {
        None
    }

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    /// The placed pieces that give comfort.
    private static readonly HashSet<Piece> s_allComfortPieces = new HashSet<Piece>();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_primaryTarget;
    public bool m_randomTarget = true;
    public int m_comfort;
    public ComfortGroup m_comfortGroup;
    public GameObject m_comfortObject;
}

/// The pieces that a tool can build.
public class PieceTable : MonoBehaviour
{
    public readonly List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
}

public class PrivateArea : MonoBehaviour
{
}

public class EffectArea : MonoBehaviour
{
    public enum Type
    {
        Heat = 1
    }

    public Type m_type;
}

public class Demister : MonoBehaviour
{
}

public static class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
}

/// A built piece's health, kept in its ZDO; a ZDO without it counts as full health.
public class WearNTear : MonoBehaviour
{
    private static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public float m_health = 100f;
    private ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register<float>("RPC_HealthChanged", RPC_HealthChanged);
        s_allInstances.Add(this);
    }

    /// Every peer shows the piece's new wear; the stand-in draws nothing.
    private void RPC_HealthChanged(long sender, float health)
    {
    }

    private void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    public static List<WearNTear> GetAllInstances() => s_allInstances;

    public float GetHealthPercentage() => m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health;
}
