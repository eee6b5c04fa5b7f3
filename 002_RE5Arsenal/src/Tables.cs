/*
 * Turns each entry in Guns into a game weapon row and registration definition, starting from a
 * copy of the built-in WeaponSpec row that its Like name points to. The upgrade ladder and the
 * shop price are derived from that same copied row. Cost fits a log-log line through the score and
 * price of built-in weapons that use the same ammo. Manifest joins the modules, items, weapons and
 * characters as text lines and returns a Base64 SHA-256 of the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using RE4Company;
using ResidentEvil.API;

namespace RE5Arsenal;

public static class Tables
{
    public const string Module = "re5gameplay";

    /// <summary>
    /// The number of WeaponTemplate values marks where built-in rows end. Find searches only rows
    /// below this index.
    /// </summary>
    public static readonly int Builtins = Enum.GetValues(typeof(WeaponTemplate)).Length;
    /// <summary>
    /// MemberwiseClone is fetched by reflection so Row can edit a shallow copy and leave the shared
    /// built-in row unchanged.
    /// </summary>
    static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// For example, gun 3 named "Sniper Rifle 2" gives "re5gameplay:w03.sniper_rifle_2".
    /// </summary>
    public static string WeaponId(int gun) => $"{Module}:w{gun:00}.{Slug(Guns.All[gun].Name)}";
    public static string CharacterId(int member) => $"{Module}:c{member}.{Slug(Cast.All[member].Model)}";
    public static bool Ours(string id) => id != null && id.StartsWith(Module + ":", StringComparison.Ordinal);

    /// <summary>
    /// Every character other than a-z or 0-9 becomes a separator, including non-ASCII letters, and
    /// runs of separators collapse to a single underscore.
    /// </summary>
    static string Slug(string name)
        => string.Join("_", new string(name.ToLowerInvariant().Select(c => (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') ? c : ' ').ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries));

    static int Find(string name)
    {
        var i = Array.FindIndex(WeaponSpec.All, 0, Builtins, w => w.Name == name);
        if (i < 0) throw new InvalidOperationException("RE4Gameplay has no weapon named " + name);
        return i;
    }
    public static int Like(int gun) => Find(Guns.All[gun].Like);
    /// <summary>
    /// The first Guns.Poses entry for this weapon names the row to borrow a pose from. Without one,
    /// the Like row is used.
    /// </summary>
    public static int Pose(int gun)
        => Guns.Poses.Where(p => p.Weapon == Guns.All[gun].Name).Select(p => p.Pose).FirstOrDefault() is { } pose ? Find(pose) : Like(gun);

    public static WeaponSpec Row(int gun)
    {
        var (name, _, capacity, power, _, w, h) = Guns.All[gun];
        // Overrides are applied in a fixed order: clone, stats, price, optional size, motion, then
        // the named field Changes. Because Changes come later, they can overwrite any earlier
        // value.
        var row = (WeaponSpec)clone.Invoke(WeaponSpec.All[Like(gun)], null);
        row.Name = name;
        row.Capacity = capacity;
        row.Power = power;
        row.Price = Cost(gun);
        if (w > 0) { row.Width = w; row.Height = h; }
        row.Motion = WeaponSpec.All[Pose(gun)].Motion;
        foreach (var (wanted, field, value) in Guns.Changes)
            if (wanted == name)
                (typeof(WeaponSpec).GetField(field) ?? throw new MissingFieldException(nameof(WeaponSpec), field)).SetValue(row, value);
        row.Addon = null;
        row.ReferenceIndex = Pose(gun);
        return row;
    }

    public static WeaponDefinition Definition(int gun, WeaponSpec row)
    {
        var item = new ItemDefinition(WeaponId(gun), row.Name, row.Width, row.Height, 1, price: row.Price);
        var template = (WeaponTemplate)Like(gun);
        // Reload is raised to at least 0.05 and spread is capped at 1. The template is the Like
        // index cast to WeaponTemplate.
        return new WeaponDefinition(item, template,
            capacity: row.Capacity, damage: row.Power, interval: row.Interval, reloadSeconds: Math.Max(0.05f, row.Reload),
            range: row.Range, spread: Math.Min(1, row.Spread), pellets: row.Pellets,
            burst: row.Burst, automatic: row.Automatic, infinite: row.Infinite,
            upgrades: Upgrades(gun, row));
    }

    /// <summary>
    /// The weapon's own upgrade steps where it has any, otherwise RE4 Retail's stock ladder rebased on
    /// this weapon's own row (see <see cref="RE4Company.RetailTune"/>). Infinite and non-upgradable
    /// weapons get none.
    /// </summary>
    public static List<WeaponUpgradeStep> Upgrades(int gun, WeaponSpec row)
    {
        var steps = new List<WeaponUpgradeStep>();
        // When the weapon has any steps of its own, those replace the stock ladder entirely, in
        // listed order.
        if (Guns.OwnUpgrades.Any(u => u.Weapon == row.Name))
            return Guns.OwnUpgrades.Where(u => u.Weapon == row.Name)
                .Select(u => new WeaponUpgradeStep((WeaponUpgrade)u.Stat, u.Value, u.Price)).ToList();

        var like = Like(gun);
        if (!WeaponTunes.Tunable(like) || row.Infinite || Array.IndexOf(Guns.NoUpgrades, row.Name) >= 0) return steps;
        var listed = OriginalShop.Purchase[like];
        var prices = new[] { RetailTune.PowerPrice, RetailTune.SpeedPrice, RetailTune.ReloadPrice, RetailTune.CapacityPrice };
        // Stats run in the order power, interval, reload, capacity. A non-positive price or an
        // out-of-range value ends only the current stat's ladder, because break exits just the
        // inner loop.
        for (var stat = 0; stat < 4; stat++)
            for (var level = 1; level < RetailTune.Maximum[like][stat]; level++)
            {
                var price = prices[stat][like][level - 1];
                if (price <= 0) break;
                // Each value is this weapon's stat scaled by the retail ratio of level to level 0.
                // For example, power 200 with retail levels 1.0 and 1.5 gives 300.
                var value = stat switch
                {
                    0 => row.Power * Ratio(RetailTune.Power[like], level),
                    1 => row.Interval * Ratio(RetailTune.Interval[like], level),
                    2 => row.Reload * Ratio(RetailTune.Reload[like], level),
                    _ => Magazine(RetailTune.Capacity[like][level], RetailTune.Capacity[like][0], row.Capacity),
                };
                if (!(value > 0) || value > 1e6 || stat == 1 && value < 0.02 || stat == 2 && value > 120 || stat == 3 && value > 9999) break;
                var retail = WeaponTunes.Price(like, stat, level - 1);
                // An unpriced row takes the retail price if positive, else the ladder price. A
                // priced row scales the ladder price by row.Price over the listed price: 10000 ×
                // 30000 / 20000 = 15000.
                var cost = row.Price <= 0 ? (retail > 0 ? retail : price)
                    : listed > 0 ? (int)Math.Round(price * (double)row.Price / listed, MidpointRounding.AwayFromZero) : price;
                steps.Add(new WeaponUpgradeStep((WeaponUpgrade)stat, (float)value, cost));
            }
        return steps;
    }

    static double Ratio<T>(T[] levels, int level) where T : IConvertible
    {
        var first = Convert.ToDouble(levels[0]);
        // When level 0 is not positive, the ratio is 1, so the stat stays unchanged.
        return first > 0 ? Convert.ToDouble(levels[level]) / first : 1;
    }

    static int Magazine(int size, int first, int capacity)
        => size > 0 && size < 0x8000 && first > 0 ? Math.Max(1, (int)Math.Round((double)size * capacity / first)) : size;

    static MethodInfo Getter(string property) => typeof(GameApi)
        .GetProperty(property, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public)?.GetGetMethod(true)
        ?? throw new MissingMemberException("GameApi", property);

    /// <summary>What the shop charges for the weapon.</summary>
    public static int Cost(int gun)
    {
        var (name, _, capacity, power, _, width, height) = Guns.All[gun];
        // This one named weapon is always free.
        if (name == "M92F") return 0;
        // -1 marks "no fixed price", so a fixed price of 0 is still honoured.
        var fixedPrice = Guns.Prices.Where(p => p.Weapon == name).Select(p => p.Price).DefaultIfEmpty(-1).First();
        if (fixedPrice >= 0) return fixedPrice;

        var like = Like(gun);
        var rows = WeaponSpec.All;
        var copied = rows[like];
        if (copied.Infinite) return Listed(like);

        // The fit uses only finite-ammo built-ins that share the copied row's ammo type.
        var sameAmmo = Enumerable.Range(0, Builtins)
            .Where(k => !rows[k].Infinite && rows[k].Ammo == copied.Ammo)
            .Select(k => (Score: Score(rows[k]), Price: Listed(k))).ToArray();
        var steepness = Steepness(sameAmmo);
        var score = Score(copied, power, capacity);
        // For example, a base price of 20000, a score ratio of 2, steepness 1 and curve 20000 give
        // √800000000 ≈ 28284, which rounds to 28500.
        return Price(Listed(like), score, Score(copied), steepness, Curve(sameAmmo, steepness, score));
    }

    public static string FullManifest() => (string)Getter("Manifest").Invoke(null, null);

    public static string Manifest(bool withRe5)
    {
        // Unless withRe5 is set, the module itself and every id under it are left out.
        bool keeps(string id) => withRe5 || (id != Module && !Ours(id));
        var custom = ((IEnumerable<ItemDefinition>)Getter("CustomItems").Invoke(null, null))
            .Where(i => keeps(i.Id)).OrderBy(i => i.Id, StringComparer.Ordinal);
        var lines = GameApi.Modules.Where(m => keeps(m.Id)).Select(m => $"{m.Id}@{m.Version}")
            .Concat(custom.Select(i => $"{i.Id}|{i.Width}|{i.Height}|{i.StackLimit}|{i.PurchasePrice}|{i.SellPrice}"))
            .Concat(GameApi.Weapons.Where(w => keeps(w.Id)).Select(w => string.Join("|", "weapon", w.Id, (int)w.Template,
                w.AmmoId ?? "", w.Capacity, Exact(w.Damage), Exact(w.Interval), Exact(w.ReloadSeconds), Exact(w.Range), Exact(w.Spread), w.Pellets,
                w.Burst, w.Automatic, w.Infinite, Transform(w.HeldTransform), w.MuzzlePath,
                string.Join(";", w.Upgrades.Select(u => $"{(int)u.Stat}:{Exact(u.Value)}:{u.Price}")))))
            .Concat(GameApi.Characters.Where(c => keeps(c.Id)).Select(c => string.Join("|", "character", c.Id, c.Name,
                (int)c.Template, Transform(c.ModelTransform), c.RightHandPath, c.HeadPath, c.ChestPath)));
        using var sha = System.Security.Cryptography.SHA256.Create();
        return Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Join("\n", lines))));
    }

    /// <summary>
    /// A positive ShopRules price takes precedence over the original shop price.
    /// </summary>
    static int Listed(int weapon) => ShopRules.Price(weapon) > 0 ? ShopRules.Price(weapon) : OriginalShop.Purchase[weapon];

    /// <summary>
    /// Power times pellets times burst, times the square root of bursts per magazine over the interval.
    /// </summary>
    public static double Score(int power, int pellets, int burst, int capacity, float interval)
    {
        burst = Math.Max(1, burst);
        // For example, power 100, one pellet, burst 1, capacity 10 and interval 0.4 give 100 ×
        // √(10 / 0.4) = 500.
        var turns = Math.Max(1.0, (double)capacity / burst);
        return (double)power * Math.Max(1, pellets) * burst * Math.Sqrt(turns / Math.Max(0.05f, interval));
    }

    internal static double Score(WeaponSpec w) => Score(w.Power, w.Pellets, w.Burst, w.Capacity, w.Interval);
    internal static double Score(WeaponSpec w, int power, int capacity) => Score(power, w.Pellets, w.Burst, capacity, w.Interval);

    /// <summary>
    /// Geometric mean of the base price scaled by the score ratio taken to <paramref name="steepness"/>
    /// and the fitted <paramref name="curve"/>, rounded to steps of 500.
    /// </summary>
    public static int Price(int basePrice, double score, double baseScore, double steepness, double curve)
        => (int)(Math.Round(Math.Sqrt(basePrice * Math.Pow(score / baseScore, steepness) * curve) / 500, MidpointRounding.AwayFromZero) * 500);

    /// <summary>
    /// Price predicted for <paramref name="score"/> by a log-log line with the given slope through the
    /// mean of the same-ammo, priced weapons.
    /// </summary>
    public static double Curve(IEnumerable<(double Score, int Price)> sameAmmo, double steepness, double score)
    {
        var known = sameAmmo.Where(p => p.Price > 0 && p.Score > 0)
            .Select(p => (X: Math.Log(p.Score), Y: Math.Log(p.Price))).ToArray();
        // Average throws when no same-ammo row has both a positive price and a positive score.
        return Math.Exp(known.Average(p => p.Y) + steepness * (Math.Log(score) - known.Average(p => p.X)));
    }

    public static double Steepness(IEnumerable<(double Score, int Price)> sameAmmo)
    {
        var known = sameAmmo.Where(p => p.Price > 0 && p.Score > 0).Select(p => (X: Math.Log(p.Score), Y: Math.Log(p.Price))).ToArray();
        if (known.Length < 2) return 1;
        var mx = known.Average(p => p.X);
        var my = known.Average(p => p.Y);
        var sxx = known.Sum(p => (p.X - mx) * (p.X - mx));
        if (sxx < 1e-6) return 1;
        // This is the least-squares slope of log price on log score, clamped to 0.5–3. It returns
        // 1 for fewer than two points or when all scores are equal.
        return Math.Min(3, Math.Max(0.5, known.Sum(p => (p.X - mx) * (p.Y - my)) / sxx));
    }

    /// <summary>
    /// Round-trip formatting with the invariant culture keeps the manifest text, and so its hash,
    /// the same across locales.
    /// </summary>
    internal static string Exact(float v) => v.ToString("R", CultureInfo.InvariantCulture);
    /// <summary>
    /// Joins offset, Euler angles and scale as seven comma-separated values.
    /// </summary>
    internal static string Transform(ModelTransform t) => string.Join(",", new[] { t.Offset.X, t.Offset.Y, t.Offset.Z,
        t.EulerAngles.X, t.EulerAngles.Y, t.EulerAngles.Z, t.Scale }.Select(Exact));
}
