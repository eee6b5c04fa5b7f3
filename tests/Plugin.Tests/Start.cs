using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RE5Arsenal.Tests;

/// <summary>The plugin's start, as start/Plugin does the mod loader's part: once for the whole test
/// run, since its Harmony patches stay for the life of the process. Before it, every test class's
/// <c>static void Lay(string run)</c> puts what the run folder holds at the start (a cache as a
/// conversion leaves it, the plugins folder's dlls); a nested class's runs after every top-level one's.</summary>
static class Start
{
    public static readonly List<string> Log = [];
    public static readonly string Run = Directory.CreateTempSubdirectory("re5gameplay-plugin").FullName;
    /// <summary>The plugin's conversion cache.</summary>
    public static string Cache => Path.Combine(Paths.CachePath, "RE5Gameplay");

    static Start()
    {
        Paths.CachePath = Path.Combine(Run, "cache");
        Paths.ConfigPath = Path.Combine(Run, "config");
        Paths.GameRootPath = Path.Combine(Run, "game");
        Directory.CreateDirectory(Cache);
        foreach (var lay in typeof(Start).Assembly.GetTypes().OrderBy(t => t.IsNested).ThenBy(t => t.FullName).Select(t => t.GetMethod("Lay", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, [typeof(string)])).Where(m => m != null))
            lay.Invoke(null, [Run]);
        BepInEx.Logging.Logger.Listeners.Add((_, source, text) => { if (source == "RE5Gameplay") Log.Add(text); });

        RE4Company.Plugin.AssetPath = Path.Combine(AppContext.BaseDirectory, "RE4Gameplay");
        Chainloader.PluginInfos["re4company.overhaul"] = new PluginInfo
        {
            Metadata = new BepInPlugin("re4company.overhaul", "RE4Gameplay", "0.35.1"),
            Location = typeof(RE4Company.Plugin).Assembly.Location,
        };
        if (Directory.Exists(Path.Combine(Run, "plugins")))
            foreach (var dll in Directory.GetFiles(Path.Combine(Run, "plugins"), "*.dll")) Assembly.LoadFrom(dll);
        new GameObject("RE4Gameplay").AddComponent<RE4Company.Plugin>();
        new GameObject("RE5Gameplay").AddComponent<RE5Arsenal.Plugin>();
        HostLoop.Frames(5);
    }

    /// <summary>Starts the plugin, the first time it is called.</summary>
    public static void Plugin() { }
}
