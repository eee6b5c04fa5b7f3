using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LethalLevelLoader;
using RE4Company;
using TMPro;
using UnityEngine;
using WesleyMoonScripts.Components;
using WesleyMoonScripts.ScriptableObjects;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The Merchant and the terminal with Wesley's Moons in the plugins folder: four campaign
/// moons, Moon 1 to Moon 4, only the first unlocked, so each moon opens 7 of the 28 RE5 guns for sale</summary>
public class MoonTests
{
    // The stand-in's dll, built beside the tests, goes into the run folder's plugins folder.
    static void Lay(string run)
    {
        Directory.CreateDirectory(Path.Combine(run, "plugins"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "WesleysMoons", "WesleysMoons.dll"), Path.Combine(run, "plugins", "WesleysMoons.dll"));
    }

    public MoonTests()
    {
        Start.Plugin();
        Campaign();
    }

    // The stand-in's types appear only in bodies run after the start (no signatures, no fields),
    // so its dll is loaded once, from the plugins folder.
    static void Campaign()
    {
        PatchedContent.ExtendedLevels.Clear();
        WesleyProgressionIntegration.AllLevels.Clear();
        for (int i = 1; i <= 4; i++)
        {
            var level = ScriptableObject.CreateInstance<SelectableLevel>();
            level.PlanetName = "Moon " + i;
            level.sceneName = "Moon" + i;
            PatchedContent.ExtendedLevels.Add(new ExtendedLevel { SelectableLevel = level, IsRouteLocked = i > 1 });
            var moon = ScriptableObject.CreateInstance<WesleyProgressionIntegration>();
            moon.sceneName = level.sceneName;
            moon.forceLock = true;
            WesleyProgressionIntegration.AllLevels.Add(moon);
        }
        HostLoop.Frame();
    }

    /// <summary>The RE5 guns sold, cheapest first</summary>
    static int[] Order => Enumerable.Range(WeaponSpec.All.Length - Guns.All.Length, Guns.All.Length)
        .Where(w => ShopRules.Price(w) > 0).OrderBy(ShopRules.Price).ToArray();

    static string Names(IEnumerable<int> guns) => string.Join(", ", guns.Select(w => WeaponSpec.All[w].Name));

    /// <summary>The RE5 guns on the Merchant's gun page</summary>
    static IEnumerable<int> GunPage()
        => new NativeMenus { ShopPage = 0 }.Offers(new Loadout()).Cast<ShopOffer>().Select(o => o.Index).Where(Order.Contains);

    [Fact]
    public void TapesUnlockTheGunsCheapestFirst()
    {
        Assert.Contains("Wesley's Moons progression is on: RE5 guns unlock one per moon unlocked with a tape, in this order: " + Names(Order) + ".", Start.Log);
        Assert.Equal(Order.Take(7).Order(), GunPage());
        var session = Session.Start();
        session.Players[3] = new Loadout { Pesetas = 1_000_000 };
        string Buy(int gun)
        {
            session.Process(3, new Packet { Op = "buy", Client = 3, Index = gun });
            return session.Sent.Last().Packet.Text;
        }
        Assert.Equal(WeaponSpec.All[Order[7]].Name + " unlocks with more moons", Buy(Order[7]));

        var hud = new GameObject("hud").AddComponent<HUDManager>();
        var tape = new GameObject("tape").AddComponent<LevelCassetteLoader>();
        tape.unlockedLevelName = "Moon 2";
        HostLoop.Frame();   // the tape plays
        tape.TapeEnded();

        Assert.Equal(("Weapon Unlocked!", "Merchant: " + Names(Order[7..14]), false), hud.Tips.Single());
        Assert.Equal(Order.Take(14).Order(), GunPage());
        Assert.Equal("Bought the " + WeaponSpec.All[Order[7]].Name, Buy(Order[7]));
    }

    [Fact]
    public void Re5AtTheTerminalCountsTheMoonsAndNamesTheGunsOnSaleAndNext()
    {
        var terminal = new GameObject("terminal").AddComponent<Terminal>();
        terminal.screenText = terminal.gameObject.AddComponent<TMP_InputField>();

        terminal.Type("re5");

        Assert.EndsWith($"Campaign moons unlocked: 1 / 4\nRE5 guns on sale: 7 / 28 (plus the free M92F)\n\nOn sale: {Names(Order[..7])}\n\n"
            + $"Next moon unlocks: {Names(Order[7..14])}\nStill locked after that: 14 more\n\n", terminal.screenText.text);
    }
}
