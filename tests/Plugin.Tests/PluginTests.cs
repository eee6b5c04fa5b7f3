using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using ResidentEvil.API;
using UnityEngine;
using Xunit;

namespace RE5Arsenal.Tests;

// The plugin's start, as the mod loader and Unity run it: once for the whole test run, since its
// Harmony patches stay for the life of the process.
public class PluginTests
{
    static readonly List<string> Log = [];

    static PluginTests()
    {
        var run = Directory.CreateTempSubdirectory("re5gameplay-plugin").FullName;
        Paths.CachePath = Path.Combine(run, "cache");
        Paths.ConfigPath = Path.Combine(run, "config");
        Paths.GameRootPath = Path.Combine(run, "game");
        // Chris's converted model is in the cache; no other member's is.
        Directory.CreateDirectory(Path.Combine(Paths.CachePath, "RE5Gameplay", "models"));
        File.WriteAllBytes(Path.Combine(Paths.CachePath, "RE5Gameplay", "models", "chris.r4m"), []);
        BepInEx.Logging.Logger.Listeners.Add((_, source, text) => { if (source == "RE5Gameplay") Log.Add(text); });

        RE4Company.Plugin.AssetPath = Path.Combine(AppContext.BaseDirectory, "RE4Gameplay");
        Chainloader.PluginInfos["re4company.overhaul"] = new PluginInfo
        {
            Metadata = new BepInPlugin("re4company.overhaul", "RE4Gameplay", "0.35.1"),
            Location = typeof(RE4Company.Plugin).Assembly.Location,
        };
        new GameObject("RE4Gameplay").AddComponent<RE4Company.Plugin>();
        new GameObject("RE5Gameplay").AddComponent<Plugin>();
        HostLoop.Frames(5);
    }

    [Fact]
    public void StartingThePluginRegistersTheGunsAndTheCharactersWhoseModelsExist()
    {
        Assert.Contains("29 RE5 guns ready in RE4Gameplay 0.35.1 (weapons 17-45).", Log);
        Assert.DoesNotContain(Log, l => Regex.IsMatch(l, "^RE5 .* failed"));

        var guns = GameApi.Weapons.Where(w => Tables.Ours(w.Id)).ToArray();
        Assert.Equal(Enumerable.Range(0, Guns.All.Length).Select(Tables.WeaponId), guns.Select(w => w.Id));
        Assert.Equal(Enumerable.Range(0, Guns.All.Length).Select(Tables.Cost), guns.Select(w => w.Item.PurchasePrice));
        Assert.Equal(0, guns[0].Item.PurchasePrice);
        Assert.Equal(["Chris"], GameApi.Characters.Where(c => Tables.Ours(c.Id)).Select(c => c.Name));
    }
}
