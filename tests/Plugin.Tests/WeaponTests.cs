using System;
using System.IO;
using System.Linq;
using RE4Company;
using RE5Arsenal.Re5;
using ResidentEvil.API;
using UnityEngine;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The RE5 guns' own jobs in a round of the stand-in game: grenade rounds, the L.T.D.'s strike, the M93R's
/// kick, the Stun Rod, the Longbow's string, the empty RPG and unlimited ammunition</summary>
public class WeaponTests
{
    // The Stun Rod, the RPG-7 NVS (with its model without the rocket: the same vertices, the rocket's
    // triangle gone) and the Longbow (with its arrow) as the converter leaves them
    static void Lay(string run)
    {
        string cache = Converted.Cache(Path.Combine(run, "cache")), models = Path.Combine(cache, "models");
        foreach (var (id, cells) in new[] { ("22", "6x1"), ("35", "8x2"), ("0f", "7x3") })
            Converted.Gun(cache, id, cells, Converted.Model(6, 0, 1, 2, 3, 4, 5));
        File.WriteAllBytes(Path.Combine(models, "wp35_empty.r4m"), Converted.Model(6, 0, 1, 2));
        File.WriteAllBytes(Path.Combine(models, "wp0f_arrow.r4m"), Converted.Model(3, 0, 1, 2));
    }

    static void Aim(bool aiming)
    {
        var pose = Presentation.Get(0);
        pose.Aiming = Controller.Instance.Aiming = aiming;
        pose.Direction = Vector3.forward;
    }

    static Transform Held(string gun) => Game.Me.GetComponentsInChildren<Transform>(true).Single(t => t.name == $"Weapon {Game.Gun(gun)} {gun}");

    [Fact]
    public void GrenadeRoundsAreBoughtByKindFiredAsTheirKindAndSwitchedByAReload()
    {
        Game.Round();
        int launcher = Game.Gun("Grenade Launcher");
        var mine = Game.Arm("Grenade Launcher");
        mine.Pesetas = 1000;
        var wall = new GameObject("wall").AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(0f, 1f, 8f);
        wall.size = new Vector3(4f, 4f, 0.2f);
        var kinds = Supplies.AmmoKinds();

        var page = new NativeMenus { ShopPage = 2 }.Offers(mine).Cast<ShopOffer>().Where(o => o.Action == "ammo").ToList();
        Assert.DoesNotContain(Guns.RoundsAmmo, kinds);
        Assert.Equal(Guns.Rounds.Select(r => (r.Name, r.Price)), page.Select(o => (kinds[o.Index], o.Price)).Where(o => Guns.IsRound(o.Item1)));
        Session.Request("ammo", page.Single(o => kinds[o.Index] == "Flash rounds").Index);
        Assert.Equal((12, 400), (mine.Count("Flash rounds"), mine.Pesetas));

        // Explosive rounds, loaded first, burst at the launcher's power
        int blasts = ArsenalCombat.Blasts.Count, grenades = Director.Instance.World.Grenades.Count;
        Session.Request("fire", launcher, Vector3.forward);
        HostLoop.RunFor(0.5f);
        Assert.Equal(WeaponSpec.All[launcher].Power, ArsenalCombat.Blasts.Skip(blasts).Single().Power);

        // None left in the case: the reload hands the loaded ones back and loads the next kind carried
        Session.Request("reload", launcher);
        Assert.Equal("Flash rounds loaded", Controller.Instance.Toasts[^1]);
        Assert.Equal((12, 0, 11), (mine.Loaded[launcher], mine.Count("Flash rounds"), mine.Count("Explosive rounds")));

        // A flash round throws a flash grenade where it lands, and does not blast
        Session.Request("fire", launcher, Vector3.forward);
        HostLoop.RunFor(0.5f);
        Assert.Equal(blasts + 1, ArsenalCombat.Blasts.Count);
        Assert.Equal("Flash grenade", Director.Instance.World.Grenades.Skip(grenades).Single().Kind);
    }

    [Fact]
    public void TheLtdFiresOnlyOnceLockedOnAndCallsABeamWhoseBlastWeakensWithDistance()
    {
        var session = Game.Round();
        int ltd = Game.Gun("L.T.D.");
        float power = WeaponSpec.All[ltd].Power;
        Game.Arm("L.T.D.");
        EnemyAI sighted = Game.Enemy(new Vector3(0f, 0f, 10f)), aside = Game.Enemy(new Vector3(12f, 0f, 10f)), beyond = Game.Enemy(new Vector3(25f, 0f, 10f));
        var eye = Game.Me.gameplayCamera.transform;
        void Trigger() => Controller.Instance.SendCombat("fire", eye.position, eye.forward);
        Aim(true);

        HostLoop.RunFor(1f);
        Trigger();
        Assert.Equal("Hold an enemy in the sight for 2.5 s to lock on", Controller.Instance.Toasts[^1]);
        Assert.DoesNotContain(session.Sent, s => s.Packet.Op == "re5gameplay.strike");

        HostLoop.RunFor(2f);
        int hits = DamageScale.Hits.Count;
        Trigger();
        var call = session.Sent.Single(s => s.Packet.Op == "re5gameplay.strike").Packet;
        Assert.Equal(new Vector3(0f, 1.6f, 9.7f), call.Point);   // where the sight meets the enemy
        var beam = GameObject.Find("RE5 L.T.D. strike").GetComponent<LineRenderer>();
        Assert.Equal((call.Point + Vector3.up * 120f, call.Point), (beam.GetPosition(0), beam.GetPosition(1)));
        Assert.Equal(hits, DamageScale.Hits.Count);

        // A second later it lands: full power at the point, a fifth at its 20 m edge, from 1 m up each enemy
        HostLoop.RunFor(1.1f);
        var dealt = DamageScale.Hits.Skip(hits).ToDictionary(h => h.Enemy, h => h.Damage / power);
        Assert.DoesNotContain(beyond, dealt.Keys);
        Assert.Equal(1 - 0.8 * 0.67 / 20, dealt[sighted], 2);
        Assert.Equal(1 - 0.8 * 12.02 / 20, dealt[aside], 2);
    }

