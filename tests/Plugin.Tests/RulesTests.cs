/*
 * Checks the pure rule functions the plugin uses, with no round running: reading and cycling the
 * loaded rounds, crate rolls, the version marker, prices and scores, the stun rod's reach, burst
 * and kick timing, where the look ray meets the sight glass, the case grid with its saved text,
 * and id and name keys.
 */
using System;
using System.Linq;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The host-free rules the plugin's jobs rest on: rounds, markers, prices, hits, shot timing and the case ledger</summary>
public class RulesTests
{
    /// <summary>
    /// The prefix each saved entry carries before its round name.
    /// </summary>
    const string Loads = Guns.RoundsLoaded;

    [Fact]
    public void RoundsLoadFromTheLastSavedEntryCycleOverCarriedOnesAndComeFromTopCrateRolls()
    {
        // With no saved entries the result is the first round, Explosive rounds.
        Assert.Equal("Explosive rounds", Guns.Loaded(null));
        Assert.Equal("Flash rounds", Guns.Loaded([Loads + "Acid rounds", "other", Loads + "Flash rounds", "re5gameplay.slots"]));
        // The last entry wins even when it names no round; the fallback is then the first round, not an earlier entry.
        Assert.Equal("Explosive rounds", Guns.Loaded([Loads + "Acid rounds", Loads + "Bogus"]));
        // An upper-cased entry is not read as a loaded round, so the fallback applies.
        Assert.Equal("Explosive rounds", Guns.Loaded(["RE5GAMEPLAY.ROUND:Acid rounds"]));

        // Next skips rounds with no count carried: Explosive goes to Acid, Acid to Flash, and
        // Flash wraps back to Acid.
        Func<string, int> acidAndFlash = r => r is "Acid rounds" or "Flash rounds" ? 3 : 0;
        Assert.Equal("Acid rounds", Guns.Next("Explosive rounds", acidAndFlash));
        Assert.Equal("Flash rounds", Guns.Next("Acid rounds", acidAndFlash));
        Assert.Equal("Acid rounds", Guns.Next("Flash rounds", acidAndFlash));
        // When the only round carried is the current one, there is nothing to switch to and Next
        // returns null.
        Assert.Null(Guns.Next("Acid rounds", r => r == "Acid rounds" ? 5 : 0));
        // An unknown current round still finds the one carried round.
        Assert.Equal("Explosive rounds", Guns.Next("Bogus", r => r == "Explosive rounds" ? 1 : 0));

        // Of rolls 0 to 100, only 98, 99 and 100 put ammo in a crate; 98 gives rockets only and 99
        // rounds only.
        Assert.Equal([98, 99, 100], Enumerable.Range(0, 101).Where(r => Guns.RoundsInCrate(r) || Guns.RocketsInCrate(r)));
        Assert.True(Guns.RocketsInCrate(98) && !Guns.RoundsInCrate(98) && Guns.RoundsInCrate(99) && !Guns.RocketsInCrate(99));
    }

    [Fact]
    public void TheMarkerCarriesTheGunCountAndKnownReadsItBackClamped()
    {
        // The marker is re5gameplay, one space, then the gun count, 29 here.
        Assert.Equal("re5gameplay 29", Guns.Marker);
        Assert.Equal(29, Guns.Known(Guns.Marker));
        Assert.Equal(5, Guns.Known("re5gameplay 5"));
        // Counts above the gun list are clamped to its length; null, zero, negatives, non-numbers,
        // a missing space or another prefix all read as 0.
        Assert.Equal(Guns.All.Length, Guns.Known("re5gameplay 100"));
        foreach (var bad in new[] { null, "re5gameplay 0", "re5gameplay -3", "re5gameplay x", "re5gameplay5", "other 5" })
            Assert.Equal(0, Guns.Known(bad));
    }

