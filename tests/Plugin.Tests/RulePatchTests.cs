/*
 * Exercises the plugin's patches inside a running round. Each test starts the plugin in the
 * constructor, builds a round with Game.Round, arms players, sends requests through Session and
 * steps frames with HostLoop. It then reads the results from shared recorders such as
 * Assets.Played, ArsenalCombat.Blasts, DamageScale.Hits and session.Sent. Those recorders keep
 * earlier entries, so tests take a count first and skip past it. Client 0 is the local player,
 * read through Controller.Instance and Game.Me; client 1 is Game.Partner.
 */
using System;
using System.IO;
using System.Linq;
using RE4Company;
using RE5Arsenal.Re5;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The plugin's rule patches on RE4Gameplay, seen in a round of the stand-in game</summary>
public class RulePatchTests
{
    public RulePatchTests() => Start.Plugin();

    // The M92F converted with its reload, the M93R with its shortened bursts, as the converter leaves them
    static void Lay(string run)
    {
        // The returned path is the folder where both gun models and the audio files below are
        // written.
        string cache = Converted.Cache(Path.Combine(run, "cache"));
        // "R4M1", one vertex on one bone, one part of it: the top 3 cm up
        var model = new BinaryWriter(new MemoryStream());
        foreach (int i in new[] { 0x314D3452, 1, 1, 1, 900, -1, 0, 0, 0 }) model.Write(i);
        foreach (float f in new[] { 0f, 0f, -0.03f, 0f, 1f, 0f, 0f, 0f }) model.Write(f);
        foreach (int i in new[] { 900, 900, 900, 0x3F800000, 0, 0, 0, 1, 0 }) model.Write(i);
        var r4m = ((MemoryStream)model.BaseStream).ToArray();
        // Each tuple holds the gun id, its case cells, its sound bank and the sound indexes to
        // write; the second bank is the one the M93R burst test reads.
        foreach (var (id, cells, bank, sounds) in new[] { ("02", "3x2", "wp02", new[] { 2 }), ("1e", "4x2", "wp1e_x3", new[] { 201, 202 }) })
        {
            Converted.Gun(cache, id, cells, r4m, bank);
            // Each index is zero-padded to three digits in the file name, so bank wp1e_x3 and
            // sound 201 give wp1e_x3_201.wav, a two-sample clip from Spac.Wav.
            foreach (int sound in sounds)
                File.WriteAllBytes(Path.Combine(cache, "audio", $"{bank}_{sound:000}.wav"), Spac.Wav([1, -1], 22050));
        }
    }

    /// <summary>
    /// Sets the player's presented pose to aiming straight ahead; only for client 0 is the
    /// controller's own aiming flag set as well, because the local view reads it from there.
    /// </summary>
    static void Aim(ulong client, bool aiming)
    {
        var pose = Presentation.Get(client);
        pose.Aiming = aiming;
        pose.Direction = Vector3.forward;
        if (client == 0) Controller.Instance.Aiming = aiming;
    }

    /// <summary>
    /// Inactive children are searched too, and Single throws when the name is missing or repeated,
    /// so a duplicated model fails the test.
    /// </summary>
    static Transform Find(Component under, string name) => under.GetComponentsInChildren<Transform>(true).Single(t => t.name == name);

    [Fact]
    public void ANewCaseHoldsTheLoadedStarterWhoseReloadSoundsAsRe5()
    {
        var session = Game.Round();
        int m92f = Game.Gun("M92F");

        // The equip request goes through the session as the local player's would; the fresh case
        // must then hold the M92F with a full magazine.
        Session.Request("equip", m92f);

        var mine = Controller.Instance.State = session.Players[0];
        Assert.Equal(m92f, mine.Weapon);
        Assert.Equal(mine.Capacity(m92f), mine.Loaded[m92f]);
        // Leaving 3 rounds in the magazine and adding 20 loose rounds gives the reload both room
        // and ammo, so its sound is the last one played.
        mine.Loaded[m92f] = 3;
        mine.Add("Handgun ammo", 20);
        Session.Request("reload", m92f);
        // The sound must come from the converted wp02 bank under the plugin's cache, at index 2.
        Assert.Equal((Path.Combine(Start.Cache, "audio", "wp02"), 2), (Assets.Played[^1].Bank, Assets.Played[^1].Index));
    }

