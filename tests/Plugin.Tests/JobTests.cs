/*
 * Tests the plugin's jobs once its start has joined them to RE4Gameplay. The jobs covered are:
 * unpacking a bundle laid beside the plugin, the models and pictures RE5 items borrow, Chris's
 * case slots, partner requests, the Flamethrower's burn and charge, the worn fuel tanks, the
 * support hand while jumping, and the mended launcher motions. Beside.Lay prepares the run before
 * anything starts. Each test's constructor starts the plugin; tests then advance time with
 * HostLoop.Frame or RunFor. Results are read from the session's players,
 * Controller.Instance.Toasts, DamageScale.Hits and scene objects.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RE4Company;
using RE5Arsenal.Re5;
using ResidentEvil.API;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The plugin's jobs as its start joins them to RE4Gameplay, seen in the stand-in game</summary>
public class JobTests
{
    static PlayableCharacter Chris => Array.Find(PlayableCharacters.All, c => c.Name == "Chris");

    // A cache converted on another machine, packed with the plugin's own Bundle.Pack and laid beside
    // the plugin: Chris's body with its manifest, the Flamethrower's model, case model, tanks, icon
    // and shot. Nested, so Start runs this Lay after every top-level class's: the run's cache must not hold
    // the bundle's stamp yet, or the start would take it as unpacked already. RE4Gameplay's catalogue
    // has no model, and so no picture, for the Killer7, the L. Hawk's template.
    static class Beside
    {
        /// <summary>
        /// The cache is built in an "elsewhere" folder, not in the run's own cache, so the only way
        /// its files reach the run is through the packed bundle.
        /// </summary>
        static void Lay(string run)
        {
            string packed = Converted.Cache(Path.Combine(run, "elsewhere")), plugins = Path.Combine(run, "plugins");
            Directory.CreateDirectory(plugins);
            // Converted.Gun for id 21 at size 8x2 yields a model path without its extension;
            // Chris's body and the tanks are copies of that one model.
            var model = Converted.Gun(packed, "21", "8x2", Converted.Model(1, 0)).Model;
            foreach (var file in new[] { "chris", "wp21_tanks" })
                File.Copy(model + ".r4m", Path.Combine(packed, "models", file + ".r4m"));
            // The manifest holds the elsewhere cache's texture path; once unpacked, it must name
            // the run's cache instead.
            File.WriteAllText(Path.Combine(packed, "models", "chris.json"), Manifest(packed));
            Bundle.Pack(packed, Path.Combine(plugins, Bundle.FileName));
            // The plugin's GUID, read from its BepInPlugin attribute, is mapped to a location
            // inside the plugins folder where the bundle was written.
            Chainloader.PluginInfos[BepInPlugin.FromType(typeof(Plugin)).GUID] = new PluginInfo { Location = Path.Combine(plugins, "RE5Gameplay.dll") };
            File.Delete(Path.Combine(run, "cache", "RE5Gameplay", "stamp.txt"));

            // Get is called first so the catalogue's private items dictionary is filled before
            // Killer7 is taken out of it.
            ItemCatalog.Get("Handgun");
            ((IDictionary)typeof(ItemCatalog).GetField("items", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove("Killer7");
        }
    }

    // The converter's model manifest, naming a texture in a cache
    static string Manifest(string cache) =>
        $"{{\"textures\": [\"{Path.Combine(cache, "textures", "pl0000_bm").Replace(@"\", @"\\")}\"], \"source\": \"RE5 local installation\"}}";

    /// <summary>
    /// Every round box from Guns.Rounds, plus the RPG rockets box.
    /// </summary>
    static readonly string[] Boxes = [.. Guns.Rounds.Select(r => r.Name), "RPG rockets"];

    public JobTests() => Start.Plugin();

    [Fact]
    public void ACachePackedElsewhereAndLaidBesideThePluginIsUnpackedWithItsPathsMovedAndChrisRegisters()
    {
        Assert.Contains("RE5 models and sounds unpacked from RE5Gameplay.assets.", Start.Log);
        // The unpacked manifest matches one built for Start.Cache, with backslashes doubled as
        // JSON needs; this is the proof that paths were moved.
        Assert.Equal(Manifest(Start.Cache), File.ReadAllText(Path.Combine(Start.Cache, "models", "chris.json")));
        Assert.Contains(GameApi.Characters, c => c.Name == "Chris");
    }

    [Fact]
    public void Re5GunsAndRoundBoxesTakeTheirTemplatesItemModelsTheHandgunsWhenTheTemplateHasNone()
    {
        string World(string kind) => ItemCatalog.Get(kind).world;

        // The H&K P8 shares the Punisher's world model. The L. Hawk, whose Killer7 template lost
        // its entry, falls back to the Handgun's. The Flamethrower has its own model and case
        // model, and every box shares the Mine darts'.
        Assert.Equal(World("Punisher"), World("H&K P8"));
        Assert.Equal(World("Handgun"), World("L. Hawk"));
        Assert.Equal(Path.Combine(Start.Cache, "models", "wp21"), World("Flamethrower"));
        Assert.Equal(Path.Combine(Start.Cache, "models", "wp21_case"), ItemCatalog.Get("Flamethrower").inventory);
        Assert.All(Boxes, box => Assert.Equal(World("Mine darts"), World(box)));
    }

    [Fact]
    public void Re5GunsAndRoundBoxesTakeTheirTemplatesCasePicturesNoneWhenTheTemplateHasNone()
    {
        Assert.Equal(UiArt.Item("Handgun"), UiArt.Item("SIG P226"));
        // Unlike the world model, a missing template picture has no Handgun fallback: the L. Hawk
        // gets null.
        Assert.Null(UiArt.Item("L. Hawk"));
        // The icon name joins the id and the size string given to Converted.Gun in Lay.
        Assert.Equal(Path.Combine(Start.Cache, "icons", "wp21_8x2"), UiArt.Item("Flamethrower"));
        Assert.All(Boxes, box => Assert.Equal(UiArt.Item("Mine darts"), UiArt.Item(box)));
    }

    [Fact]
    public void ChrissCaseTurnsIntoSlotsInOrderKeepingTheTenthAsideTillOneFreesAndLeonsHoldsThemAgain()
    {
        var session = Game.Round(Chris.Kind);
        Session.Request("hello");
        var mine = session.Players[0];
        // The new case's M92F, then nine kinds of ammunition
        string[] kinds = ["M92F", "Handgun ammo", "Shotgun shells", "TMP ammo", "Rifle ammo", "Magnum ammo", "Rockets", "Mine darts", "Arrows", "Explosive rounds"];
        // Nine ammunition kinds, one of each, are added to the M92F the new case already holds,
        // making ten items.
        foreach (var kind in kinds[1..])
            mine.Add(kind, 1);
        // Items are read row by row, then by column, so the slot order can be compared.
        string[] Held() => mine.Items.OrderBy(i => i.Y).ThenBy(i => i.X).Select(i => i.Kind).ToArray();

        HostLoop.RunFor(0.6f);
        // Only nine fit, each in a 1x1 cell; the tenth, Explosive rounds, is kept out.
        Assert.Equal(kinds[..9], Held());
        Assert.All(mine.Items, i => Assert.Equal((1, 1), i.Size));

        // Taking the one box of Arrows frees a slot, and the kept-aside Explosive rounds move into
        // it.
        mine.Take(kinds[8], 1);
        HostLoop.RunFor(0.6f);
        string[] kept = [.. kinds[..8], kinds[9]];
        Assert.Equal(kept, Held());

        // Switching player 0 to character 0 keeps the same order, but every item takes back its
        // ItemNames.CellSize size.
        PlayableCharacters.Choose(0, 0);
        HostLoop.RunFor(0.6f);
        Assert.Equal(kept, Held());
        Assert.All(mine.Items, i => Assert.Equal(ItemNames.CellSize(i.Kind), i.Size));
    }

    [Fact]
    public void APartnerNearbyIsGivenWhatTheyAskForButAnAskFromAfarIsRefused()
    {
        var session = Game.Round();
        Session.Request("hello");
        // Client 1's hello carries Guns.Marker after a newline.
        session.Process(1, new Packet { Op = "hello", Client = 1, Text = "\n" + Guns.Marker });
        var mine = session.Players[0];
        mine.Add("Handgun ammo", 30);
        var toasts = Controller.Instance.Toasts;

        // The ask names the item by its index in mine.Items, and its text is "Handgun ammo|0".
        session.Process(1, new Packet { Op = "re5gameplay.ask", Client = 1, Index = mine.Items.FindIndex(i => i.Kind == "Handgun ammo"), Text = "Handgun ammo|0" });
        Assert.Equal("Player 1 asks for your Handgun ammo: Y to give, N to refuse", toasts.LastOrDefault());
        // Pressing Y for one frame gives all 30 rounds, leaving 0 held and 30 with player 1.
        Keyboard.current.yKey.Press();
        HostLoop.Frame();
        Keyboard.current.yKey.Release();
        Assert.Equal("Gave 30 Handgun ammo to Player 1", toasts.LastOrDefault());
        Assert.Equal((0, 30), (mine.Count("Handgun ammo"), session.Players[1].Count("Handgun ammo")));

        // With the partner moved 6 units to the right, the local player's own ask is answered only
        // with the too-far toast.
        Game.Partner.transform.position = Vector3.right * 6f;
        Session.Request("re5gameplay.ask", 0, default, "Handgun ammo|1");
        Assert.Equal("Too far away to ask for anything", toasts.LastOrDefault());
    }

    [Fact]
    public void TheFlamethrowerBurnsAnEnemyInRangeForItsBlowsAndChargesAtTheChargerUnlikeAnotherGun()
    {
        Game.Round();
        var mine = Game.Arm("Flamethrower");
        int flame = mine.Weapon;
        // The near enemy stands 4 units ahead; the far one is at (3, 0, 12), farther out.
        EnemyAI near = Game.Enemy(Vector3.forward * 4f), far = Game.Enemy(new Vector3(3f, 0f, 12f));
        near.enemyHP = 100;
        // Only hits on that enemy with an upward direction are counted as burn blows.
        float[] Blows(EnemyAI enemy) => DamageScale.Hits.Where(h => h.Enemy == enemy && h.Direction == Vector3.up).Select(h => h.Damage).ToArray();

        // The first shot is aimed at a point one unit above the far enemy, measured from the
        // combat origin; the second fires straight ahead at the near one.
        Session.Request("fire", flame, far.transform.position + Vector3.up - Controller.CombatOrigin(Game.Me));
        Session.Request("fire", flame, Vector3.forward);
        HostLoop.RunFor(Guns.Burn.Duration + 1f);
        // Burning lasts Burn.Duration seconds, a blow of Burn.Damage every Burn.Interval after the first
        Assert.Equal(Enumerable.Repeat((float)Guns.Burn.Damage, (int)(Guns.Burn.Duration / Guns.Burn.Interval) - 1), Blows(near));
        Assert.Empty(Blows(far));

        // ChargeItem runs with the test player set as the network manager's local player, and with
        // the audio source and animator the charger is given here.
        new GameObject("network").AddComponent<GameNetworkManager>().localPlayerController = Game.Me;
        var charger = new GameObject("charger").AddComponent<ItemCharger>();
        charger.zapAudio = charger.gameObject.AddComponent<AudioSource>();
        charger.chargeStationAnimator = charger.gameObject.AddComponent<Animator>();
        foreach (var (gun, charged) in new[] { ("Flamethrower", true), ("M92F", false) })
        {
            int weapon = Game.Arm(gun).Weapon;
            // Each gun starts with one round loaded. The Flamethrower is filled to its Capacity
            // with one toast, while the M92F stays at 1 with no toast.
            mine.Loaded[weapon] = 1;
            int toasts = Controller.Instance.Toasts.Count;
            charger.ChargeItem();
            HostLoop.RunFor(1f);
            Assert.Equal(charged ? mine.Capacity(weapon) : 1, mine.Loaded[weapon]);
            Assert.Equal(charged ? ["Flamethrower charged"] : [], Controller.Instance.Toasts.Skip(toasts));
        }
    }

    [Fact]
    public void TheFlamethrowersTanksAreWornInThirdPersonWithItAndHiddenWithAnotherGun()
    {
        Game.Round();
        Game.Arm("Flamethrower");
        Game.Arm("Flamethrower", 1);
        HostLoop.Frame();
        // Inactive objects are included, so hidden tanks are still found and their activeSelf can
        // be tested; SingleOrDefault would throw if two were found.
        GameObject Tanks(Component under) => under.GetComponentsInChildren<Transform>(true).SingleOrDefault(t => t.name == "RE5 fuel tanks")?.gameObject;

        Assert.True(Tanks(Game.Partner).activeSelf);
        // The first-person view never carries the tanks.
        Assert.Null(Tanks(Game.Me.gameplayCamera));

        Game.Arm("M92F", 1);
        HostLoop.Frame();
        Assert.False(Tanks(Game.Partner).activeSelf);
    }

    [Fact]
    public void TheSupportHandEasesOffAHeldGunInAJumpAndBackOnLandingButNotOffAGunWithoutAHold()
    {
        Game.Round();
        var pose = Presentation.Get(1);
        foreach (var (gun, held) in new[] { ("S75", true), ("RPG-7 NVS", false) })
        {
            Game.Arm(gun, 1);
            HostLoop.Frame();
            // Bones 13, 14 and 16 of the partner's rig; the last is the hand whose movement Pinned
            // measures.
            var arm = new[] { 13, 14, 16 }.Select(Game.Partner.GetComponentInChildren<Re4Rig>().Bone).ToArray();
            // How far the rig moves the left hand from where RE4's motion lays the arm each frame
            float Pinned(bool airborne)
            {
                // Each call clears the three bones to identity, records where the hand lies, runs
                // one frame, and returns how far the rig moved the hand.
                pose.Airborne = airborne;
                foreach (var bone in arm)
                    bone.localRotation = Quaternion.identity;
                var laid = arm[2].position;
                HostLoop.Frame();
                return Vector3.Distance(laid, arm[2].position);
            }

            float on = Pinned(false);
            // Twelve airborne frames are followed by twelve grounded ones, each distance recorded.
            var jump = Enumerable.Range(0, 12).Select(_ => Pinned(true)).ToArray();
            var landing = Enumerable.Range(0, 12).Select(_ => Pinned(false)).ToArray();
            Assert.True(on > 0.1f, $"{on}");
            if (held)
            {
                // 0.15 s is 9 frames: still partly on the gun after 5, off after 10
                Assert.InRange(jump[4], 0.01f, on - 0.01f);
                // A precision of 3 decimal places allows for float noise.
                Assert.Equal(0f, jump[9], 3);
                Assert.InRange(landing[4], 0.01f, on - 0.01f);
            }
            else
                Assert.All(jump, d => Assert.Equal(on, d, 3));
            // After twelve grounded frames, both guns are fully back on the hand.
            Assert.Equal(on, landing[11], 3);
        }
    }

    [Fact]
    public void TheBrokenLauncherMovesAreMendedFromTheUnarmedOnesWithTheLauncherHeldAndASoundOneIsLeftAlone()
    {
        string motions = Path.Combine(RE4Company.Plugin.AssetPath, "motions");
        FcvClip Read(string name) => new(File.ReadAllBytes(Path.Combine(motions, name + ".fcv")));
        // The tracks of the head and arms (parts 5 to 17), or of the rest
        string[] Tracks(FcvClip clip, bool arms) => clip.Tracks.Where(t => (t.Part is >= 5 and <= 17) == arms)
            .Select(t => $"{t.Part}: {string.Join(" ", t.Frames)} {string.Join(" ", t.Values)}").ToArray();
        var idle = Read("wep13_idle");

        foreach (var move in Gait.Moves)
        {
            var clip = OriginalMotion.Clip("wep13_" + move);
            // Each mended launcher move keeps the unarmed move's body tracks and takes its head
            // and arm tracks from the launcher idle.
            Assert.Equal(Tracks(Read("wep00_" + move), false), Tracks(clip, false));
            Assert.Equal(Tracks(idle, true), Tracks(clip, true));
        }

        // A launcher walk that covers the unarmed walk's ground is sound
        string sound = Directory.CreateTempSubdirectory("re5-motions").FullName;
        // The launcher walk is copied from the unarmed walk, so it covers the same ground and
        // counts as sound.
        foreach (var (from, to) in new[] { ("wep13_idle", "wep13_idle"), ("wep00_run", "wep00_run"), ("wep00_walk", "wep00_walk"), ("wep00_walk", "wep13_walk") })
            File.Copy(Path.Combine(motions, from + ".fcv"), Path.Combine(sound, to + ".fcv"));
        // The clip is taken before Install, so identity can be checked afterward.
        var walk = OriginalMotion.Clip("wep13_walk");
        // Install on the sound folder mends nothing, reports walk as left alone, and keeps the
        // very same clip object.
        var (mended, left) = Gait.Install(sound);
        Assert.Empty(mended);
        Assert.Equal(["walk"], left);
        Assert.Same(walk, OriginalMotion.Clip("wep13_walk"));
        Directory.Delete(sound, true);
    }
}
