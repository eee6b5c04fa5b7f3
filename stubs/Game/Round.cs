// Stand-in for the game's round and session managers (Lethal Company's StartOfRound,
// GameNetworkManager and HUDManager), and the level and item lists they hold, with only the members
// this mod uses. Each manager makes itself Instance when it wakes (as the game's do), and the host
// may also set Instance directly. HUDManager.DisplayTip prints the tip and keeps it in Tips.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

/// <summary>The round: the ship, its players, and the game's item list.</summary>
public class StartOfRound : Unity.Netcode.NetworkBehaviour
{
    public static StartOfRound Instance { get; set; }

    /// <summary>Every player slot of the lobby, connected or not; empty slots may be null.</summary>
    public PlayerControllerB[] allPlayerScripts = Array.Empty<PlayerControllerB>();
    public PlayerControllerB localPlayerController;
    /// <summary>True while the ship is in orbit between moons.</summary>
    public bool inShipPhase = true;
    public AllItemsList allItemsList;
    public SelectableLevel currentLevel;

    void Awake() => Instance = this;
    public override void OnDestroy() { if (Instance == this) Instance = null; }
}

/// <summary>The game's network session: which player is the local one.</summary>
public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; set; }

    public PlayerControllerB localPlayerController;

    void Awake() => Instance = this;
    void OnDestroy() { if (Instance == this) Instance = null; }
}

/// <summary>The game's HUD; here only its tip pop-up.</summary>
public class HUDManager : Unity.Netcode.NetworkBehaviour
{
    public static HUDManager Instance { get; set; }

    /// <summary>Every tip shown, in order.</summary>
    public readonly List<(string Header, string Body, bool Warning)> Tips = new();

    /// <summary>The prefs keys of once-only tips already shown (the game keeps them in its save file).</summary>
    public static readonly HashSet<string> SavedTips = new();

    void Awake() => Instance = this;
    public override void OnDestroy() { if (Instance == this) Instance = null; }

    /// <summary>
    /// Shows a tip: a header and a body, in the warning colours when isWarning. With useSave the tip
    /// is shown only the first time its prefsKey is seen.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        if (useSave && !SavedTips.Add(prefsKey ?? "")) return;
        Tips.Add((headerText, bodyText, isWarning));
        Console.WriteLine($"[HUD tip{(isWarning ? ", warning" : "")}] {headerText}: {bodyText}");
    }
}

/// <summary>One moon: the scene it loads.</summary>
public class SelectableLevel : ScriptableObject
{
    public string PlanetName = "";
    public string sceneName = "";
    public int levelID;
}

/// <summary>The game's list of every item kind.</summary>
public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new();
}
