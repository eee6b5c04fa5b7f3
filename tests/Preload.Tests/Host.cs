using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using Mono.Cecil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RE5Arsenal.Tests;

/// <summary>Does the mod loader's part once, as the start does, and gives each test fresh folders
/// and a fresh copy of the RE4Gameplay stand-in, loaded from its own file so that the preloader's
/// assembly-load hook sees a new RE4Gameplay each time.</summary>
static class Host
{
    public static readonly List<string> Log = [];

    static Host()
    {
        BepInEx.Logging.Logger.Listeners.Add((_, _, text) => Log.Add(text));
        Preload.Initialize();
    }

    public static string Folder()
    {
        var run = Directory.CreateTempSubdirectory("re5gameplay-test").FullName;
        Paths.CachePath = Path.Combine(run, "cache");
        Paths.ConfigPath = Path.Combine(run, "config");
        Paths.GameRootPath = Path.Combine(run, "game");
        Log.Clear();
        // Each test is a new start of the game: no failure stored by an earlier one.
        foreach (var stored in new[] { "failure", "castFailure" })
            typeof(Preload).GetField(stored, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return run;
    }

    public static string StandIn => Path.Combine(AppContext.BaseDirectory, "RE4Company.dll");

    public static Assembly LoadRE4(string run, Action<ModuleDefinition> edit = null)
    {
        var file = Path.Combine(run, "RE4Company.dll");
        using (var module = ModuleDefinition.ReadModule(StandIn))
        {
            edit?.Invoke(module);
            module.Write(file);
        }
        return new AssemblyLoadContext(run).LoadFromAssemblyPath(file);
    }

    public static object[] Rows(Assembly re4, string type, string field = "All") =>
        ((Array)re4.GetType("RE4Company." + type, true).GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Cast<object>().ToArray();

    public static object Get(object row, string field) => row.GetType().GetField(field).GetValue(row);
}
