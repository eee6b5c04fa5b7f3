/*
 * Checks the preloader's building blocks. Tables.Tune fills or scales a per-weapon table for an
 * added gun, and Score, Price, Steepness and Curve turn stats into prices. Apply writes a plan of
 * field values and restores them when a write fails. Shape finds arrays built with a given literal
 * row count, Roster plans the new characters, Bundle packs and unpacks the cache, and Re5Folder
 * finds the install.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using BepInEx;
using Xunit;
using static RE5Arsenal.Tests.Host;

namespace RE5Arsenal.Tests;

// The rules the preloader's jobs rest on.
public class RulesTests
{
    [Fact]
    public void TuneReplacesAnUntunedTableByTheGunsOwnValues()
    {
        // With tuned false, every entry takes one value whatever was there: Capacity takes the
        // clip 20, Interval 0.25 and Reload 2 come out ×30 as 7.5 and 60, Maximum becomes 1, Far
        // 1.0 and PowerPrice 0.
        Assert.Equal(new[] { 1, 1 }, Tables.Tune("Maximum", new[] { 5, 5 }, false, 20, 0.25f, 2f));
        Assert.Equal(new[] { 20, 20 }, Tables.Tune("Capacity", new[] { 10, 15 }, false, 20, 0.25f, 2f));
        Assert.Equal(new[] { 7.5, 7.5 }, Tables.Tune("Interval", new[] { 14.0, 12.0 }, false, 20, 0.25f, 2f));
        Assert.Equal(new[] { 60.0 }, Tables.Tune("Reload", new[] { 50.0 }, false, 20, 0.25f, 2f));
        Assert.Equal(new[] { 1.0, 1.0 }, Tables.Tune("Far", new[] { 1.2, 1.5 }, false, 20, 0.25f, 2f));
        Assert.Equal(new[] { 0, 0 }, Tables.Tune("PowerPrice", new[] { 9000, 12000 }, false, 20, 0.25f, 2f));
    }

    [Fact]
    public void TuneScalesATunedTableFromItsFirstEntry()
    {
        // 10 → clip 20 doubles every entry; zero and 0x8000 or more stay; none drops below 1.
        Assert.Equal(new[] { 20, 30, 0, 0x8000 }, Tables.Tune("Capacity", new[] { 10, 15, 0, 0x8000 }, true, 20, 0.25f, 2f));
        // A clip of 1 over a first entry of 100 scales by 0.01, so 260 becomes 2.6, rounded to 3.
        Assert.Equal(new[] { 1, 3 }, Tables.Tune("Capacity", new[] { 100, 260 }, true, 1, 0.25f, 2f));
        // Interval scales by 7.5 ÷ 10, the first entry's share, so 20 becomes 15.
        Assert.Equal(new[] { 7.5, 15.0 }, Tables.Tune("Interval", new[] { 10.0, 20.0 }, true, 20, 0.25f, 2f));
        // Tuned power, prices and maximum keep the copied curve.
        Assert.Equal(new[] { 1.0, 1.3 }, Tables.Tune("Power", new[] { 1.0, 1.3 }, true, 20, 0.25f, 2f));
        Assert.Equal(new[] { 5 }, Tables.Tune("Maximum", new[] { 5 }, true, 20, 0.25f, 2f));
    }

    [Fact]
    public void PriceFollowsTheScoreAlongTheSameAmmoCurve()
    {
        // 100 × √(10 ÷ 0.5) = 100 × √20.
        Assert.Equal(100 * Math.Sqrt(20), Tables.Score(100, 1, 1, 10, 0.5f), 6);
        // Pellets, burst and the interval have floors.
        Assert.Equal(Tables.Score(100, 1, 1, 10, 0.05f), Tables.Score(100, 0, 0, 10, 0.01f));
        // √(10000 · 1 · 10000) = 10000; √(8000 · 2 · 8000) ≈ 11313.7 → 11500.
        Assert.Equal(10000, Tables.Price(10000, 5, 5, 1, 10000));
        Assert.Equal(11500, Tables.Price(8000, 10, 5, 1, 8000));

        (double, int)[] line = [(100, 1000), (200, 2000), (400, 4000)];
        // Price is ten times score at every point, which gives slope 1 in log-log, so the curve
        // reads 3000 at 300.
        Assert.Equal(1, Tables.Steepness(line), 6);
        Assert.Equal(3000, Tables.Curve(line, 1, 300), 6);
        // Too few samples or no spread give 1; a steep fit is held at 3, a flat one at 0.5.
        Assert.Equal(1, Tables.Steepness([(100, 1000), (0, 5000)]));
        Assert.Equal(1, Tables.Steepness([(100, 1000), (100, 5000)]));
        Assert.Equal(3, Tables.Steepness([(100, 10), (200, 100000)]));
        Assert.Equal(0.5, Tables.Steepness([(100, 1000), (200, 1001)]));
        // With only a zero-price sample there is nothing to fit, and Curve throws.
        Assert.Throws<InvalidOperationException>(() => Tables.Curve([(100, 0)], 1, 100));
    }

    /// <summary>
    /// Static fields for Apply to write; fixedRows is readonly, so writing it is expected to fail
    /// after first has been written.
    /// </summary>
    static int[] first = [1];
    static readonly int[] fixedRows = [2];
    static int[] third = [3];

    [Fact]
    public void ApplyPutsBackWhatItWroteWhenAWriteFails()
    {
        FieldInfo Field(string name) => typeof(RulesTests).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        var plan = new List<(FieldInfo, Array, Array)>
        {
            (Field(nameof(first)), first, new[] { 1, 10 }),
            (Field(nameof(fixedRows)), fixedRows, new[] { 2, 20 }),
            (Field(nameof(third)), third, new[] { 3, 30 }),
        };
        // After the failure at fixedRows, first must hold its old contents again and third its
        // original ones.
        Assert.ThrowsAny<Exception>(() => Tables.Apply(plan));
        Assert.Equal(new[] { 1 }, first);
        Assert.Equal(new[] { 3 }, third);
    }

    [Fact]
    public void ShapeFindsTheTablesCreatedWithALiteralRowCount()
    {
        // Static arrays in StandIn created with a literal 17 rows number 18, including
        // RetailTune.Far and HeldWeaponRules.lengths; only the character list is created with 7.
        var weapons = Shape.ArraysWithRows(StandIn, 17);
        Assert.Equal(18, weapons.Count);
        Assert.Contains("RE4Company.RetailTune.Far", weapons);
        Assert.Contains("RE4Company.HeldWeaponRules.lengths", weapons);
        Assert.Equal(["RE4Company.PlayableCharacters.All"], Shape.ArraysWithRows(StandIn, 7));
        // Inner arrays built while filling the rows are not tables.
        Assert.DoesNotContain(Shape.ArraysWithRows(StandIn, 5), t => t.StartsWith("RE4Company.RetailTune"));
    }

    [Fact]
    public void RosterCopiesEachMemberFromItsAliasWithTheRightVoice()
    {
        var re4 = LoadRE4(Folder());
        // Planning with Cast.All adds Chris and Sheva after the seven stock characters; plan[0]
        // holds the character rows and plan[1] the voice waves.
        var plan = Roster.Plan(re4, null, Cast.All);
        var (cast, waves) = (plan[0].rows, (int[][])plan[1].rows);
        var stock = Rows(re4, "CharacterGrunts", "waves").Cast<int[]>().ToArray();

        Assert.Equal(["Chris", "Sheva"], cast.Cast<object>().Skip(7).Select(c => (string)Get(c, "Name")));
        // Sheva's bank is copied from stock row 1.
        Assert.Equal(Get(Rows(re4, "PlayableCharacters")[1], "Bank"), Get(cast.GetValue(8), "Bank"));
        // Characters past the voice table's end fall back to the first entry; Chris (pl00) takes
        // the first, Sheva Ada's.
        Assert.Equal(new[] { stock[0], stock[1], stock[2], stock[3], stock[4], stock[0], stock[0], stock[0], stock[1] }, waves);
        // Nothing is written until the plan is applied.
        Assert.Equal(7, Rows(re4, "PlayableCharacters").Length);

        // Plan rejects an alias that names no character, an alias with no voice entry, a member
        // already in the roster, and a set of known tables that differs from those found.
        Assert.Contains("no character named", Assert.Throws<InvalidOperationException>(() => Roster.Plan(re4, null, [("Jill", "Rebecca", "", "")])).Message);
        Assert.Contains("no voice entry for Wesker", Assert.Throws<InvalidOperationException>(() => Roster.Plan(re4, null, [("Jill", "Wesker", "", "")])).Message);
        Assert.Contains("already installed", Assert.Throws<InvalidOperationException>(() => Roster.Plan(re4, null, [("Leon", "Ada", "", "")])).Message);
        Assert.Contains("per-character tables changed", Assert.Throws<InvalidOperationException>(() => Roster.Plan(re4, new HashSet<string> { "RE4Company.PlayableCharacters.All", "RE4Company.Extra.Faces" }, Cast.All)).Message);
        // An empty cast with an empty table set gives an empty plan.
        Assert.Empty(Roster.Plan(re4, new HashSet<string>(), []));
    }

    [Fact]
    public void BundlePacksTheCacheAndUnpacksItOncePerStamp()
    {
        var run = Folder();
        var cache = Directory.CreateDirectory(Path.Combine(run, "old cache")).FullName;
        // The json stores the absolute cache path with its backslashes escaped, which Unpack
        // rewrites to the new folder.
        File.WriteAllText(Path.Combine(cache, "stamp.txt"), "v1");
        Directory.CreateDirectory(Path.Combine(cache, "models"));
        File.WriteAllText(Path.Combine(cache, "models", "gun.json"), "{\"file\": \"" + cache.Replace("\\", "\\\\") + "/models/gun.png\"}");
        File.WriteAllBytes(Path.Combine(cache, "models", "gun.png"), [1, 2, 3]);
        var file = Path.Combine(run, "RE5Gameplay.assets");
        Bundle.Pack(cache, file);

        var fresh = Path.Combine(run, "new cache");
        // Unpack returns true when it writes the bundle's files.
        Assert.True(Bundle.Unpack(file, fresh));
        // The cache folder written into json files follows the bundle to where it is unpacked.
        Assert.Equal("{\"file\": \"" + fresh + "/models/gun.png\"}", File.ReadAllText(Path.Combine(fresh, "models", "gun.json")));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(fresh, "models", "gun.png")));
        // The same stamp again unpacks nothing; a missing bundle neither.
        File.Delete(Path.Combine(fresh, "models", "gun.png"));
        // The unpacked stamp matches the bundle's, so nothing is rewritten and the deleted png
        // stays gone.
        Assert.False(Bundle.Unpack(file, fresh));
        Assert.False(File.Exists(Path.Combine(fresh, "models", "gun.png")));
        Assert.False(Bundle.Unpack(Path.Combine(run, "none.assets"), fresh));

        // Entries that would land outside the cache are skipped; a bundle without a stamp is refused.
        var hostile = Path.Combine(run, "hostile.assets");
        using (var zip = ZipFile.Open(hostile, ZipArchiveMode.Create))
        {
            using (var w = new StreamWriter(zip.CreateEntry("stamp.txt").Open())) w.Write("v2");
            using (var w = new StreamWriter(zip.CreateEntry("../escaped.txt").Open())) w.Write("x");
        }
        // The new stamp v2 is unpacked, but the ../ entry must not be written above the cache.
        Assert.True(Bundle.Unpack(hostile, fresh));
        Assert.False(File.Exists(Path.Combine(run, "escaped.txt")));
        var unstamped = Path.Combine(run, "unstamped.assets");
        using (var zip = ZipFile.Open(unstamped, ZipArchiveMode.Create)) zip.CreateEntry("models/a.r4m");
        // A bundle without stamp.txt throws InvalidDataException.
        Assert.Throws<InvalidDataException>(() => Bundle.Unpack(unstamped, fresh));
    }

    [Fact]
    public void Re5FolderTakesTheConfiguredInstallThenTheOneBesideTheGame()
    {
        var run = Folder();
        // With no config file, the configured path is empty.
        Assert.Equal("", Re5Folder.Configured(Paths.ConfigPath));
        Directory.CreateDirectory(Paths.ConfigPath);
        // Lines starting with ## are skipped, spaces around the value are trimmed, and only the
        // first = splits key from value, so the value keeps its own = x.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Re5Folder.ConfigFile), "[RE5]\n## InstallFolder is a path\n  InstallFolder =  /games/re5 = x \n");
        Assert.Equal("/games/re5 = x", Re5Folder.Configured(Paths.ConfigPath));
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Re5Folder.ConfigFile), "[RE5]\n");
        Assert.Equal("", Re5Folder.Configured(Paths.ConfigPath));

        var game = Directory.CreateDirectory(Path.Combine(run, "common", "Lethal")).FullName;
        var beside = Directory.CreateDirectory(Path.Combine(run, "common", "Resident Evil 5", "nativePC_MT", "Image", "Archive")).FullName;
        var configured = Directory.CreateDirectory(Path.Combine(run, "mine", "nativePC_MT", "Image", "Archive")).FullName;
        // A configured folder with nativePC_MT/Image/Archive wins; an empty or missing one falls
        // back to the sibling folder under the game's parent, here common.
        Assert.Equal(configured, Re5Folder.Archives(Path.Combine(run, "mine"), game));
        Assert.Equal(Path.GetFullPath(beside), Path.GetFullPath(Re5Folder.Archives("", game)));
        Assert.Equal(Path.GetFullPath(beside), Path.GetFullPath(Re5Folder.Archives(Path.Combine(run, "nowhere"), game)));
        // When that sibling does not exist either, the result is null.
        Assert.Null(Re5Folder.Archives("", run));
    }
}
