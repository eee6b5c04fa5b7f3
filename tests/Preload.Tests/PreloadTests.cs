/*
 * Drives the preloader as the game would. Each test loads the game assembly with Host's LoadRE4
 * from a fresh run folder, optionally editing it with Mono.Cecil first, then reads its static
 * tables back with Rows and Get and its messages from Log. The tests check that the added guns
 * follow the 17 stock weapons with their prices and that the roster grows only when a bundle or a
 * configured install supplies models. They also check that a second load event grows nothing and
 * that an unknown table layout leaves every table as it was.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using BepInEx;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;
using static RE5Arsenal.Tests.Host;

namespace RE5Arsenal.Tests;

// The preloader's jobs, each through the assembly-load hook as the game triggers it.
public class PreloadTests
{
    static string[] Stock(Assembly re4) => Rows(re4, "WeaponSpec").Take(17).Select(w => (string)Get(w, "Name")).ToArray();

    [Fact]
    public void LoadingRE4GameplayAddsTheGunsAfterTheStockOnesWithTheirPrices()
    {
        var re4 = LoadRE4(Folder());
        var rows = Rows(re4, "WeaponSpec");

        // 17 stock rows plus one per added gun.
        Assert.Equal(17 + Guns.All.Length, rows.Length);
        Assert.Equal("Handgun", Get(rows[0], "Name"));
        Assert.Equal(Guns.All.Select(g => g.Name), rows.Skip(17).Select(w => (string)Get(w, "Name")));
        // The first added gun, row 17, is free.
        Assert.Equal(0, Get(rows[17], "Price"));
        foreach (var (gun, price) in Guns.Prices)
            Assert.Equal(price, Get(rows.Single(w => (string)Get(w, "Name") == gun), "Price"));
        // Every per-weapon table grew with the weapons, the prices with them.
        Assert.Equal(rows.Length, Rows(re4, "ShopRules", "prices").Length);
        Assert.Equal(rows.Skip(17).Select(w => Get(w, "Price")), Rows(re4, "ShopRules", "prices").Skip(17));
        // Without models or an install, the roster stays as it was.
        Assert.Equal(7, Rows(re4, "PlayableCharacters").Length);
        Assert.DoesNotContain(Log, l => l.StartsWith("RE5 "));
    }

    /// <summary>
    /// Chris must be the eighth character, with kind 7 and bank pl00, and the voice table must grow
    /// to match, his entry being the very same array as the first.
    /// </summary>
    static void AssertChrisJoined(Assembly re4)
    {
        var cast = Rows(re4, "PlayableCharacters");
        var waves = Rows(re4, "CharacterGrunts", "waves");
        Assert.Equal(8, cast.Length);
        Assert.Equal(("Chris", 7, "pl00"), ((string)Get(cast[7], "Name"), (int)Get(cast[7], "Kind"), (string)Get(cast[7], "Bank")));
        Assert.Equal(cast.Length, waves.Length);
        Assert.Same(waves[0], waves[7]);
    }

    [Fact]
    public void ABundleBesideThePreloaderBringsChrisWithHisVoice()
    {
        var run = Folder();
        var packed = Directory.CreateDirectory(Path.Combine(run, "packed")).FullName;
        // The stamp holds the run folder, which is new each run, so the bundle counts as new and
        // is unpacked.
        File.WriteAllText(Path.Combine(packed, "stamp.txt"), run);
        Directory.CreateDirectory(Path.Combine(packed, "models"));
        File.WriteAllText(Path.Combine(packed, "models", "chris.r4m"), "model");
        // The bundle sits beside the preloader's own assembly, and the finally block deletes it so
        // later tests see no bundle.
        var bundle = Path.Combine(Path.GetDirectoryName(typeof(Preload).Assembly.Location), "RE5Gameplay.assets");
        Bundle.Pack(packed, bundle);
        try
        {
            AssertChrisJoined(LoadRE4(run));
            Assert.True(File.Exists(Path.Combine(Paths.CachePath, "RE5Gameplay", "models", "chris.r4m")));
            Assert.Contains("RE5 models and sounds unpacked from RE5Gameplay.assets.", Log);
        }
        finally { File.Delete(bundle); }
    }

    [Fact]
    public void AnInstallFolderInTheConfigBringsChris()
    {
        var run = Folder();
        var archives = Directory.CreateDirectory(Path.Combine(run, "RE5", "nativePC_MT", "Image", "Archive")).FullName;
        // An empty archive with this name is enough for Chris to join.
        File.WriteAllText(Path.Combine(archives, "uPl00ChrisNormal.arc"), "");
        Directory.CreateDirectory(Paths.ConfigPath);
        // InstallFolder points at the folder that holds nativePC_MT.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "evnonor.re5gameplay.cfg"), "[RE5]\nInstallFolder = " + Path.Combine(run, "RE5") + "\n");

        AssertChrisJoined(LoadRE4(run));
    }

    [Fact]
    public void ASecondLoadEventGrowsNothingTwice()
    {
        var re4 = LoadRE4(Folder());
        // The private static hook is called by reflection with the already loaded assembly, as a
        // second load event would call it.
        var hook = typeof(Preload).GetMethod("OnLoad", BindingFlags.NonPublic | BindingFlags.Static);

        hook.Invoke(null, [null, new AssemblyLoadEventArgs(re4)]);

        Assert.Equal(17 + Guns.All.Length, Rows(re4, "WeaponSpec").Length);
        // RetailTune.Far is another per-weapon table and must not have grown a second time either.
        Assert.Equal(17 + Guns.All.Length, Rows(re4, "RetailTune", "Far").Length);
    }

    [Fact]
    public void AStandInWithAnotherTableLayoutIsLeftUnchangedAndTheLogSaysWhy()
    {
        // One more per-weapon table than the preloader knows: a static array of 17 rows.
        var re4 = LoadRE4(Folder(), module =>
        {
            // Builds RE4Company.Extra with a static int[] Table that its static constructor
            // creates as new int[17], so it looks like a per-weapon table the preloader does not
            // know.
            var extra = new TypeDefinition("RE4Company", "Extra", Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Abstract | Mono.Cecil.TypeAttributes.Sealed, module.TypeSystem.Object);
            var table = new FieldDefinition("Table", Mono.Cecil.FieldAttributes.Public | Mono.Cecil.FieldAttributes.Static, new ArrayType(module.TypeSystem.Int32));
            extra.Fields.Add(table);
            var constructor = new MethodDefinition(".cctor", Mono.Cecil.MethodAttributes.Private | Mono.Cecil.MethodAttributes.Static | Mono.Cecil.MethodAttributes.HideBySig | Mono.Cecil.MethodAttributes.SpecialName | Mono.Cecil.MethodAttributes.RTSpecialName, module.TypeSystem.Void);
            var il = constructor.Body.GetILProcessor();
            il.Emit(OpCodes.Ldc_I4_S, (sbyte)17);
            il.Emit(OpCodes.Newarr, module.TypeSystem.Int32);
            il.Emit(OpCodes.Stsfld, table);
            il.Emit(OpCodes.Ret);
            extra.Methods.Add(constructor);
            module.Types.Add(extra);
        });

        // Every table stays at 17 rows, and the log names the new table as the reason.
        Assert.Equal(17, Rows(re4, "WeaponSpec").Length);
        Assert.Equal(17, Rows(re4, "ShopRules", "prices").Length);
        Assert.Contains(Log, l => l.StartsWith("RE5 guns not added, RE4Gameplay left unchanged") && l.Contains("per-weapon tables changed (new: RE4Company.Extra.Table;"));
    }
}
