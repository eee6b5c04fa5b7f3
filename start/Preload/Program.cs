// Does the mod loader's part for the preloader: sets BepInEx's folders, calls Preload.Initialize(),
// then loads RE4Gameplay's assembly (the RE4Company stand-in) from its file as the game does, so
// the assembly-load hook runs, and prints the weapon table and the roster that result.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;

var run = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "re5gameplay-start"));
Paths.CachePath = Path.Combine(run, "cache");
Paths.ConfigPath = Path.Combine(run, "config");
Paths.GameRootPath = Path.Combine(run, "game");
Console.WriteLine("BepInEx folders under " + run);

RE5Arsenal.Preload.Initialize();
var re4 = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "RE4Company.dll"));

object[] Rows(string type) => ((Array)re4.GetType("RE4Company." + type, true).GetField("All").GetValue(null)).Cast<object>().ToArray();
object Get(object row, string field) => row.GetType().GetField(field).GetValue(row);

var weapons = Rows("WeaponSpec");
Console.WriteLine($"{weapons.Length} weapons:");
for (var i = 0; i < weapons.Length; i++)
    Console.WriteLine($"{i,3} {Get(weapons[i], "Name"),-26} capacity {Get(weapons[i], "Capacity"),4}  power {Get(weapons[i], "Power"),6}  price {Get(weapons[i], "Price"),8}");
var cast = Rows("PlayableCharacters");
Console.WriteLine($"{cast.Length} characters: " + string.Join(", ", cast.Select(c => $"{Get(c, "Kind")} {Get(c, "Name")} ({Get(c, "Bank")})")));