    [Fact]
    public void AnM93rBurstCutShortByTheMagazineSoundsItsOwnRounds()
    {
        var session = Game.Round();
        int m93r = Game.Gun("M93R");
        // Only 3 rounds are loaded, so the magazine runs out partway through the three fire
        // requests; the count taken next keeps earlier tests' sounds out of the comparison.
        Game.Arm("M93R").Loaded[m93r] = 3;
        int played = Assets.Played.Count;

        for (int shot = 0; shot < 3; shot++)
            Session.Request("fire", m93r, Vector3.forward);

        string bank = Path.Combine(Start.Cache, "audio", "wp1e_x3");
        Assert.Equal([1, 202, 201], Assets.Played.Skip(played).Where(p => p.Bank == bank).Select(p => p.Index));
    }

    [Fact]
    public void APosedGunIsGrippedLikeItsPoseAndSupportedAtItsOwnForeEnd()
    {
        Game.Round();
        int mp5 = Game.Gun("H&K MP5");
        Aim(1, true);
        // Reach arms the partner with a gun and lets two frames run so the pose settles. It
        // returns the angle at the shoulder bone (13) between bone 16 and the given point on the
        // held gun, so near zero means the arm points at that fore-end.
        float Reach(string gun, Vector3 foreEnd)
        {
            int index = Game.Gun(gun);
            Game.Arm(gun, 1);
            HostLoop.Frames(2);
            var rig = Game.Partner.GetComponentInChildren<Re4Rig>();
            var held = Find(Game.Partner, $"Weapon {index} {gun}");
            var shoulder = rig.Bone(13).position;
            return Vector3.Angle(rig.Bone(16).position - shoulder, held.TransformPoint(foreEnd) - shoulder);
        }

        // The MP5 must share the Striker's grip from MotionRules.
        Assert.Equal(MotionRules.Grip(Game.Gun("Striker")), MotionRules.Grip(mp5));
        // Each gun's Guns.Holds entry (along, up, across) as the gun's (across, up less 4 cm, along)
        Assert.Equal(0, Reach("H&K MP5", new Vector3(-0.11f, 0.055f, 0.38f)), 1);
        Assert.Equal(0, Reach("VZ61", new Vector3(-0.085f, -0.05f, 0.2f)), 1);
    }

    [Fact]
    public void TheRedDotMarksWhereTheLineOfSightCrossesTheGlass()
    {
        Game.Round();
        Game.Arm("M93R");
        Aim(0, true);
        HostLoop.Frame();
        var eye = Game.Me.gameplayCamera.transform;
        var rig = eye.GetComponentInChildren<Re4Rig>();
        var dot = Find(eye, "RE5 red dot");
        // As RE4Gameplay's aim motion does, the right hand holds the gun up before the eye, the sight 4 mm right of the look
        void Hold(Vector3 hand) => rig.Arm(true, rig.transform.InverseTransformPoint(eye.TransformPoint(hand)),
            rig.transform.InverseTransformPoint(eye.TransformPoint(new Vector3(-0.3f, -0.4f, 0f))), eye.rotation);

        // The hand point is given in eye space and converted through world space into the rig's
        // local space, which is what rig.Arm takes; the other target is fixed at (-0.3, -0.4, 0)
        // from the eye.
        Hold(new Vector3(0.027f, -0.1f, 0.2f));
        HostLoop.Frame();
        Assert.True(dot.gameObject.activeSelf);
        // In eye space the dot's x and y must be zero to three decimals, which puts it on the line
        // of sight.
        Assert.Equal(0, eye.InverseTransformPoint(dot.position).x, 3);
        Assert.Equal(0, eye.InverseTransformPoint(dot.position).y, 3);

        // Letting go of aim must hide the dot by the next frame.
        Aim(0, false);
        HostLoop.Frame();
        Assert.False(dot.gameObject.activeSelf);
    }

