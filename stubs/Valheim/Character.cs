// Stand-in for the game's characters: any character, and the player.
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name = "";

    public virtual bool IsPlayer() => false;
}

public class Player : Character
{
    public static Player m_localPlayer;

    public long m_playerID;

    public long GetPlayerID() => m_playerID;

    public override bool IsPlayer() => true;
}
