// Stand-in for how the game shows a character's level: its looks by level, and the level icons
// of the enemy HUD.
using System.Collections.Generic;
using UnityEngine;

public class LevelEffects : MonoBehaviour
{
    public class LevelSetup
    {
        public float m_scale = 1f;
        public float m_hue;
        public float m_saturation;
        public float m_value;
        public GameObject m_enableObject;
    }

    public static readonly Dictionary<string, Material> m_materials = new Dictionary<string, Material>();

    public List<LevelSetup> m_levelSetups = new List<LevelSetup>();
    public Renderer m_mainRender;
    public GameObject m_baseEnableObject;
    public Character m_character;

    private void Start()
    {
        SetupLevelVisualization(m_character.GetLevel());
    }

    /// Level 2 and up take the setup at level - 2, where there is one.
    private LevelSetup SetupOf(int level) => level > 1 && m_levelSetups.Count >= level - 1 ? m_levelSetups[level - 2] : null;

    /// The level's setup gives the scale and the object to show.
    public void SetupLevelVisualization(int level)
    {
        LevelSetup setup = SetupOf(level);
        if (setup == null)
        {
            return;
        }
        transform.localScale = new Vector3(setup.m_scale, setup.m_scale, setup.m_scale);
        if (setup.m_enableObject)
        {
            setup.m_enableObject.SetActive(true);
        }
    }

    /// The colour change of the character's level, as its ragdoll takes it.
    public void GetColorChanges(out float hue, out float saturation, out float value)
    {
        LevelSetup setup = SetupOf(m_character.GetLevel()) ?? new LevelSetup();
        hue = setup.m_hue;
        saturation = setup.m_saturation;
        value = setup.m_value;
    }
}

public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public Transform m_level2;
        public Transform m_level3;
    }

    public static EnemyHud instance;

    public readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        UpdateHuds(Player.m_localPlayer, Time.deltaTime);
    }

    /// Gives each other character a HUD and shows the icon of its level, 2 or 3.
    public void UpdateHuds(Player player, float dt)
    {
        foreach (Character character in Character.s_characters.FindAll(c => c != player && !m_huds.ContainsKey(c)))
        {
            m_huds[character] = new HudData { m_character = character, m_level2 = new GameObject("level_2").transform, m_level3 = new GameObject("level_3").transform };
        }
        foreach (HudData hud in m_huds.Values)
        {
            hud.m_level2.gameObject.SetActive(hud.m_character.GetLevel() == 2);
            hud.m_level3.gameObject.SetActive(hud.m_character.GetLevel() == 3);
        }
    }
}
