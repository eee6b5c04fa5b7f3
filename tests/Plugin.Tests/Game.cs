using System;
using GameNetcodeStuff;
using RE4Company;
using Unity.Netcode;
using UnityEngine;

namespace RE5Arsenal.Tests;

/// <summary>The stand-in game, set up and driven as the game would: a round with the local player
/// (client 0, with a camera) and a partner (client 1) a metre to the right, a host session, the
/// local player's controller and the host's director.</summary>
static class Game
{
    public static PlayerControllerB Me, Partner;

    /// <summary>A fresh round: new session, controller, director and players, and no enemies, walls
    /// or shots left from another; the plugin started.</summary>
    public static Session Round(int character = 0)
    {
        Start.Plugin();
        foreach (var left in UnityEngine.Object.FindObjectsOfType<Collider>()) UnityEngine.Object.Destroy(left.gameObject);
        foreach (var left in UnityEngine.Object.FindObjectsOfType<EnemyAI>()) UnityEngine.Object.Destroy(left.gameObject);
        ArsenalCombat.Clear();
        if (StartOfRound.Instance != null) UnityEngine.Object.Destroy(StartOfRound.Instance.gameObject);
        if (Me != null) UnityEngine.Object.Destroy(Me.gameObject);
        if (Partner != null) UnityEngine.Object.Destroy(Partner.gameObject);
        var round = new GameObject("round").AddComponent<StartOfRound>();
        StartOfRound.Instance = round;
        Me = Player(0, Vector3.zero);
        Partner = Player(1, Vector3.right);
        var camera = new GameObject("camera").AddComponent<Camera>();
        camera.transform.SetParent(Me.transform, false);
        camera.transform.localPosition = Vector3.up * 1.6f;
        Me.gameplayCamera = camera;
        round.allPlayerScripts = [Me, Partner];
        round.localPlayerController = Me;
        PlayableCharacters.Choose(0, character);
        Controller.Player = Me;
        Controller.Instance = new Controller();
        Director.Instance = new Director();
        Presentation.Clear();
        var session = Session.Start(0);
        HostLoop.Frame();
        return session;
    }

    static PlayerControllerB Player(ulong client, Vector3 at)
    {
        var player = new GameObject("player " + client).AddComponent<PlayerControllerB>();
        player.actualClientId = player.playerClientId = client;
        player.playerUsername = "Player " + client;
        player.isPlayerControlled = true;
        player.transform.position = at;
        return player;
    }

    /// <summary>A weapon's index by name.</summary>
    public static int Gun(string name) => Array.FindIndex(WeaponSpec.All, w => w.Name == name);

    /// <summary>Puts a weapon, loaded, into a player's case and has the player equip it.</summary>
    public static Loadout Arm(string name, ulong client = 0)
    {
        var session = Session.Instance;
        if (!session.Players.TryGetValue(client, out var state)) session.Players[client] = state = new Loadout();
        int weapon = Gun(name);
        state.Grow();
        if (!state.Owns(weapon)) state.Add(name, 1);
        state.Loaded[weapon] = state.Capacity(weapon);
        session.Process(client, new Packet { Op = "equip", Client = client, Index = weapon });
        if (client == session.Local) { Controller.Instance.State = state; Controller.Instance.Armed = true; }
        return state;
    }

    /// <summary>An enemy standing at a point, hit by shots and blasts through its collider, on the
    /// game's "Enemies" layer (19), which is no wall to shots and sights.</summary>
    public static EnemyAI Enemy(Vector3 at)
    {
        var body = new GameObject("enemy") { layer = 19 };
        body.transform.position = at;
        body.AddComponent<NetworkObject>();
        var box = body.AddComponent<BoxCollider>();
        box.size = new Vector3(0.6f, 1.8f, 0.6f);
        box.center = Vector3.up * 0.9f;
        return body.AddComponent<EnemyAI>();
    }
}