    [Fact]
    public void AnM93rShotKicksTheGunUpByItsThreeRounds()
    {
        Game.Round();
        int m93r = Game.Gun("M93R");
        Game.Arm("M93R");
        Aim(true);
        HostLoop.Frame();

        Session.Request("fire", m93r, Vector3.forward);
        HostLoop.Frame(0.145f);

        // 5 degrees a round, the rounds 145, 85 and 25 ms old: 7.5 degrees; a single round would have settled to 0.7
        Assert.Equal(7.5, Vector3.Angle(Held("M93R").forward, Vector3.forward), 0.2);
    }

    [Fact]
    public void TheStunRodHangsRisesIntoAGuardWhenAimedAndItsSwingStunsTheEnemy()
    {
        Game.Round();
        int rod = Game.Gun("Stun Rod");
        Game.Arm("Stun Rod");
        HostLoop.Frames(2);
        // The converted rod lies along its -z
        float Tip() => Held("Stun Rod").GetChild(0).TransformDirection(Vector3.back).y;
        Assert.True(Tip() < -0.6f, $"{Tip()}");

        Aim(true);
        HostLoop.RunFor(0.3f);
        Assert.True(Tip() > 0.6f, $"{Tip()}");

        var enemy = Game.Enemy(new Vector3(0f, 0f, 1f));
        Session.Request("fire", rod, Vector3.forward);
        Assert.Equal(Guns.Rod.jolt, enemy.stunNormalizedTimer);
    }

    [Fact]
    public void TheLongbowsStringIsDrawnWhileAimedAndLetGoWhenItFires()
    {
        Game.Round();
        int bow = Game.Gun("Longbow");
        Game.Arm("Longbow");
        HostLoop.Frame();
        var line = Held("Longbow").GetComponentInChildren<LineRenderer>();
        // How far the string's middle is pulled back from the nock
        float Drawn() => (float)Guns.BowNock.X - line.GetPosition(1).x;
        Assert.Equal(0, Drawn());

        Aim(true);
        HostLoop.Frame();
        Assert.True(Drawn() > 0.1f, $"{Drawn()}");

        Session.Request("fire", bow, Vector3.forward);
        HostLoop.Frame();
        Assert.Equal(0, Drawn());
    }

    [Fact]
    public void TheRpgShowsItsRocketOnlyWhileLoaded()
    {
        Game.Round();
        int rpg = Game.Gun("RPG-7 NVS");
        Game.Arm("RPG-7 NVS").Add(Guns.Rockets, 1);
        string Shown()
        {
            HostLoop.Frame();
            return Held("RPG-7 NVS").GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.name;
        }

        Session.Request("reload", rpg);   // full: the host only tells the player it is loaded
        Assert.Equal("wp35", Shown());
        Session.Request("fire", rpg, Vector3.forward);
        Assert.Equal("wp35_empty", Shown());
        Session.Request("reload", rpg);
        Assert.Equal("wp35", Shown());
    }

    [Fact]
    public void UnlimitedAmmunitionIsSoldForAFullyTunedRe5GunAndKeepsItsMagazineFull()
    {
        Game.Round();
        int gun = Game.Gun("VZ61");
        var mine = Game.Arm("VZ61");
        mine.Pesetas = 10_000_000;
        var upgrades = new NativeMenus { ShopPage = 1 };
        ShopOffer Exclusive() => upgrades.Offers(mine).Cast<ShopOffer>().SingleOrDefault(o => o.Action == "exclusive" && o.Index == gun);

        Session.Request("exclusive", gun);
        Assert.Equal("Tune it up fully first", Controller.Instance.Toasts[^1]);
        Assert.Null(Exclusive());

        foreach (var stat in Enum.GetValues<WeaponUpgrade>())
            for (int level = 0; level < WeaponTunes.Maximum(gun, (int)stat); level++)
                Session.Request("upgrade", gun, default, stat.ToString());
        var offer = Exclusive();
        Assert.Equal(" " + Guns.UnlimitedAmmo, offer.Suffix);
        int pesetas = mine.Pesetas;
        Session.Request("exclusive", gun);
        Assert.Equal("Exclusive upgrade for the VZ61: Unlimited ammunition", Controller.Instance.Toasts[^1]);
        Assert.Equal(pesetas - offer.Price, mine.Pesetas);

        int loaded = mine.Loaded[gun];
        for (int shot = 0; shot < 3; shot++)
            Session.Request("fire", gun, Vector3.forward);
        Assert.Equal(loaded, mine.Loaded[gun]);
    }
}