    [Fact]
    public void AProximityBombLiesOnTheFloorAheadAndGoesOffWhenAnEnemyComesNear()
    {
        var session = Game.Round();
        StartOfRound.Instance.inShipPhase = false;
        // The floor is 10 cm thick and centred 5 cm down, so its top face lies at y = 0, where the
        // bomb is expected to rest.
        var ground = new GameObject("floor").AddComponent<BoxCollider>();
        ground.size = new Vector3(20f, 0.1f, 20f);
        ground.center = Vector3.down * 0.05f;
        // The blast count is taken first so that only this test's blast is checked.
        int bomb = Game.Gun("Proximity Bomb"), blasts = ArsenalCombat.Blasts.Count;
        Game.Arm("Proximity Bomb");

        Session.Request("fire", bomb, Vector3.forward);

        // The laid point travels in a re5gameplay.bomb packet and must be 2 m ahead on the floor,
        // at (0, 0, 2).
        var laid = session.Sent.Single(s => s.Packet.Op == "re5gameplay.bomb").Packet.Point;
        Assert.Equal(new Vector3(0f, 0f, 2f), laid);
        // The bomb's scene object is named after its model file, so it is found by that name at
        // the laid point.
        string disc = Path.GetFileName(WeaponSpec.All[bomb].Model);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == disc && t.position == laid);
        // Half a second with no enemy nearby must not set it off.
        HostLoop.RunFor(0.5f);
        Assert.Equal(blasts, ArsenalCombat.Blasts.Count);

