// Stand-in for the game's start, shared by the example and the tests: builds the world the
// plugins expect, with the local player and the chat.
using UnityEngine;

public static class GameWorld
{
    public static void Start()
    {
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.m_name = "Player";
        Player.m_localPlayer.m_playerID = 1L;
        new GameObject("Chat").AddComponent<Chat>();
    }
}
