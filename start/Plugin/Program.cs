// Does the mod loader's part for the plugin: sets BepInEx's folders, starts the RE4Gameplay
// stand-in with its asset folder and lists it among the loaded plugins, loads every .dll in
// <run folder>/plugins (as BepInEx loads its plugins folder; the Wesley's Moons stand-in goes there),
// creates a GameObject with the real Plugin component so Unity's Awake runs, then runs a few frames
// of the stand-in game loop.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using ResidentEvil.API;
using UnityEngine;

var run = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "re5gameplay-plugin"));
Paths.CachePath = Path.Combine(run, "cache");
Paths.ConfigPath = Path.Combine(run, "config");
Paths.GameRootPath = Path.Combine(run, "game");
Console.WriteLine("BepInEx folders under " + run);

RE4Company.Plugin.AssetPath = Path.Combine(AppContext.BaseDirectory, "RE4Gameplay");
Chainloader.PluginInfos["re4company.overhaul"] = new PluginInfo
{
    Metadata = new BepInPlugin("re4company.overhaul", "RE4Gameplay", "0.35.1"),
    Location = typeof(RE4Company.Plugin).Assembly.Location,
};
var plugins = Path.Combine(run, "plugins");
if (Directory.Exists(plugins))
    foreach (var dll in Directory.GetFiles(plugins, "*.dll"))
    {
        Console.WriteLine("Loading " + dll);
        Assembly.LoadFrom(dll);
    }
new GameObject("RE4Gameplay").AddComponent<RE4Company.Plugin>();
new GameObject("RE5Gameplay").AddComponent<RE5Arsenal.Plugin>();
HostLoop.Frames(5);

Console.WriteLine("Add-on API modules: " + string.Join(", ", GameApi.Modules));
foreach (var weapon in GameApi.Weapons)
    Console.WriteLine($"  {weapon.Id,-40} {weapon.Name,-22} price {weapon.Item.PurchasePrice,8}");
foreach (var character in GameApi.Characters)
    Console.WriteLine($"  {character.Id,-40} {character.Name}");
