// Stand-in for the game's start, shared by the example and the tests: builds the world the
// plugins expect: the singletons, the prefabs and events, the spawned local player and the chat.
using UnityEngine;

public static class GameWorld
{
    /// The bosses by the name of their prefab, with their name token.
    private static readonly string[] s_bosses = { "eikthyr", "gdking", "bonemass", "moder", "goblinking" };

    /// The boss raids and other events.
    private static readonly string[] s_events =
    {
        "army_eikthyr", "army_theelder", "army_bonemass", "army_moder", "army_goblin",
        "wolves", "skeletons", "blobs", "foresttrolls", "surtlings"
    };

    public static void Start()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        new GameObject("ZNet").AddComponent<ZNet>();
        ZNetScene scene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
        new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        RandEventSystem events = new GameObject("RandEventSystem").AddComponent<RandEventSystem>();
        foreach (string name in s_events)
        {
            events.m_events.Add(new RandomEvent { m_name = name });
        }
        foreach (string name in s_bosses)
        {
            var boss = new GameObject(name);
            boss.transform.SetParent(prefabs.transform);
            boss.AddComponent<ZNetView>();
            boss.AddComponent<MonsterAI>();
            Character character = boss.AddComponent<Character>();
            character.m_name = "$enemy_" + name;
            character.m_boss = true;
            character.m_health = 500f;
            character.m_defeatSetGlobalKey = "defeated_" + name;
            scene.m_prefabs.Add(boss);
        }
        Game game = new GameObject("Game").AddComponent<Game>();
        game.m_playerPrefab = new GameObject("Player");
        game.m_playerPrefab.transform.SetParent(prefabs.transform);
        game.m_playerPrefab.AddComponent<ZNetView>();
        Player player = game.m_playerPrefab.AddComponent<Player>();
        player.m_name = "Player";
        player.m_playerID = 1L;
        game.SpawnPlayer(new Vector3());
        new GameObject("Chat").AddComponent<Chat>();
    }
}
