// Stand-in for RE4Gameplay's own BepInEx plugin class (RE4Company.Plugin, GUID re4company.overhaul,
// version 0.35.1): whether it started (its Awake ran), where its assets lie, and the work it runs
// each frame (its Update).
using System.IO;
using BepInEx;
using UnityEngine;

namespace RE4Company;

[BepInPlugin(Guid, "RE4Gameplay", Version)]
public partial class Plugin : BaseUnityPlugin
{
    public const string Guid = "re4company.overhaul";
    public const string Version = "0.35.1";

    static string assetPath;

    /// <summary>Whether RE4Gameplay started; add-ons do nothing when it did not.</summary>
    public static bool Active { get; set; }

    /// <summary>The running plugin component, once the host has made one.</summary>
    public static Plugin Instance { get; private set; }

    /// <summary>RE4Gameplay's asset folder (models, motions, sounds, weapon_hands.json).</summary>
    public static string AssetPath
    {
        get => assetPath ??= Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location) ?? "", "RE4Gameplay");
        set
        {
            var old = AssetPath;
            assetPath = value;
            // Stock rows name their files under the asset folder; they follow it when it moves.
            if (old != value) AddonCatalogs.Moved(old, value);
        }
    }

    void Awake()
    {
        Instance = this;
        Active = true;
        AddonCatalogs.Rebuild();
        Logger.LogInfo("RE4Gameplay " + Version + " (stand-in) started.");
    }

    /// <summary>Each frame: actions and shots move on, the local player's first-person body and the
    /// other players' bodies are posed, and the scope follows the aim.</summary>
    void Update()
    {
        Presentation.Tick(Time.deltaTime);
        ArsenalCombat.Tick();
        var camera = Controller.Player?.gameplayCamera;
        if (camera != null) FirstPersonViewModel.Tick(Controller.Instance, camera);
        PlayerBodies.Tick();
        ScopeView.Tick();
    }
}
