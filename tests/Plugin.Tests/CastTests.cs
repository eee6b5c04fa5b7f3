/*
 * Tests that a converted cache casts Chris and the Gatling Gun correctly once the plugin starts.
 * Lay writes the cache files the tests rely on: Chris's body, parts and grips, his calls, and the
 * gun's loop parts. Each test then drives the game one frame at a time with HostLoop.Frame. It
 * checks what shows up: mesh names under a body or camera, entries in Assets.Played, or clips
 * played by the gun's loop sources.
 */
using System;
using System.IO;
using System.Linq;
using RE4Company;
using RE5Arsenal.Re5;
using ResidentEvil.API;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>Chris and the Gatling Gun as a conversion leaves them: his body, voice, calls and grips, the gun's loop sounds</summary>
public class CastTests
{
    /// <summary>
    /// The Gatling entry from Guns.All, found by name; its Id, Width and Height build the names the
    /// tests expect, such as wp{Id}_101.
    /// </summary>
    static readonly (string Name, string Like, int Capacity, int Price, string Id, int Width, int Height) Gun =
        Array.Find(Guns.All, g => g.Name == Guns.Gatling.Gun);

    // The converted cache: Chris's body, parts and grips, his four calls (crafted Ogg Vorbis files in
    // data/), and the Gatling Gun's model, icon, shot and loop parts, under the converter's stamp (its
    // private Stamp: a cache without it is converted again and Chris's body deleted).
    static void Lay(string run)
    {
        string cache = Converted.Cache(Path.Combine(run, "cache"));
        // The empty suffix is the body itself; all eight files hold the same model bytes, so only
        // their names tell the meshes apart.
        foreach (string part in new[] { "", "_head", "_right_hand", "_left_hand", "_grip_right", "_grip_left", "_grip_wrap", "_grip_clasp" })
            File.WriteAllBytes(Path.Combine(cache, "models", "chris" + part + ".r4m"), Converted.Model(1, 0));
        // Every chris_*.ogg shipped in the test output's data folder is copied; overwrite is on so
        // a repeated copy into the same cache does not throw.
        foreach (string call in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "chris_*.ogg"))
            File.Copy(call, Path.Combine(cache, "audio", Path.GetFileName(call)), true);
        var gun = Converted.Gun(cache, Gun.Id, $"{Gun.Width}x{Gun.Height}", Converted.Model(1, 0));
        // Parts 0, 1 and 2 are each written as 400 zero samples, at the path Converter.LoopFile
        // gives for that part.
        foreach (int part in new[] { 0, 1, 2 })
            File.WriteAllBytes(Converter.LoopFile(gun, part), Spac.Wav(new short[400], 8000));
    }

    static PlayableCharacter Chris => Array.Find(PlayableCharacters.All, c => c.Name == "Chris");

    /// <summary>
    /// Lists the sharedMesh names of every SkinnedMeshRenderer on or under the component; inactive
    /// ones are skipped, so a hidden clasp does not count.
    /// </summary>
    static string[] Meshes(Component under) =>
        under.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.sharedMesh.name).ToArray();

    /// <summary>
    /// xUnit builds a new instance for each test, so Start.Plugin runs before every test.
    /// </summary>
    public CastTests() => Start.Plugin();

    [Fact]
    public void ChrisTakesHisConvertedPartsVoiceAndBody()
    {
        string chris = Path.Combine(Start.Cache, "models", "chris");
        // Parts holds only the head and hands, in that order; the body and grip files are not
        // among them.
        Assert.Equal([chris + "_head", chris + "_right_hand", chris + "_left_hand"], Chris.Parts);
        Assert.Equal(Path.Combine(Start.Cache, "audio", "chris"), Chris.Bank);
        var body = (GameObject)GameApi.Characters.Single(c => c.Name == "Chris").CreateModel();
        Assert.Equal(["chris_head", "chris_right_hand", "chris_left_hand"], Meshes(body.transform));
    }

    [Fact]
    public void VAndAnArrowKeyPlayChrissCallFromHisVoiceBank()
    {
        Game.Round(Chris.Kind);
        // The bank read from Chris.Bank holds four entries, indexed 101 to 104.
        Assert.Equal([101, 102, 103, 104], Assets.Clips(Chris.Bank).Entries.Select(e => e.Index));
        // Only sounds played after this count are searched, so calls from earlier frames cannot
        // satisfy the assertion.
        int before = Assets.Played.Count;
        // Voice is held together with the left arrow for exactly one frame, and both are released
        // so the next test does not inherit them.
        ModBindings.Set("Voice", true);
        Keyboard.current.leftArrowKey.Press();
        HostLoop.Frame();
        ModBindings.Set("Voice", false);
        Keyboard.current.leftArrowKey.Release();
        Assert.Contains((Chris.Bank, 103, Game.Me.transform.position, 0.4f, true), Assets.Played.Skip(before));
    }

    [Fact]
    public void TheGatlingGunStartsHumsAndEndsOnItsConvertedLoopParts()
    {
        Game.Round();
        Game.Arm(Gun.Name);
        Controller.Instance.Aiming = Presentation.Get(0).Aiming = true;
        // Fire is sent every frame until the spin-up time plus half a second has passed on
        // Time.time, which each HostLoop.Frame advances.
        for (float until = Time.time + Guns.Gatling.SpinUp + 0.5f; Time.time < until; HostLoop.Frame())
            Controller.Instance.SendCombat("fire", Controller.CombatOrigin(Game.Me), Vector3.forward);
        var sources = Game.Me.GetComponentsInChildren<AudioSource>().Where(s => s.name == "RE5 gun loop " + Gun.Name).ToArray();
        // Heard re-reads Played on each call, so the later assertion sees clips added after this
        // point.
        string[] Heard() => sources.SelectMany(s => s.Played).Select(p => p.clip.name).ToArray();
        // After spin-up, the start clip and then the hum have played, and nothing else; the second
        // source keeps the hum looping.
        Assert.Equal([$"wp{Gun.Id}_101", $"wp{Gun.Id}_102"], Heard());
        Assert.True(sources[1].loop && sources[1].isPlaying);

        // Dropping aim on both the controller and presentation 0 for one frame adds the end clip.
        Controller.Instance.Aiming = Presentation.Get(0).Aiming = false;
        HostLoop.Frame();
        Assert.Equal([$"wp{Gun.Id}_101", $"wp{Gun.Id}_102", $"wp{Gun.Id}_103"], Heard());
    }

    [Fact]
    public void ChrisClaspsTheVZ61sMagazineButNotTheM92Fs()
    {
        // The partner plays Chris too: a third-person body gets the clasp from the grip patch alone.
        Game.Round(Chris.Kind);
        // Player 1 is made Chris as well, and the finally block restores kind 0 so that other
        // tests keep the default partner.
        PlayableCharacters.Choose(1, Chris.Kind);
        try
        {
            foreach (var (gun, clasped) in new[] { ("VZ61", true), ("M92F", false) })
            {
                // The gun is armed both locally and for player 1, and the clasp is checked under
                // the first-person camera and on the partner's body.
                Game.Arm(gun);
                Game.Arm(gun, 1);
                HostLoop.Frame();
                Assert.Equal(clasped, Meshes(Game.Me.gameplayCamera).Contains("chris_grip_clasp"));
                Assert.Equal(clasped, Meshes(Game.Partner).Contains("chris_grip_clasp"));
            }
        }
        finally
        {
            PlayableCharacters.Choose(1, 0);
        }
    }
}
