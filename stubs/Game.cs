// Stand-in for the game's own types that src/ reads, which cannot be had here: plain behaviours
// holding those fields, filled by whoever lays out the level (the example, the tests).
using System.Collections.Generic;
using UnityEngine;

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public List<PlayerAvatar> PlayerList = new List<PlayerAvatar>();

    private void Awake()
    {
        instance = this;
    }
}

public class PlayerAvatar : MonoBehaviour
{
    public string playerName;
    public Camera localCamera;
}

public class PlayerDeathHead : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
}

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;
}

public static class SemiFunc
{
    public static string PlayerGetName(PlayerAvatar player) => player.playerName;
}