    [Fact]
    public void PricesFollowTheUnlimitedAmmoRuleAndTheScoreCurve()
    {
        Assert.Equal(90000, Guns.UnlimitedAmmoPrice("Flamethrower", 45000));
        Assert.Equal(30000, Guns.UnlimitedAmmoPrice("Px4", 11500));
        Assert.Equal(32000, Guns.UnlimitedAmmoPrice("X", 16250)); // 32.5 rounds to even
        Assert.Equal(650000, Guns.UnlimitedAmmoPrice("RPG-7 NVS", 75000));

        // The expected values fit power × √(pellets × burst × clip ÷ interval): 10 × √(16 ÷ 0.25)
        // = 80. Pellets and burst of 0 give the same as 1, and with clip 0 and interval 0.01 the
        // result is 10 × √(1 ÷ 0.05).
        Assert.Equal(80, Tables.Score(10, 1, 1, 16, 0.25f), 9);
        Assert.Equal(80, Tables.Score(10, 0, 0, 16, 0.25f), 9);
        Assert.Equal(10 * Math.Sqrt(1 / 0.05), Tables.Score(10, 1, 1, 0, 0.01f), 5);

        // The expected values fit √(10000 × 4 ÷ 1 × 0.5 × 5000) = 10000, rounded to a multiple of
        // 500.
        Assert.Equal(10000, Tables.Price(10000, 4, 1, 0.5, 5000));
        Assert.Equal(10500, Tables.Price(10250, 1, 1, 1, 10250)); // 20.5 steps of 500 round away from zero

        (double, int)[] peers = [(1, 100), (10, 10000), (5, 0)];
        // The expected values match a slope fitted in log-log space over pairs with a positive
        // price: (1, 100) and (10, 10000) rise 2 decades over 1, giving 2, while (5, 0) is left
        // out.
        Assert.Equal(2, Tables.Steepness(peers), 9);
        Assert.Equal(1, Tables.Steepness([(1, 100)]));
        Assert.Equal(1, Tables.Steepness([(4, 100), (4, 900)]));
        // The fitted slope is held between 0.5 and 3: 5 becomes 3, and a near-flat fit becomes
        // 0.5.
        Assert.Equal(3, Tables.Steepness([(1, 100), (10, 10000000)]));
        Assert.Equal(0.5, Tables.Steepness([(1, 100), (10, 110)]));
        // Along the slope-2 curve through 100 at score 1, score 10 gives 100 × 10² = 10000.
        Assert.Equal(10000, Tables.Curve(peers, 2, 10), 6);
    }

    [Fact]
    public void TheRodSwingHitsWithinReachHeightAndArcOrAnywhereClose()
    {
        double Rad(double deg) => deg * Math.PI / 180;
        // The arguments read as forward, sideways and height. Reach ends between 2.2 and 2.25,
        // height between 1.5 and 1.6, and the arc between 69 and 71 degrees either side; a target
        // close by, like (-0.5, 0.5), counts even behind.
        Assert.True(Guns.InSwing(1, 1, 0));
        Assert.True(Guns.InSwing(-0.5, 0.5, 0));
        Assert.False(Guns.InSwing(-1, 0, 0));
        Assert.False(Guns.InSwing(0, 2, 0));
        Assert.True(Guns.InSwing(2.2, 0, 0));
        Assert.False(Guns.InSwing(2.25, 0, 0));
        Assert.True(Guns.InSwing(1, 0, -1.5));
        Assert.False(Guns.InSwing(1, 0, 1.6));
        Assert.False(Guns.InSwing(0.1, 0, -1.6));
        Assert.True(Guns.InSwing(2 * Math.Cos(Rad(69)), -2 * Math.Sin(Rad(69)), 0));
        Assert.False(Guns.InSwing(2 * Math.Cos(Rad(71)), -2 * Math.Sin(Rad(71)), 0));
    }

    [Fact]
    public void ShotsTimeTheFiringFrameAndTheEasedKick()
    {
        // M93R: 3 rounds, 0.4 s; the burst takes 0.12 s, then 0.12 to 0.4 sweeps the clip.
        Assert.Equal(0, Guns.BurstFrame(0.12, 3, 0.4, 10), 9);
        // 0.26 is halfway through the 0.12 to 0.4 sweep, so it is frame 5 of 10.
        Assert.Equal(5, Guns.BurstFrame(0.26, 3, 0.4, 10), 9);
        Assert.Equal(10 * 0.01 / 0.28, Guns.BurstFrame(0.07, 3, 0.4, 10), 9);
        // A single round sweeps the whole 0.4, so 0.2 is frame 5.
        Assert.Equal(5, Guns.BurstFrame(0.2, 1, 0.4, 10), 9);
        // Times before 0 or at the interval's end give -1, as does a burst that takes the whole
        // 0.12 interval.
        Assert.Equal(-1, Guns.BurstFrame(-0.01, 3, 0.4, 10));
        Assert.Equal(-1, Guns.BurstFrame(0.4, 3, 0.4, 10));
        Assert.Equal(-1, Guns.BurstFrame(0.05, 3, 0.12, 10));

        Assert.Equal(7.5, Guns.KickAngle(0.145, 5, 3, 0.4), 1);
        Assert.Equal(50, Guns.KickAngle(0.0125, 100, 1, 0.4), 3);
        Assert.Equal(0.24225, Guns.KickAngle(0.275, 100, 1, 0.4), 4); // ease 0.25, smoothstepped to 0.15625
        // Before 0, and past the kick's span (here 0.31 for a 3-round burst), the angle is 0.
        Assert.Equal(0, Guns.KickAngle(-0.001, 5, 3, 0.4));
        Assert.Equal(0, Guns.KickAngle(0.31, 5, 3, 0.4));
    }