        var enemy = Game.Enemy(new Vector3(0f, 0f, 4f));   // well within the bomb's 2.5 s life
        HostLoop.RunFor(0.5f);
        // With an enemy 2 m past the bomb, half a second is enough: there must be one blast within
        // 10 cm of the laid point, a hit on that enemy, and the disc must be gone.
        Assert.InRange(Vector3.Distance(laid, ArsenalCombat.Blasts.Skip(blasts).Single().Point), 0f, 0.1f);
        Assert.Contains(DamageScale.Hits, h => h.Enemy == enemy);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == disc && t.position == laid);
    }

    [Fact]
    public void TheStunRodSwingsAtEveryEnemyInItsArcAndStunsThem()
    {
        var session = Game.Round();
        // The hit count is taken first so that only this swing's hits are compared.
        int rod = Game.Gun("Stun Rod"), hits = DamageScale.Hits.Count;
        Game.Arm("Stun Rod");
        var ahead = Game.Enemy(new Vector3(0f, 0f, 1f));
        // The side enemy is about 1.7 m away at 45 degrees off forward, so the arc must reach that
        // wide; the enemy behind must stay unhit.
        var aside = Game.Enemy(new Vector3(-1.2f, 0f, 1.2f));
        Game.Enemy(new Vector3(0f, 0f, -2f));   // behind, out of the arc

        Session.Request("fire", rod, Vector3.forward);

        // The swing is shown with the knife action.
        Assert.Equal("knife", Presentation.Get(0).Action);
        // OrderBy on e == aside puts false first, so the enemy ahead sorts before the one aside
        // whatever order the hits came in.
        Assert.Equal([ahead, aside], DamageScale.Hits.Skip(hits).Select(h => h.Enemy).OrderBy(e => e == aside));
        // Each enemy hit also gets a nativestun packet of 4000, addressed by its network object
        // id.
        Assert.Equal([(ahead.NetworkObjectId, 4000), (aside.NetworkObjectId, 4000)], session.Sent.Where(s => s.Packet.Op == "nativestun")
            .Select(s => (s.Packet.Client, s.Packet.Amount)).OrderBy(s => s.Client == aside.NetworkObjectId));
    }

    [Fact]
    public void TheLobbyHandshakeAcceptsOurMarkerAndNotesADifferentOne()
    {
        // Any session left over from an earlier test is detached first, so its lobby counts do not
        // leak into this one.
        Session.Instance?.Detach();
        var session = Game.Round();

        // A hello carrying only the manifest, from client 0, must be answered with
        // re5gameplay.hello whose Index is the gun count, and must raise no toast.
        Session.Request("hello", 0, default, "manifest");
        Assert.Contains(session.Sent, s => s.Client == 0 && s.Packet.Op == "re5gameplay.hello" && s.Packet.Index == Guns.All.Length);
        Assert.Empty(Controller.Instance.Toasts);

        // A player with an older RE5Gameplay: the host is told, and so is the player, in a note their game shows
        session.Process(1, new Packet { Op = "hello", Client = 1, Text = "manifest\nre5gameplay 5" });
        Assert.Equal(["Player 1 has an older RE5Gameplay: some RE5 guns are hidden from them"], Controller.Instance.Toasts);
        var note = session.Sent.Single(s => s.Packet.Op == "re5gameplay.note");
        // A fresh controller plays the other player's game, so its only toast comes from applying
        // the note.
        Controller.Instance = new Controller();
        session.Apply(note.Packet);
        Assert.Equal((1UL, "The host has a newer RE5Gameplay. Update yours to use every RE5 gun."), (note.Client, Controller.Instance.Toasts.Single()));

        // Joining a host whose RE5Gameplay has other guns
        Session.Host = false;
        session.Apply(new Packet { Op = "re5gameplay.hello", Index = 5 });
        Session.Host = true;
        Assert.Equal("The host has a different RE5Gameplay version: some RE5 guns do not work in this lobby", Controller.Instance.Toasts[^1]);
        session.Detach();   // the lobby's counts go with it
    }

    [Fact]
    public void AimingTheRpgLooksThroughTheMineThrowersScopeInNightVision()
    {
        Game.Round();
        Game.Arm("RPG-7 NVS");

        Aim(0, true);
        HostLoop.Frame();
        // The night-vision volume, at priority 1000, must show alongside the scope while aiming
        // and go inactive once aiming stops.
        var night = GameObject.Find("RE5 night vision");
        Assert.True(GameObject.Find("RE4 scope").activeSelf);
        Assert.Equal(1000f, night.GetComponent<Volume>().priority);

        Aim(0, false);
        HostLoop.Frame();
        Assert.False(night.activeSelf);
    }

    [Fact]
    public void EachFlamethrowerShotPuffsFireFromTheFlamethrowersNearTheShooter()
    {
        var session = Game.Round();
        int flame = Game.Gun("Flamethrower");
        // The partner stands 5 m away, and the test expects each shot to puff only the flame of
        // the player who fired it.
        Game.Partner.transform.position = new Vector3(5f, 0f, 0f);
        Game.Arm("Flamethrower");
        Game.Arm("Flamethrower", 1);
        HostLoop.Frame();
        var mine = Find(Game.Me, "RE5 flame").GetComponent<ParticleSystem>();
        var theirs = Find(Game.Partner, "RE5 flame").GetComponent<ParticleSystem>();

        Session.Request("fire", flame, Vector3.forward);
        // The local shot emits 8 particles from the local flame only; the partner's fire,
        // processed through the session, adds 8 to the partner's flame alone.
        Assert.Equal((8, 0), (mine.EmittedCount, theirs.EmittedCount));
        session.Process(1, new Packet { Op = "fire", Client = 1, Point = Vector3.forward });
        Assert.Equal((8, 8), (mine.EmittedCount, theirs.EmittedCount));
    }
}
