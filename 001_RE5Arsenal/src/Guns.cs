/*
 * Besides the tables, a few pure helpers work from them. IsRound, Loaded and Next pick a round
 * kind by the order of Rounds. Marker and Known write and read a version string built from the row
 * count of All. BurstFrame and KickAngle time a burst's animation and aim kick from BurstGap, and
 * OnGlass projects a look ray onto a sight's glass. Tables refer to guns by the Name strings of
 * All, so a renamed gun must be renamed in every table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RE5Arsenal
{
    // The gun table and the effects these give rule for, kept in one place with
    // no plugin code around them, so everything that sets the arsenal up and
    // everything that shapes what a shot does work from the same lines.
    public static class Guns
    {
        public const string Starter = "M92F";
        public const string RoundsAmmo = "Grenade rounds";
        public const string RoundsLoaded = "re5gameplay.round:"; // a save mark for which round is loaded
        public const string RoundsLike = "Mine darts";
        public const int RoundsStack = 12;
        public const int RoundsSold = 12;
        public const int RoundsFound = 12;
        public const string Flame = "Flamethrower";
        /// <summary>
        /// The trailing space separates the prefix from the count that Marker appends and Known
        /// parses.
        /// </summary>
        private const string Hello = "re5gameplay ";
        /// <summary>
        /// Time between the shots of one burst, in the same unit as the t and interval that
        /// BurstFrame and KickAngle take; KickAngle also uses it as the decay time of each shot's
        /// kick.
        /// </summary>
        public const double BurstGap = 0.06;
        public const double SightRim = 0.012;
        public const string NightVision = "RPG-7 NVS";
        /// <summary>
        /// Exact ordinal match against the Kind values of Rounds, so null, "" or a differently
        /// cased name is not a round.
        /// </summary>
        public static bool IsRound(string kind) { return Array.Exists(Rounds, r => r.Kind == kind); }
        public static string Loaded(IEnumerable<string> seen)
        {
            // The last save mark wins. ["re5gameplay.round:Acid rounds",
            // "re5gameplay.round:Bogus"] yields "Bogus", which IsRound rejects, so the default
            // below is used rather than the earlier Acid mark.
            var saved = seen == null ? null : seen.LastOrDefault(s => s.StartsWith(RoundsLoaded, StringComparison.Ordinal))?.Substring(RoundsLoaded.Length);
            // Rounds[0] is the default for a null list, no mark or an unknown kind.
            return IsRound(saved) ? saved : Rounds[0].Kind;
        }

        public static string Next(string loaded, Func<string, int> carried)
        {
            // Walks the Rounds order from the kind after the loaded one, wrapping round. The
            // loaded kind itself is never returned, and null means no other kind is carried. When
            // loaded is no kind, every kind is tried from the first.
            int at = Array.FindIndex(Rounds, r => r.Kind == loaded);
            // With 6 kinds, loaded "Flame rounds" (index 4) tries indexes 5, 0, 1, 2, 3 and stops
            // before coming back to 4. An unknown loaded gives at = -1 and one extra step, so it
            // tries indexes 0 through 5.
            for (int step = 1; step < Rounds.Length + (at < 0 ? 1 : 0); step++)
                if (carried(Rounds[(at + step) % Rounds.Length].Kind) > 0)
                    return Rounds[(at + step) % Rounds.Length].Kind;
            return null;
        }

        /// <summary>
        /// True only for a roll of 99 or more.
        /// </summary>
        public static bool RoundsInCrate(int roll) { return roll >= 99; }

        /// <summary>
        /// The prefix followed by the row count of All, "re5gameplay 29" with the rows shown, so
        /// adding or removing a gun changes the marker.
        /// </summary>
        public static string Marker { get { return Hello + All.Length; } }
        public static int Known(string hello)
        {
            int n;
            // Returns 0 for null, a different prefix, a non-number or a count of zero or less, and
            // clamps larger counts to the rows of All: "re5gameplay 12" gives 12, "re5gameplay 40"
            // gives 29.
            return hello != null && hello.StartsWith(Hello) && int.TryParse(hello.Substring(Hello.Length), out n) && n > 0 ? Math.Min(n, All.Length) : 0;
        }

        // the animation frame to show at time t of a firing interval: each shot of
        // a burst replays the start, then the rest of the animation fills the interval;
        // -1 outside the interval
        public static double BurstFrame(double t, int rounds, double interval, int maxFrame)
        {
            // Time taken by the shots after the first. With 3 rounds, interval 0.4 and maxFrame
            // 30, bursting is 0.12: t 0.07 gives (0.07 mod 0.06) * 30 / 0.28 ≈ 1.1, a replayed
            // start, and t 0.2 gives 0.08 * 30 / 0.28 ≈ 8.6.
            double bursting = (rounds - 1) * BurstGap;
            // An interval no longer than the burst would leave no time for the rest of the
            // animation and divide by zero or less, so it counts as outside.
            if (t < 0 || t >= interval || interval <= bursting)
                return -1;
            return (t < bursting ? t % BurstGap : t - bursting) * maxFrame / (interval - bursting);
        }

        // the aim kick at time t: each shot rises quickly and decays, the sum is
        // capped, and the whole eases out over the last part of the first three quarters
        public static float KickAngle(double t, float degrees, int rounds, double interval)
        {
            if (t < 0 || t >= interval * 0.75)
                return 0f;
            double rise = 0;
            for (int shot = 0; shot < rounds; shot++)
            {
                // Each shot fires BurstGap after the one before; shots that have not fired yet at
                // t add nothing.
                double since = t - shot * BurstGap;
                if (!(since < 0))
                    rise += since < 0.025 ? since / 0.025 : Math.Exp(-(since - 0.025) / BurstGap);
            }
            // Fade is 1 until half the interval and falls to 0 at three quarters. With interval
            // 0.4, 3 shots, 5 degrees and t 0.01, only the first shot has fired (0.01 / 0.025 =
            // 0.4) and fade is 1, giving 2 degrees.
            double fade = Math.Min(1.0, Math.Max(0.0, (interval * 0.75 - t) / (interval * 0.25)));
            // The sum of kicks is capped at 2.2 shots' worth, and fade * fade * (3 - 2 * fade)
            // smooths the ease-out so it starts and ends flat.
            return (float)(degrees * Math.Min(rise, 2.2) * fade * fade * (3 - 2 * fade));
        }

        // where a look ray from an eye behind the glass (z below 0) crosses the
        // glass plane z = 0, or null when it looks away or misses the glass
        public static (double X, double Y)? OnGlass(double eyeX, double eyeY, double eyeZ, double lookX, double lookY, double lookZ, double halfWide, double halfHigh)
        {
            // Rays whose z part is below 0.5 count as looking away, and an eye on or past the
            // plane cannot look through it.
            if (lookZ < 0.5 || eyeZ >= 0)
                return null;
            // Moves along the ray by -eyeZ / lookZ to reach z = 0: eye (0.005, 0, -0.1) looking
            // (0, 0.05, 1) lands at (0.005, 0.005).
            double x = eyeX - lookX * eyeZ / lookZ;
            double y = eyeY - lookY * eyeZ / lookZ;
            // The hit must lie strictly inside the half sizes; a NaN from odd input also fails
            // these tests and returns null.
            if (!(Math.Abs(x) < halfWide) || !(Math.Abs(y) < halfHigh))
                return null;
            return (x, y);
        }

        /// <summary>
        /// Name is the key the other tables use, and Starter, Flame and NightVision must equal Name
        /// values here; its row count also feeds Marker and Known.
        /// </summary>
        public static readonly (string Name, string Selector, int Capacity, int Power, string Model, int Width, int Height)[] All =
            new[]
            {
                ("M92F", "Handgun", 10, 28, "02", 0, 0),
                ("H&K P8", "Punisher", 9, 34, "10", 0, 0),
                ("SIG P226", "Handgun", 8, 34, "11", 0, 0),
                ("M93R", "Matilda", 10, 32, "1e", 0, 0),
                ("Ithaca M37", "Shotgun", 6, 18, "04", 0, 0),
                ("M3", "Riot Gun", 5, 27, "16", 0, 0),
                ("Jail Breaker", "Striker", 5, 16, "17", 5, 2),
                ("Hydra", "Striker", 4, 25, "19", 0, 0),
                ("VZ61", "TMP", 50, 14, "03", 0, 0),
                ("H&K MP5", "TMP", 45, 17, "13", 6, 2),
                ("AK-74", "TMP", 30, 25, "1d", 8, 2),
                ("SIG 556", "TMP", 40, 22, "09", 8, 2),
                ("S75", "Rifle", 6, 110, "05", 0, 0),
                ("Dragunov SVD", "Semi-auto Rifle", 7, 95, "20", 0, 0),
                ("H&K PSG-1", "Semi-auto Rifle", 5, 88, "1c", 0, 0),
                ("S&W M29", "Broken Butterfly", 6, 380, "0b", 0, 0),
                ("L. Hawk", "Killer7", 5, 355, "1a", 0, 0),
                ("S&W M500", "Broken Butterfly", 5, 530, "1b", 0, 0),
                ("Gatling Gun", "Chicago Typewriter", 999, 110, "15", 8, 3),
                ("RPG-7 NVS", "Rocket Launcher", 1, 1500, "35", 0, 0),
                ("Grenade Launcher", "Rocket Launcher", 12, 280, "0c", 6, 2),
                ("Px4", "Handgun", 15, 30, "1f", 0, 0),
                ("Samurai Edge", "Blacktail", 15, 38, "29", 0, 0),
                ("Samurai Edge (Barry)", "Punisher", 30, 50, "12", 0, 0),
                ("Longbow", "Krauser Bow", 1, 150, "0f", 0, 0),
                ("Flamethrower", "Chicago Typewriter", 100, 5, "21", 8, 2),
                ("L.T.D.", "Rocket Launcher", 999, 6000, "34", 0, 0),
                ("Stun Rod", "Handgun", 999, 110, "22", 6, 1),
                ("Proximity Bomb", "Handgun", 5, 800, "0a", 3, 3),
            };
        /// <summary>
        /// Values are boxed by field: Interval and Range hold float, Infinite holds bool, and Mode
        /// and Ammo hold string. Readers must unbox to that type.
        /// </summary>
        public static readonly (string Name, string Field, object Value)[] Changes =
            new (string, string, object)[]
            {
                ("Grenade Launcher", "Mode", "rocket round"), ("Grenade Launcher", "Ammo", "Grenade rounds"), ("Grenade Launcher", "Interval", 0.6f),
                ("Proximity Bomb", "Mode", "rocket"), ("Proximity Bomb", "Ammo", "Rockets"), ("Proximity Bomb", "Interval", 1.5f),
                ("Flamethrower", "Range", 7f), ("Flamethrower", "Infinite", false), ("Flamethrower", "Ammo", "Rockets"),
                ("M93R", "Interval", 0.4f),
                ("L.T.D.", "Mode", "beam"), ("L.T.D.", "Infinite", true), ("L.T.D.", "Ammo", "Energy"), ("L.T.D.", "Interval", 15f),
                ("Stun Rod", "Range", 2.5f), ("Stun Rod", "Infinite", true), ("Stun Rod", "Ammo", "Energy"), ("Stun Rod", "Interval", 0.9f),
            };
        /// <summary>
        /// Order matters: the first row is the default in Loaded, and Next cycles in this order.
        /// </summary>
        public static readonly (string Kind, float Radius, float SlowTime, bool Electric, string Effect, string MountEffect, int Ammo)[] Rounds =
            new (string, float, float, bool, string, string, int)[]
            {
                ("Explosive rounds", 1f, 0f, false, null, "Bursts on impact.", 4800),
                ("Acid rounds", 1.5f, 0f, false, null, "Bursts on impact with the strongest blast.", 2400),
                ("Nitrogen rounds", 0.25f, 8f, false, null, "A weak blast that freezes enemies in place for 8 seconds.", 4800),
                ("Flash rounds", 0f, 0f, false, "Flash grenade", "Blinds and stuns enemies like a flash grenade.", 600),
                ("Flame rounds", 0f, 0f, false, "Incendiary grenade", "Sets the ground on fire like an incendiary grenade.", 2400),
                ("Electric rounds", 0.5f, 4f, true, null, "A blast that shocks enemies in place for 4 seconds.", 1200),
            };

        /// <summary>
        /// The kinds are listed in a different order than in Rounds (Flash and Flame are swapped),
        /// so rows must be matched by Kind, not by index.
        /// </summary>
        public static readonly (string Kind, string Model, float Red, float Green, float Blue)[] RoundLooks =
            new[]
            {
                ("Explosive rounds", "0206", 0.92f, 0.5f, 0.12f),
                ("Acid rounds", "0207", 0.45f, 0.72f, 0.2f),
                ("Nitrogen rounds", "0208", 0.8f, 0.84f, 0.9f),
                ("Flame rounds", "020e", 0.88f, 0.16f, 0.12f),
                ("Flash rounds", "020f", 0.3f, 0.36f, 0.85f),
                ("Electric rounds", "0210", 0.42f, 0.72f, 1f),
            };
        public static readonly (string Name, float Seconds) Rod = ("Stun Rod", 4f);
        public static readonly (string Name, float Radius, float Delay, float Size) Bomb = ("Proximity Bomb", 2.5f, 2f, 2.5f);
        public static readonly (string Name, int[] Ammo) Carried =
            (Flame, new[] { 20 });

        public static readonly (string Gun, string Type)[] Poses =
            new[]
            {
                (Flame, "Striker"),
                ("Grenade Launcher", "Striker"),
                ("Hydra", "Shotgun"),
            };

        public static readonly (string Gun, float Radius, float Delay, float Drop) Strike =
            ("L.T.D.", 20f, 1f, 300f);

        public static readonly (string Gun, double Forward, double Up, double Side)[] Holds =
            new[]
            {
                ("H&K MP5", 0.42, 0.06, -0.025),
                ("AK-74", 0.42, 0.06, -0.025),
                ("SIG 556", 0.42, 0.065, -0.025),
                ("Dragunov SVD", 0.46, 0.075, -0.055),
                ("M3", 0.44, 0.08, -0.025),
                ("Ithaca M37", 0.44, 0.075, -0.025),
                ("Jail Breaker", 0.38, 0.07, -0.025),
                ("M93R", 0.27, -0.015, -0.085),
                ("Flamethrower", 0.5, -0.03, -0.025),
                ("Hydra", 0.36, -0.01, -0.025),
                ("Grenade Launcher", 0.47, 0.0, -0.025),
                ("Gatling Gun", 0.49, 0.064, -0.04),
            };
        /// <summary>
        /// Lists that use the Flame constant follow it, but the "Flamethrower" literals in All,
        /// Changes, Holds and Prices do not, so Flame must keep that exact spelling.
        /// </summary>
        public static readonly string[] Foregrips =
            new[] { "Jail Breaker", "M93R", Flame, "Grenade Launcher", "Gatling Gun" };
        public static readonly (string Gun, float X, float Y, float Z)[] Fists =
            new[] { ("M93R", 0f, 0.6f, -0.8f), ("Gatling Gun", 1f, 0f, 0f) };
        public static readonly string[] Steady =
            new[] { Flame, "M93R", "Gatling Gun" };
        public static readonly (string Gun, float Seconds, float Radius, int Ticks) Burn =
            (Flame, 5f, 0.5f, 4);
        public static readonly string[] Charged =
            new[] { Flame };
        public static readonly string[] Uncounted =
            new[] { "Stun Rod" };
        public static readonly string[] Hip =
            new[] { "Gatling Gun" };

        /// <summary>
        /// Only M93R has a row here; names without a row find nothing.
        /// </summary>
        public static readonly (string Name, float Degrees)[] Kicks =
            new[] { ("M93R", 5f) };
        public static readonly (string Scope, string Step, double Depth, string Body, double Size) Removed =
            ("RPG-7 NVS", "wp0d01", 0.05, "wp3500", 5);
        public static readonly (string Gun, int Tanks, int Chamber, int Spare)[] Loops =
            new[] { ("Gatling Gun", 4, 5, 6), (Flame, -1, 3, 5) };

        public static readonly (string Gun, float Multiplier) Gatling =
            ("Gatling Gun", 1f);
        public static readonly (string Gun, int Spinning) Spinning =
            ("Gatling Gun", 22);

        public static readonly (string Gun, double Speed, double TopSpeed, double CooldownSeconds, double HoldSeconds)
            Whirr = ("Gatling Gun", 45, 150, 0.9, 1.3);
        public static readonly (string Gun, int Rounds)[] Bursts =
            new[] { ("M93R", 3) };
        /// <summary>
        /// Covers 23 of the 29 guns; Gatling Gun, Longbow, Flamethrower, L.T.D., Stun Rod and
        /// Proximity Bomb have no row, and arrays vary between two and three values.
        /// </summary>
        public static readonly (string Gun, int[] Ammo)[] Reloads =
            new[]
            {
                ("M92F", new[] { 5, 8 }), ("H&K P8", new[] { 5, 6, 7 }), ("SIG P226", new[] { 5, 6, 7 }), ("M93R", new[] { 5, 6, 7 }),
                ("Ithaca M37", new[] { 4, 6, 7 }), ("M3", new[] { 4, 5, 6 }), ("Jail Breaker", new[] { 5, 6, 7 }), ("Hydra", new[] { 6, 8, 9 }),
                ("VZ61", new[] { 4, 5, 7 }), ("H&K MP5", new[] { 4, 5, 7 }), ("AK-74", new[] { 5, 6, 8 }), ("SIG 556", new[] { 4, 6, 7 }),
                ("S75", new[] { 4, 5, 6 }), ("Dragunov SVD", new[] { 4, 5, 6 }), ("H&K PSG-1", new[] { 4, 5, 6 }), ("S&W M29", new[] { 5, 6, 8 }), ("L. Hawk", new[] { 5, 6, 7 }),
                ("S&W M500", new[] { 6, 7, 8 }), ("RPG-7 NVS", new[] { 5, 6, 7 }), ("Grenade Launcher", new[] { 5, 6, 7 }), ("Px4", new[] { 5, 6, 7 }), ("Samurai Edge", new[] { 5, 8 }), ("Samurai Edge (Barry)", new[] { 5, 8 }),
            };

        /// <summary>
        /// Lists exactly the six guns that also have rows in Changes.
        /// </summary>
        public static readonly (string Gun, int Price)[] Prices =
            new[]
            {
                ("Grenade Launcher", 50000), ("RPG-7 NVS", 75000), ("Flamethrower", 90000), ("L.T.D.", 1000000),
                ("Stun Rod", 15000), ("Proximity Bomb", 20000),
            };

        public static readonly (string Gun, int[] Frames, double Step) Bow =
            ("Longbow", new[] { 5, 6, 7, 8 }, 0.117);

        /// <summary>
        /// HalfWide and HalfHigh bear the same names as the half sizes OnGlass tests a crossing
        /// against.
        /// </summary>
        public static readonly (string Gun, double X, double Y, double Z, double Length, double HalfWide, double HalfHigh)[] Sights =
            new[]
            {
                ("SIG 556", 0.13, 0.139, -0.0215, 0.189, 0.015, 0.0135),
                ("H&K MP5", 0.199, 0.202, -0.024, 0.2035, 0.0115, 0.009),
                ("M93R", 0.146, 0.242, -0.023, 0.132, 0.009, 0.009),
            };
        public static readonly (string Gun, string Like)[] Scopes =
            new[] { ("RPG-7 NVS", "Mine Thrower"), ("L.T.D.", "Mine Thrower") };
    }
}
