/*
 * Holds the arsenal's data as static tables keyed by gun name, plus helpers that keep no state of
 * their own: they price unlimited ammunition, read and cycle the Grenade Launcher's loaded round,
 * write and read back a count marker, test stun-rod swing hits, and time burst effects, recoil and
 * sight hits. Every table names guns by the same strings as All's Name column, so renaming a gun
 * means changing each table that lists it. The helpers share constants such as BurstGap and Hello,
 * and the order of Rounds matters: Loaded falls back to its first entry and Next walks it in array
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RE5Arsenal;

// The arsenal: every gun and the data that shapes how it is sold, held and fired.
public static class Guns
{
    // Width and Height are the gun's size in the case; 0 keeps the game's own.
    public static readonly (string Name, string Like, int Capacity, int Power, string Id, int Width, int Height)[] All =
    {
        ("M92F", "Handgun", 10, 28, "02", 0, 0),
        ("H&K P8", "Punisher", 9, 34, "10", 0, 0),
        ("SIG P226", "Handgun", 8, 34, "11", 0, 0),
        ("M93R", "Matilda", 10, 32, "1e", 0, 0),
        ("Ithaca M37", "Shotgun", 6, 21, "04", 0, 0),
        ("M3", "Riot Gun", 5, 27, "16", 0, 0),
        ("Jail Breaker", "Striker", 8, 24, "17", 5, 2),
        ("Hydra", "Striker", 4, 25, "19", 0, 0),
        ("VZ61", "TMP", 50, 14, "03", 0, 0),
        ("H&K MP5", "TMP", 45, 17, "13", 6, 2),
        ("AK-74", "TMP", 30, 25, "1d", 8, 2),
        ("SIG 556", "TMP", 40, 22, "09", 8, 2),
        ("S75", "Rifle", 6, 130, "05", 0, 0),
        ("Dragunov SVD", "Semi-auto Rifle", 7, 120, "20", 0, 0),
        ("H&K PSG-1", "Semi-auto Rifle", 6, 110, "1c", 0, 0),
        ("S&W M29", "Broken Butterfly", 6, 380, "0b", 0, 0),
        ("L. Hawk", "Killer7", 5, 400, "1a", 0, 0),
        ("S&W M500", "Broken Butterfly", 5, 530, "1b", 0, 0),
        ("Gatling Gun", "Chicago Typewriter", 999, 150, "15", 8, 3),
        ("RPG-7 NVS", "Rocket Launcher", 1, 2000, "35", 0, 0),
        ("Grenade Launcher", "Rocket Launcher", 12, 280, "0c", 6, 2),
        ("Px4", "Handgun", 15, 36, "1f", 0, 0),
        ("Samurai Edge", "Blacktail", 15, 38, "29", 0, 0),
        ("Samurai Edge (Barry)", "Punisher", 30, 50, "12", 0, 0),
        ("Longbow", "Krauser Bow", 1, 190, "0f", 0, 0),
        ("Flamethrower", "Chicago Typewriter", 100, 20, "21", 8, 2),
        ("L.T.D.", "Rocket Launcher", 999, 8000, "34", 0, 0),
        ("Stun Rod", "Handgun", 999, 110, "22", 6, 1),
        ("Proximity Bomb", "Handgun", 5, 800, "0a", 3, 3),
    };

    // Values set onto the live gun entries.
    public static readonly (string Gun, string Field, object Value)[] Changes =
    {
        ("Ithaca M37", "Range", 45f),
        ("RPG-7 NVS", "Mode", RocketMode),
        ("RPG-7 NVS", "Ammo", Rockets),
        ("Grenade Launcher", "Mode", "rocket round"),
        ("Grenade Launcher", "Ammo", RoundsAmmo),
        ("Grenade Launcher", "Interval", 0.6f),
        ("Proximity Bomb", "Mode", "rocket"),
        ("Proximity Bomb", "Ammo", "Rockets"),
        ("Proximity Bomb", "Interval", 1.5f),
        // The flamethrower sprays at close range.
        ("Flamethrower", "Range", 7f),
        ("Flamethrower", "Infinite", false),
        ("Flamethrower", "Ammo", "Rockets"),
        ("M93R", "Interval", 0.4f),
        ("L.T.D.", "Mode", "beam"),
        ("L.T.D.", "Infinite", true),
        ("L.T.D.", "Ammo", "Energy"),
        ("L.T.D.", "Interval", 10f),
        // The stun rod is melee.
        ("Stun Rod", "Range", 2.5f),
        ("Stun Rod", "Infinite", true),
        ("Stun Rod", "Ammo", "Energy"),
        ("Stun Rod", "Interval", 0.9f),
    };

    /// <summary>
    /// Same string as the first row of All.
    /// </summary>
    public const string Starter = "M92F";

    // Strings stored for the Grenade Launcher's rounds.
    public const string RoundsAmmo = "Grenade rounds";
    /// <summary>
    /// Prefix that Loaded searches for; the text after it must be an exact Rounds name. It uses a
    /// dot, so it never starts with the Hello marker, which ends in a space.
    /// </summary>
    public const string RoundsLoaded = "re5gameplay.round:";
    public const string RoundsLike = "Mine darts";
    public const int RoundsStack = 12;
    public const int RoundsSold = 12;
    public const int RoundsFound = 12;

    /// <summary>
    /// Matched by IsExtraAmmo and set as the RPG-7 NVS ammo in Changes. The plain "Rockets" ammo
    /// string in Changes is a different string, so IsExtraAmmo rejects it.
    /// </summary>
    public const string Rockets = "RPG rockets";
    public const string RocketMode = "rocket rpg";
    public const int RocketsStack = 5;
    public const int RocketsFound = 1;
    public const int RocketsSold = 1;
    public const int RocketPrice = 5000;
    public const string RocketModel = "rpgrocket";

    public const string EmptyModel = "_empty";
    public const string EmptyArt = "wp35_empty_8x2";
    public const string EmptySlotIcon = "wp35_empty_slot";
    public const string UnlimitedAmmo = "Unlimited ammunition";
    public const string Flame = "Flamethrower";

    /// <summary>
    /// Used by InSwing: a target within this flat distance is hit from any direction, even behind.
    /// </summary>
    public const double SwingClose = 0.9;
    /// <summary>
    /// Used by InSwing as the largest allowed vertical offset, in either direction.
    /// </summary>
    public const double SwingHeight = 1.5;

    // Rounds for the Grenade Launcher. Each acts differently on impact.
    public static readonly (string Name, float Scale, float Stun, bool Explosive, string Ball, string Cue, int Price)[] Rounds =
    {
        // Scale: burst strength.
        // Stun: seconds held in place; Explosive: jolts instead of freezing.
        ("Explosive rounds", 1f, 0f, false, null, "Bursts on impact.", 4800),
        ("Acid rounds", 1.5f, 0f, false, null, "Bursts on impact with the strongest blast.", 2400),
        ("Nitrogen rounds", 0.25f, 8f, false, null, "A weak blast that freezes enemies in place for 8 seconds.", 4800),
        ("Flash rounds", 0f, 0f, false, "Flash grenade", "Blinds and stuns enemies like a flash grenade.", 600),
        ("Flame rounds", 0f, 0f, false, "Incendiary grenade", "Sets the ground on fire like an incendiary grenade.", 2400),
        ("Electric rounds", 0.5f, 4f, true, null, "A blast that shocks enemies in place for 4 seconds.", 1200),
    };

    // Visual colors of the rounds.
    public static readonly (string Weapon, string Model, float R, float G, float B)[] RoundLooks =
    {
        ("Explosive rounds", "0206", 0.92f, 0.5f, 0.12f),
        ("Acid rounds", "0207", 0.45f, 0.72f, 0.2f),
        ("Nitrogen rounds", "0208", 0.8f, 0.84f, 0.9f),
        ("Flame rounds", "020e", 0.88f, 0.16f, 0.12f),
        ("Flash rounds", "020f", 0.3f, 0.36f, 0.85f),
        ("Electric rounds", "0210", 0.42f, 0.72f, 1f),
    };

    // Prices of unlimited ammunition that differ from the rule in UnlimitedAmmoPrice.
    public static readonly (string Gun, int Price)[] UnlimitedAmmoPrices =
    {
        ("RPG-7 NVS", 650000),
    };

    // (Gun, tier, value, price)
    public static readonly (string Weapon, int Stat, float Value, int Price)[] OwnUpgrades =
    {
        ("RPG-7 NVS", 0, 2400, 20000),
        ("RPG-7 NVS", 0, 2800, 35000),
        ("RPG-7 NVS", 0, 3200, 55000),
        ("RPG-7 NVS", 1, 1.3f, 15000),
        ("RPG-7 NVS", 1, 1.0f, 30000),
        ("RPG-7 NVS", 2, 1.9f, 15000),
        ("RPG-7 NVS", 2, 1.4f, 30000),
        ("RPG-7 NVS", 3, 2.0f, 40000),
        ("RPG-7 NVS", 3, 3.0f, 70000),
    };
    public static readonly string[] NoUpgrades = { "Proximity Bomb" };
    public static readonly string[] Re4Launchers = { "Rocket Launcher", "Rocket Launcher Special" };

    /// <summary>
    /// InSwing reads Reach and Arc. The arc is halved, so a target counts if it lies within 70
    /// degrees either side of straight ahead.
    /// </summary>
    public static readonly (string Name, float jolt, float Reach, float Arc) Rod = ("Stun Rod", 4f, 2.2f, 140f);

    public static readonly (string Name, float life, float reach, float scope) Bomb = ("Proximity Bomb", 2.5f, 2f, 2.5f);

    /// <summary>
    /// Carried and Tanks name the same gun but list different group numbers.
    /// </summary>
    public static readonly (string Name, int[] Groups) Carried = ("Flamethrower", new[] { 20 });
    public static readonly (string Name, int[] Groups) Tanks = ("Flamethrower", new[] { 1 });

    public static readonly (double Pole, double AlongOut, double AlongIn) TankOutlet = (0d, 1.565, -0.105);
    public static readonly (double HoseX, double HoseY, double Across) HoseInlet = (0d, 0.021, -0.105);

    // Pose families per gun.
    public static readonly (string Weapon, string Pose)[] Poses =
    {
        ("Flamethrower", "Striker"),
        ("Grenade Launcher", "Striker"),
        ("Hydra", "Shotgun"),
        ("H&K MP5", "Striker"),
        ("AK-74", "Striker"),
        ("SIG 556", "Striker"),
    };

    public static readonly (string Gun, float Radius, float Delay, float Reach, float LockTime) Strike = ("L.T.D.", 20f, 1f, 300f, 2.5f);

    // Where the gun rests in the hand.
    public static readonly (string Gun, double X, double Y, double Z)[] Holds =
    {
        ("H&K MP5", 0.38, 0.095, -0.11),
        ("AK-74", 0.38, 0.075, -0.11),
        ("SIG 556", 0.38, 0.09, -0.11),
        ("S75", 0.36, 0.03, -0.11),
        ("Dragunov SVD", 0.44, 0.09, -0.11),
        ("H&K PSG-1", 0.42, 0.105, -0.11),
        ("M3", 0.5, 0.08, -0.055),
        ("Ithaca M37", 0.52, 0.065, -0.055),
        ("Jail Breaker", 0.38, 0.07, -0.055),
        ("M93R", 0.27, -0.015, -0.085),
        ("Flamethrower", 0.47, -0.03, -0.075),
        ("Hydra", 0.36, -0.01, -0.05),
        ("Grenade Launcher", 0.47, 0d, -0.06),
        ("VZ61", 0.2, -0.01, -0.085),
        ("Gatling Gun", 0.49, 0.064, -0.04),
    };

    public static readonly string[] Foregrips = { "Jail Breaker", "M93R", "Flamethrower", "Grenade Launcher", "Gatling Gun" };

    /// <summary>
    /// Every row's vector has length of about 1. For example, 0.6 squared plus 0.8 squared is 1.
    /// </summary>
    public static readonly (string Gun, float X, float Y, float Z)[] Fists =
    {
        ("M93R", 0f, 0.6f, -0.8f),
        ("Gatling Gun", 1f, 0f, 0f),
        ("VZ61", 0f, 0.95f, -0.32f),
        ("Flamethrower", 0f, 1f, 0f),
        ("H&K MP5", 0f, 0f, 1f),
        ("AK-74", 0f, 0f, 1f),
        ("SIG 556", 0f, 0f, 1f),
        ("S75", 0f, 0f, 1f),
        ("Dragunov SVD", 0f, 0f, 1f),
        ("H&K PSG-1", 0f, 0f, 1f),
    };

    /// <summary>
    /// These rows also have length of about 1: 0.967 squared plus 0.255 squared comes to about 1.
    /// </summary>
    public static readonly (string Gun, float X, float Y, float Z)[] FistBacks =
    {
        ("H&K MP5", 0f, -1f, 0f),
        ("AK-74", 0f, -1f, 0f),
        ("SIG 556", 0f, -1f, 0f),
        ("S75", 0f, -1f, 0f),
        ("Dragunov SVD", 0f, -1f, 0f),
        ("H&K PSG-1", 0f, -1f, 0f),
        ("Gatling Gun", 0f, 1f, 0f),
        ("Flamethrower", -0.967f, 0f, 0.255f),
    };

    public static readonly (string Gun, double X, double Y, double Z) CarryBar = ("Gatling Gun", -0.03, 0.064, 0.49);
    public static readonly (string Gun, bool Aimable)[] Carries = { ("Gatling Gun", true), ("Flamethrower", false) };
    public static readonly (string Gun, double X, double Y, double Z)[] GripShifts = { ("Flamethrower", -0.02, 0d, 0.01) };
    public static readonly string[] Clasps = { "VZ61" };
    public static readonly string[] Steady = { "Flamethrower", "M93R", "Gatling Gun", "H&K MP5", "AK-74", "SIG 556" };
    /// <summary>
    /// Gives a duration and an interval in seconds, plus a damage value for the flamethrower's
    /// burn.
    /// </summary>
    public static readonly (string Gun, float Duration, float Interval, int Damage) Burn = ("Flamethrower", 5f, 0.5f, 12);
    public static readonly string[] Charged = { "Flamethrower" };
    public static readonly (string Gun, double Down, double Back)[] AimDrops =
    {
        ("M3", 0.06, 0.05),
        ("Ithaca M37", 0.06, 0.05),
        ("Hydra", 0.06, 0.05),
    };
    public static readonly string[] LaidIcons = { "Stun Rod" };
    public static readonly string[] Uncounted = { "Stun Rod" };
    public static readonly string[] Hip = { "Gatling Gun" };
    /// <summary>
    /// Only these four guns have a kick angle. M93R is also the one gun in Bursts.
    /// </summary>
    public static readonly (string Gun, float Angle)[] Kicks =
    {
        ("M93R", 5f),
        ("H&K MP5", 2.5f),
        ("SIG 556", 3f),
        ("AK-74", 3.5f),
    };

    public static readonly (string Gun, string Part, double Below, string Instead, double Until) Removed = ("RPG-7 NVS", "wp0d01", 0.05, "wp3500", 5d);

    /// <summary>
    /// Gatling Gun uses one index for each phase, while Flamethrower uses two for each phase.
    /// </summary>
    public static readonly (string Gun, int Sound, int[] Start, int[] Loop, int[] End)[] Loops =
    {
        ("Gatling Gun", 3, new[] { 0 }, new[] { 1 }, new[] { 2 }),
        ("Flamethrower", 1, new[] { 0, 1 }, new[] { 2, 3 }, new[] { 4, 5 }),
    };
    public static readonly (string Gun, float SpinUp) Gatling = ("Gatling Gun", 1f);
    public static readonly string[] MadeLoops = { "Gatling Gun", "Flamethrower" };

    /// <summary>
    /// SetSound and SwingSound are both 301, so the bomb's cue shares its id with the stun rod's
    /// whoosh.
    /// </summary>
    public static readonly (string Gun, int Sound, int[] Requests)[] Cues =
    {
        ("Stun Rod", ShockSound, new[] { 60 }),
        ("Proximity Bomb", SetSound, new[] { 40 }),
    };
    public static readonly (string Gun, int Sound) Whoosh = ("Stun Rod", SwingSound);
    public static readonly (string Gun, int Group) Spinning = ("Gatling Gun", 22);
    /// <summary>
    /// With BurstGap 0.06, three rounds span 0.12 s. That is below the M93R's 0.4 s Interval in
    /// Changes, so BurstFrame gives frames for it rather than -1.
    /// </summary>
    public static readonly (string Gun, int Rounds)[] Bursts = { ("M93R", 3) };

    // Shop prices of the guns.
    public static readonly (string Weapon, int Price)[] Prices =
    {
        ("Grenade Launcher", 50000),
        ("RPG-7 NVS", 75000),
        ("Flamethrower", 45000),
        ("L.T.D.", 1000000),
        ("Stun Rod", 15000),
        ("Proximity Bomb", 20000),
        ("Ithaca M37", 9000),
        ("Px4", 11500),
        ("Jail Breaker", 22000),
        ("Hydra", 30000),
        ("AK-74", 28000),
        ("SIG 556", 24000),
        ("S75", 10500),
        ("Dragunov SVD", 26000),
        ("H&K PSG-1", 20000),
        ("L. Hawk", 40000),
        ("Longbow", 20000),
        ("Gatling Gun", 500000),
        ("M3", 18500),
    };

    /// <summary>
    /// BowLoose and BowArrow reuse part numbers from this list.
    /// </summary>
    public static readonly (string Gun, int[] Parts, double Draw) Bow = ("Longbow", new[] { 5, 6, 7, 8 }, 0.117);
    public static readonly int[] BowLoose = { 7, 8 };
    /// <summary>
    /// BowTop and BowBottom differ mostly in Z, and BowNock's Z of -0.1172 lies between their
    /// -0.7664 and 0.5349.
    /// </summary>
    public static readonly (double X, double Y, double Z) BowTop = (-0.1145, -0.0131, -0.7664);
    public static readonly (double X, double Y, double Z) BowBottom = (-0.1153, -0.0136, 0.5349);
    public static readonly (double X, double Y, double Z) BowNock = (-0.1173, -0.0174, -0.1172);

    /// <summary>
    /// In each row Back is less than Front, for example 0.13 against 0.139 for SIG 556.
    /// </summary>
    public static readonly (string Gun, double Back, double Front, double Across, double Height, double HalfWide, double HalfHigh)[] Sights =
    {
        ("SIG 556", 0.13, 0.139, -0.0215, 0.189, 0.015, 0.0135),
        ("H&K MP5", 0.199, 0.202, -0.024, 0.2035, 0.0115, 0.009),
        ("M93R", 0.146, 0.242, -0.023, 0.132, 0.009, 0.009),
    };

    public static readonly (string Gun, string Scope)[] Scopes =
    {
        ("RPG-7 NVS", "Mine Thrower"),
        ("L.T.D.", "Mine Thrower"),
    };

    // Unlimited ammunition costs twice the gun's price in thousands, at least 30000,
    // unless the gun has its own price.
    public static int UnlimitedAmmoPrice(string name, int gunPrice)
    {
        // DefaultIfEmpty turns "no row" into 0, so a listed price of 0 or less also falls through
        // to the rule. If a gun were listed twice, its first row would win.
        int own = UnlimitedAmmoPrices.Where(p => p.Gun == name).Select(p => p.Price).DefaultIfEmpty(0).First();
        if (own > 0) return own;
        // For example, a gun price of 45000 doubles to 90 thousands, giving 90000. A price of 9000
        // gives 18000, which is raised to 30000. Math.Round uses round-half-to-even by default, so
        // an exact half such as 22.5 goes to 22.
        return Math.Max(30000, (int)Math.Round(gunPrice * 2d / 1000d) * 1000);
    }

    /// <summary>
    /// For example, 29 guns give "re5gameplay 29", which Known reads back as 29.
    /// </summary>
    public static string Marker =>
        $"{Hello}{All.Length}";
    /// <summary>
    /// Exact, case-sensitive match on the name; a null kind gives false.
    /// </summary>
    public static bool IsRound(string kind) =>
        Array.Exists(Rounds, round => round.Name == kind);

    // The round the gun fires: the one she loads, falling back to the first round
    // when nothing valid was saved.
    public static string Loaded(IEnumerable<string> seen) =>
        (seen?.LastOrDefault(entry => entry.StartsWith(RoundsLoaded, StringComparison.Ordinal)) is { } tag
            ? tag[RoundsLoaded.Length..] : null)
        is { } loaded && IsRound(loaded) ? loaded : Rounds[0].Name;

    // The round after `loaded`, cycling (skipping past rounds with none carried); null when no round follows.
    public static string Next(string loaded, Func<string, int> carried)
    {
        // Gives -1 when loaded is null or not a round name.
        int at = Array.FindIndex(Rounds, round => round.Name == loaded);
        // Stepping stops one short of a full cycle, so the loaded round itself is never returned;
        // from -1 it takes the full cycle, so the last round is tried too.
        for (int step = 1; step < Rounds.Length + (at < 0 ? 1 : 0); step++)
        {
            // The modulo wraps past the end. Even from -1, at plus step is never negative here.
            string name = Rounds[(at + step) % Rounds.Length].Name;
            // carried is called once per candidate, in order, and stops at the first with a
            // positive count. For example, from "Flame rounds" (index 4), with only Acid carried,
            // it tries Electric, then Explosive, then returns "Acid rounds".
            if (carried(name) > 0) return name;
        }
        // Reached when no other round has a positive count.
        return null;
    }

    /// <summary>
    /// The two tests never overlap: 99 or above gives rounds, exactly 98 gives rockets, so one roll
    /// never yields both.
    /// </summary>
    public static bool RoundsInCrate(int roll) => roll >= 99;
    public static bool RocketsInCrate(int roll) => roll == 98;
    /// <summary>
    /// True for the six round names and "RPG rockets" only.
    /// </summary>
    public static bool IsExtraAmmo(string kind) => IsRound(kind) || kind == Rockets;

    // Whether a target at this offset is inside the stun rod's swing.
    public static bool InSwing(double ahead, double side, double up)
    {
        // Distance in the flat ahead/side plane; the height is tested on its own.
        double reach = Math.Sqrt(ahead * ahead + side * side);
        if (reach > Rod.Reach || Math.Abs(up) > SwingHeight) return false;
        // For example, ahead 1 and side 1 give a reach of about 1.41 and an angle of 45 degrees,
        // so it hits. Ahead 0 and side 1.5 lie at 90 degrees and miss. Ahead -0.5 is within 0.9
        // and hits.
        return reach <= SwingClose || Math.Atan2(Math.Abs(side), ahead) * 180d / Math.PI <= Rod.Arc / 2f;
    }

    /// <summary>
    /// Reverses Marker: "re5gameplay 40" clamps to All.Length. Null, a missing prefix, text that is
    /// not a number, or a value of zero or below gives 0.
    /// </summary>
    public static int Known(string hello)
    {
        int known;
        return hello != null && hello.StartsWith(Hello) && int.TryParse(hello[Hello.Length..], out known) && known > 0
            ? Math.Min(known, All.Length) : 0;
    }

    // The frame of the firing effect at time t of a shot; -1 outside it.
    public static double BurstFrame(double t, int rounds, double interval, int maxFrame)
    {
        // For 3 rounds this is 0.12 s, the time from the first round to the last.
        double burst = (rounds - 1) * BurstGap;
        // Rejecting an interval no longer than the burst keeps the divisor below positive.
        if (t < 0d || t >= interval || interval <= burst) return -1d;
        // During the burst the frame restarts each gap but is scaled over the time left after it,
        // so it stays small. For example, with an interval of 0.4, a maxFrame of 10 and 3 rounds,
        // t 0.07 gives 0.01*10/0.28, about 0.36. After the burst, t 0.2 gives 0.08*10/0.28, about
        // 2.86, reaching 10 at the interval. With one round it is simply t*maxFrame/interval.
        return (t < burst ? t % BurstGap : t - burst) * maxFrame / (interval - burst);
    }

    // The recoil angle at time t of a shot, easing back before the next one.
    public static float KickAngle(double t, float degrees, int rounds, double interval)
    {
        // Recoil has fully returned by three quarters of the interval.
        if (t < 0d || t >= interval * 0.75) return 0f;
        double kick = 0d;
        for (int round = 0; round < rounds; round++)
        {
            double since = t - round * BurstGap;
            if (since < 0d) continue;
            // Each round already fired ramps up linearly over 25 ms to 1, then decays with a time
            // constant of BurstGap. Rounds not yet fired add nothing.
            kick += since < 0.025 ? since / 0.025 : Math.Exp(-(since - 0.025) / BurstGap);
        }
        // ease stays 1 until half the interval, then falls to 0 at three quarters. For an interval
        // of 0.4 that is from 0.2 s to 0.3 s.
        double ease = Math.Min(1d, Math.Max(0d, (interval * 0.75 - t) / (interval * 0.25)));
        // Smoothstep on ease, with the overlap of rounds capped at 2.2. For example, M93R at 5
        // degrees, 3 rounds, interval 0.4 and t 0.13 sums to 0.174+0.472+0.4, about 1.05, giving
        // about 5.2 degrees.
        return (float)(degrees * Math.Min(kick, 2.2) * ease * ease * (3d - 2d * ease));
    }

    // Where a look ray from the eye crosses the glass plane at z = 0; null when it misses.
    public static (double X, double Y)? OnGlass(double eyeX, double eyeY, double eyeZ, double lookX, double lookY, double lookZ, double halfWide, double halfHigh)
    {
        // The eye must sit behind the plane, and the ray must point forward steeply enough (lookZ
        // at least 0.5); otherwise there is no crossing used.
        if (lookZ < 0.5 || eyeZ >= 0d) return null;
        // Moves along the ray by -eyeZ/lookZ to reach z = 0. For example, eye (0,0,-0.1) looking
        // (0.05,0,1) lands at x 0.005.
        double x = eyeX - lookX * eyeZ / lookZ;
        double y = eyeY - lookY * eyeZ / lookZ;
        // The bounds are strict, and written negated so that a NaN coordinate also returns null.
        if (!(Math.Abs(x) < halfWide) || !(Math.Abs(y) < halfHigh)) return null;
        return (x, y);
    }

    /// <summary>
    /// Shared by Marker and Known; the trailing space separates the prefix from the count.
    /// </summary>
    const string Hello = "re5gameplay ";
    public const double DiscRadius = 0.2;
    public const double DiscMiddleX = 0.07;
    public const double TankBack = 0.27;
    public const double TankUp = -0.02;
    public const double HoseWidth = 0.03;
    /// <summary>
    /// SwingSound and SetSound have the same value.
    /// </summary>
    public const int SwingSound = 301;
    public const int ShockSound = 302;
    public const int SetSound = 301;

    // Rounds of a burst are spaced this far apart.
    public const double BurstGap = 0.06;
    /// <summary>
    /// Part 8 is listed in both Bow.Parts and BowLoose.
    /// </summary>
    public const int BowArrow = 8;
    public const double BowStringWidth = 0.004;
    public const double SightRim = 0.012;
    /// <summary>
    /// Matches the RPG-7 NVS name in All.
    /// </summary>
    public const string NightVision = "RPG-7 NVS";
}