    [Fact]
    public void TheLookRayCrossesTheSightGlassOnlyFromBehindAndStrictlyInside()
    {
        // The ray runs from the first point through the second triple as a step, and the glass
        // lies at z = 0 with half-size 0.05 by 0.05: from (0.01, 0.02, -1) straight ahead, it
        // meets the glass at (0.01, 0.02).
        Assert.Equal((0.01, 0.02), Guns.OnGlass(0.01, 0.02, -1, 0, 0, 1, 0.05, 0.05));
        var slanted = Guns.OnGlass(0, 0, -0.5, 0.02, -0.01, 0.5, 0.05, 0.05)!.Value;
        Assert.Equal(0.02, slanted.X, 12);
        Assert.Equal(-0.01, slanted.Y, 12);
        // The step is not a unit direction: from z = -1, a step of 0.49 stops short of z = 0, so
        // there is no crossing.
        Assert.Null(Guns.OnGlass(0, 0, -1, 0, 0, 0.49, 0.05, 0.05));
        // A ray starting on the glass does not count, nor does one exactly on the edge at 0.05,
        // nor a NaN.
        Assert.Null(Guns.OnGlass(0, 0, 0, 0, 0, 1, 0.05, 0.05));
        Assert.Null(Guns.OnGlass(0.05, 0, -1, 0, 0, 1, 0.05, 0.05));
        Assert.Null(Guns.OnGlass(0, -0.05, -1, 0, 0, 1, 0.05, 0.05));
        Assert.Null(Guns.OnGlass(double.NaN, 0, -1, 0, 0, 1, 0.05, 0.05));
    }

    [Fact]
    public void TheCaseGridWidensWithTheCaseAndItsLedgerReadsBackOnlyWholeEntries()
    {
        // Case sizes map to grid widths as listed; the shown width drops to 3 from 10 columns and
        // the shown height to 3 from 6 rows.
        Assert.Equal([3, 4, 4, 5, 6, 6], new[] { 11, 12, 13, 14, 15, 20 }.Select(Slots.Columns));
        Assert.Equal([8, 9, 3, 3, 4], new[] { 8, 9, 10, 11, 12 }.Select(Slots.ShownColumns));
        Assert.Equal([5, 3, 3], new[] { 5, 6, 9 }.Select(Slots.ShownRows));

        (string, int, int, int, bool, bool, bool)[] items = [("M92F", 1, 0, 0, false, true, false), ("Acid rounds", 12, 3, -2, true, false, true)];
        var text = Slots.Write(items);
        // Each item is seven fields joined by |, with booleans written as 1 or 0, and items are
        // joined by ;.
        Assert.Equal("M92F|1|0|0|0|1|0;Acid rounds|12|3|-2|1|0|1", text);
        Assert.Equal(items, Slots.Read(text));

        Assert.Empty(Slots.Read(null));
        Assert.Empty(Slots.Read(""));
        // A name containing | cannot be split back, so the whole entry is dropped.
        Assert.Empty(Slots.Read(Slots.Write([("A|B", 1, 0, 0, false, false, false)])));
        // Read keeps entries with a name, a count above 0, numeric fields and six or seven fields,
        // a missing seventh reading as false; counts of 0 or -1, letters, five fields or eight
        // fields are dropped.
        var kept = Slots.Read(string.Join(';', "Gun|2|1|1|1|1", "|1|0|0|0|0|0", "Gun|0|0|0|0|0|0", "Gun|-1|0|0|0|0|0",
            "Gun|x|0|0|0|0|0", "Gun|1|a|0|0|0|0", "Gun|1|0|b|0|0|0", "Gun|1|0|0|0", "Gun|1|0|0|0|0|0|0", "Ok|3|0|1|0|0|1"));
        Assert.Equal([("Gun", 2, 1, 1, true, true, false), ("Ok", 3, 0, 1, false, false, true)], kept);
    }

    [Fact]
    public void IdsAndPeopleResolveToTheirKeys()
    {
        // Person drops the parenthesised outfit; PersonKey gives the lower-case key and throws for
        // the lower-case chris.
        Assert.Equal("Sheva", Cast.Person("Sheva (Fairy Tale)"));
        Assert.Equal("Leon", Cast.Person("Leon"));
        Assert.Equal("chris", Cast.PersonKey("Chris (Heavy Metal)"));
        Assert.Equal("sheva", Cast.PersonKey("Sheva"));
        Assert.Throws<InvalidOperationException>(() => Cast.PersonKey("chris"));

        // A weapon id is the prefix, w, a two-digit index, a dot and the name key, so index 1
        // gives w01.h_k_p8.
        Assert.Equal("re5gameplay:w01.h_k_p8", Tables.WeaponId(1));
        Assert.Equal("re5gameplay:w23.samurai_edge_barry", Tables.WeaponId(23));
        Assert.Equal("re5gameplay:c3.upl01shebacos4", Tables.CharacterId(3));
        Assert.True(Tables.Ours(Tables.WeaponId(0)));
        // Ours requires the exact lower-case prefix followed by a colon at the very start.
        foreach (var id in new[] { null, "re5gameplay", "RE5GAMEPLAY:w00.m92f", "mod:re5gameplay:x" })
            Assert.False(Tables.Ours(id));
    }
}
