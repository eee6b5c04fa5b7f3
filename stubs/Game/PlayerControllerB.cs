// Stand-in for the game's player (Lethal Company's GameNetcodeStuff.PlayerControllerB): one
// player's body and its state, with only the members this mod reads. All are plain fields, as in
// the game; the host (the start, or a test) sets them.
using UnityEngine;

namespace GameNetcodeStuff;

public class PlayerControllerB : Unity.Netcode.NetworkBehaviour
{
    /// <summary>The player's place in StartOfRound.allPlayerScripts (0 for the host).</summary>
    public ulong playerClientId;
    /// <summary>The network client id of whoever controls this body.</summary>
    public ulong actualClientId;
    public string playerUsername = "Player";

    public bool isPlayerControlled;
    public bool isPlayerDead;
    public bool isClimbingLadder;
    public bool isTypingChat;
    public bool inTerminalMenu;

    /// <summary>The first-person camera of this player.</summary>
    public Camera gameplayCamera;
    /// <summary>The source the player's held items sound through (its mixer group is the item group).</summary>
    public AudioSource itemAudio;

    public StartOfRound playersManager;
    /// <summary>The item in the player's hands, as the server knows it; null when empty-handed.</summary>
    public GrabbableObject currentlyHeldObjectServer;
}
