/*
 * Hooks assembly loading rather than rewriting DLLs, as TargetDLLs is empty and Patch is a no-op.
 * When an RE4Company assembly loads, the gun tables and then the character tables are checked
 * against its bytecode and replaced, with the character stage adding only members whose files
 * exist. Each stage catches its own failure, so one failing leaves the other running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using Mono.Cecil;

namespace RE5Arsenal;

public static class Preload
{
  static readonly ManualLogSource Log = Logger.CreateLogSource("RE5Gameplay");
  static readonly HashSet<Assembly> seen = [];
  static string failure;
  static string castFailure;

  public static IEnumerable<string> TargetDLLs { get; } = Array.Empty<string>();
  public static void Patch(AssemblyDefinition assembly) { }
  public static void Initialize()
  {
    AppDomain.CurrentDomain.AssemblyLoad += OnLoad;
  }

  static void OnLoad(object sender, AssemblyLoadEventArgs args)
  {
    try
    {
      var re4 = args.LoadedAssembly;
      // The trailing comma matches the simple name exactly, since FullName continues with ",
      // Version=..."; an assembly named RE4CompanyTools, for example, is skipped.
      if (!re4.FullName.StartsWith("RE4Company,", StringComparison.Ordinal)) return;
      // Add returns false for an assembly already handled, so its tables are replaced only once.
      if (seen.Add(re4))
      {
        try
        {
          HashSet<string> detected = null;
          try { detected = Shape.ArraysWithRows(re4.Location, Tables.Rows(re4)); }
          catch (Exception ex)
          { Log.LogWarning("RE4Gameplay's table layout could not be checked, continuing: " + ex.Message); }

          Tables.Apply(Tables.Plan(re4, detected));
        }
        catch (Exception ex) { failure = ex.ToString(); }
        try
        {
          try
          {
            if (Bundle.Unpack(Path.Combine(Path.GetDirectoryName(typeof(Preload).Assembly.Location), "RE5Gameplay.assets"), Path.Combine(Paths.CachePath, "RE5Gameplay")))
              Log.LogInfo("RE5 models and sounds unpacked from RE5Gameplay.assets.");
          }
          catch (Exception ex) { Log.LogWarning("RE5Gameplay.assets could not be unpacked; looking for an installed Resident Evil 5 instead: " + ex.Message); }
          var archives = Re5Folder.Archives(Re5Folder.Configured(Paths.ConfigPath), Paths.GameRootPath);
          var models = Path.Combine(Paths.CachePath, "RE5Gameplay", "models");
          // A member needs either its unpacked model or, if an RE5 install was found, its archive,
          // so a failed unpack falls back to the game's own files.
          var members = Cast.All.Where(m => File.Exists(Path.Combine(models, m.body + ".r4m")) || archives is not null && File.Exists(Path.Combine(archives, m.remake + ".arc"))).ToList();
        // Left null when the check throws; Roster.Plan then skips its layout test.
        HashSet<string> castDetected = null;
        try { castDetected = Shape.ArraysWithRows(re4.Location, Roster.Rows(re4)); }
        catch (Exception ex) { Log.LogWarning("RE4Gameplay's character layout could not be checked, continuing: " + ex.Message); }

        Tables.Apply(Roster.Plan(re4, castDetected, members));
        } catch (Exception ex) { castFailure = ex.ToString(); }
      }
      if (failure is not null)
        Log.LogError("RE5 guns not added, RE4Gameplay left unchanged: " + failure);
      if (castFailure is not null)
        Log.LogError("RE5 characters not added, RE4Gameplay's characters left unchanged: " + castFailure);
    }
    catch (Exception ex) { Log.LogError(ex); }
  }
}
