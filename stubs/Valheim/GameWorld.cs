// Stand-in for the game's start, shared by the example and the tests: builds the world the
// plugins expect: the singletons, the prefabs and raids, the spawned local player and the chat.
using UnityEngine;

public static class GameWorld
{
    /// The bosses: prefab, name token, key set at their defeat.
    private static readonly string[][] s_bosses =
    {
        new[] { "Eikthyr", "$enemy_eikthyr", "defeated_eikthyr" },
        new[] { "gd_king", "$enemy_gdking", "defeated_gdking" },
        new[] { "Bonemass", "$enemy_bonemass", "defeated_bonemass" },
        new[] { "Dragon", "$enemy_moder", "defeated_dragon" },
        new[] { "GoblinKing", "$enemy_goblinking", "defeated_goblinking" }
    };

    /// The raids: name, the mob it spawns, the key it needs.
    private static readonly string[][] s_raids =
    {
        new[] { "army_eikthyr", "Boar", "defeated_eikthyr" },
        new[] { "foresttrolls", "Troll", "defeated_eikthyr" },
        new[] { "army_theelder", "Greydwarf", "defeated_gdking" },
        new[] { "skeletons", "Skeleton", "defeated_gdking" },
        new[] { "army_bonemass", "Draugr", "defeated_bonemass" },
        new[] { "blobs", "Blob", "defeated_bonemass" },
        new[] { "army_moder", "Drake", "defeated_dragon" },
        new[] { "wolves", "Wolf", "defeated_dragon" },
        new[] { "army_goblin", "Goblin", "defeated_goblinking" },
        new[] { "surtlings", "Surtling", "defeated_goblinking" }
    };

    /// The stations, and the items of the rune stones' default recipes.
    private static readonly string[] s_stations = { "piece_workbench", "piece_stonecutter", "forge" };
    private static readonly string[] s_items =
    {
        "Stone", "Iron", "ElderBark", "SurtlingCore", "Chitin", "SerpentScale", "Silver", "Coal", "Resin",
        "BlackMarble", "Wisp", "Eitr", "YggdrasilWood", "FineWood", "AmberPearl", "Ruby", "BlackMetal", "Needle", "Crystal"
    };

    private static GameObject s_prefabs;
    private static ZNetScene s_scene;

    public static void Start()
    {
        ZRoutedRpc.instance = new ZRoutedRpc();
        Localization.instance = new Localization();
        Localization.instance.SetupLanguage("English");
        new GameObject("ZNet").AddComponent<ZNet>();
        // The scene holds the game's prefabs before it wakes.
        var sceneObject = new GameObject("ZNetScene");
        sceneObject.SetActive(false);
        s_scene = sceneObject.AddComponent<ZNetScene>();
        new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        RandEventSystem events = new GameObject("RandEventSystem").AddComponent<RandEventSystem>();
        new GameObject("SpawnSystem").AddComponent<SpawnSystem>();
        new GameObject("Minimap").AddComponent<Minimap>();
        new GameObject("EnemyHud").AddComponent<EnemyHud>();
        foreach (string mob in new[] { "Ghost", "Wraith", "Deathsquito" })
        {
            AddMob(mob);
        }
        foreach (string[] raid in s_raids)
        {
            // Each raid here spawns one kind of mob with a fixed m_maxSpawned of 3, and needs only
            // one global key. In the game, raids set their own counts, and several of them spawn
            // more than one kind of mob.
            var spawn = new SpawnSystem.SpawnData { m_name = raid[1], m_prefab = AddMob(raid[1]).gameObject, m_maxSpawned = 3 };
            events.m_events.Add(new RandomEvent { m_name = raid[0], m_requiredGlobalKeys = { raid[2] }, m_spawn = { spawn } });
        }
        foreach (string[] boss in s_bosses)
        {
            Character character = AddMob(boss[0]);
            character.m_name = boss[1];
            character.m_boss = true;
            // Every boss gets the same 500 health here. In the game, each boss has its own health,
            // and it rises with each later boss.
            character.m_health = 500f;
            character.m_defeatSetGlobalKey = boss[2];
        }
        foreach (string station in s_stations)
        {
            AddPrefab(station).AddComponent<CraftingStation>();
        }
        foreach (string item in s_items)
        {
            AddPrefab(item).AddComponent<ItemDrop>();
        }
        AddPrefab("Hammer").AddComponent<PieceTable>();
        AddGuardStone();
        GameObject demister = AddPrefab("dverger_demister");
        GameObject field = Child(Child(demister, "_enabled"), "Particle System Force Field");
        field.AddComponent<Demister>();
        field.AddComponent<ParticleSystemForceField>();
        sceneObject.SetActive(true);
        Game game = new GameObject("Game").AddComponent<Game>();
        game.m_playerPrefab = AddPrefab("Player");
        game.m_playerPrefab.AddComponent<ZNetView>();
        Player player = game.m_playerPrefab.AddComponent<Player>();
        player.m_name = "Player";
        player.m_playerID = 1L;
        game.SpawnPlayer(new Vector3());
        new GameObject("Chat").AddComponent<Chat>();
    }

    /// The ward stone: a piece with its area, markers, glowing model and light effect.
    private static void AddGuardStone()
    {
        GameObject stone = AddPrefab("guard_stone");
        stone.AddComponent<ZNetView>();
        stone.AddComponent<Piece>().m_name = "$piece_guardstone";
        stone.AddComponent<WearNTear>();
        stone.AddComponent<PrivateArea>();
        Child(stone, "AreaMarker");
        Child(stone, "GuidePoint");
        Child(stone, "PlayerBase");
        var glow = new Material(Shader.Find("Standard")) { name = "guardstone_Glow" };
        glow.SetColor("_Color", Color.white);
        Child(stone, "new").AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "stone" }, glow };
        GameObject way = Child(stone, "WayEffect");
        way.SetActive(false);
        way.AddComponent<ParticleSystem>();
        way.AddComponent<Light>();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// A monster prefab in the scene, named as its prefab; only its copies wake. Its visual
    /// shows its level: a base object, and at levels 2 and 3 a star, a larger scale and a colour.
    public static Character AddMob(string name)
    {
        GameObject prefab = AddPrefab(name);
        prefab.AddComponent<ZNetView>();
        prefab.AddComponent<MonsterAI>();
        Character character = prefab.AddComponent<Character>();
        character.m_name = name;
        GameObject visual = Child(prefab, "Visual");
        LevelEffects effects = visual.AddComponent<LevelEffects>();
        effects.m_character = character;
        effects.m_mainRender = visual.AddComponent<MeshRenderer>();
        effects.m_mainRender.sharedMaterials = new[] { new Material(Shader.Find("Custom/Creature")) { name = name } };
        effects.m_baseEnableObject = Child(visual, "Base");
        for (int level = 2; level <= 3; level++)
        {
            GameObject star = Child(visual, "Level" + level);
            star.SetActive(false);
            float step = (level - 1) * 0.1f;
            effects.m_levelSetups.Add(new LevelEffects.LevelSetup { m_scale = 1f + step, m_hue = -step, m_saturation = step, m_value = step, m_enableObject = star });
        }
        return character;
    }

    private static GameObject AddPrefab(string name)
    {
        if (!s_prefabs)
        {
            s_prefabs = new GameObject("Prefabs");
            s_prefabs.SetActive(false);
        }
        var prefab = new GameObject(name);
        prefab.transform.SetParent(s_prefabs.transform);
        s_scene.m_prefabs.Add(prefab);
        return prefab;
    }
}
