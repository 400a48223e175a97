// Stand-in for the game's session: its version, the game itself (spawning the player,
// difficulty by players near) and the world's global keys.
using System.Collections.Generic;
using UnityEngine;

public static class Version
{
    public static int m_major = 0;
    public static int m_minor = 148;
    public static int m_patch = 7;
}

public static class StringExtensionMethods
{
    /// A hash of the text that is the same in every run and process.
    public static int GetStableHashCode(this string text)
    {
        int hash = 17;
        foreach (char c in text)
        {
            hash = unchecked(hash * 31 + c);
        }
        return hash;
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;

    public GameObject m_playerPrefab;
    public float m_difficultyScaleRange = 200f;

    private void Awake()
    {
        instance = this;
    }

    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        Player player = Instantiate(m_playerPrefab).GetComponent<Player>();
        player.transform.position = spawnPoint;
        Player.m_localPlayer = player;
        return player;
    }

    public int GetPlayerDifficulty(Vector3 pos)
    {
        var players = new List<Player>();
        Player.GetPlayersInRange(pos, m_difficultyScaleRange, players);
        return players.Count;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake()
    {
        instance = this;
    }

    public List<string> GetGlobalKeys() => new List<string>(m_globalKeys);

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);

    public void SetGlobalKey(string name) => m_globalKeys.Add(name);

    /// Sends the keys to a peer. This process is the only peer, and it already holds them.
    public void SendGlobalKeys(long peer)
    {
    }
}
