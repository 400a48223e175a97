// Stand-in for the game's start, shared by the example and the tests: builds the world the
// plugins expect, with the local player.
using UnityEngine;

public static class GameWorld
{
    public static void Start()
    {
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
    }
}
