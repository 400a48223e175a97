// Stand-in for the game's characters: any character, and the player.
using UnityEngine;

public class Character : MonoBehaviour
{
    public virtual bool IsPlayer() => false;
}

public class Player : Character
{
    public static Player m_localPlayer;

    public override bool IsPlayer() => true;
}
