// Stand-in for RE4Gameplay's weapon and character tables beyond the stock rows of Tables.cs: the
// further WeaponSpec / PlayableCharacter members, the rule tables' lookups, and AddonCatalogs, which
// rebuilds WeaponSpec.All and PlayableCharacters.All from the stock rows plus every add-on
// registration (GameApi). Per-weapon data past the stock rows is answered from the row's template.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using ResidentEvil.API;

namespace RE4Company;

public partial class WeaponSpec
{
    /// <summary>Model file path without its ".r4m" extension.</summary>
    public string Model;
    /// <summary>Case icon name.</summary>
    public string Icon;
    /// <summary>Sound bank (path prefix: "{Sound}_{index:000}.wav").</summary>
    public string Sound;
    /// <summary>Index of the shot in the sound bank.</summary>
    public int ShotSound = 1;
    /// <summary>Motion bank of the weapon's animations ("wep13" for the Rocket Launcher).</summary>
    public string AnimationBank;
    /// <summary>RE4's weapon script name, which the hand bindings key on.</summary>
    public string WeaponScript;
    /// <summary>The bank the weapon's motion sounds (reload and so on) play from.</summary>
    public string MotionBank;
    /// <summary>Index of the reload sound in MotionBank.</summary>
    public int ReloadWave = 20;
    public float Spread;
    public bool Automatic;
    /// <summary>The add-on weapon this row was built for; null for stock weapons.</summary>
    public WeaponDefinition Addon;
    /// <summary>The stock weapon whose model, rig and rules this row borrows (its own index for stock rows).</summary>
    public int ReferenceIndex = -1;

    /// <summary>The stock weapon a weapon copies: itself for stock weapons, its template otherwise.</summary>
    public static int Template(int weapon)
    {
        var all = All;
        if (weapon < 0 || weapon >= all.Length) return weapon;
        var w = all[weapon];
        if (w.Addon != null) return (int)w.Addon.Template;
        if (weapon < AddonCatalogs.StockWeapons) return weapon;
        return w.ReferenceIndex >= 0 ? w.ReferenceIndex : weapon;
    }

    /// <summary>
    /// The row of a per-weapon table (of the given length) that applies to a weapon: its own row
    /// when the table has one, else its reference (template) weapon's, else the first.
    /// </summary>
    internal static int Stock(int weapon, int length = int.MaxValue)
    {
        var all = All;
        int stock = Math.Min(length, AddonCatalogs.StockWeapons);
        if (weapon >= 0 && weapon < stock) return weapon;
        if (weapon < 0 || weapon >= all.Length) return 0;
        var reference = all[weapon].ReferenceIndex;
        if (reference >= 0 && reference < stock) return reference;
        var template = Template(weapon);
        return template >= 0 && template < stock ? template : 0;
    }

    public override string ToString() => Name;
}

public partial class PlayableCharacter
{
    /// <summary>The add-on character this entry was built for; null for stock characters.</summary>
    public CharacterDefinition Addon;
    /// <summary>The stock character an add-on character borrows from; -1 for stock characters.</summary>
    public int ReferenceKind = -1;
    /// <summary>The suit the character wears; -1 for its own.</summary>
    public int SuitId = -1;
    int persona = -1;

    /// <summary>The voice whose grunts the character makes (CharacterGrunts row).</summary>
    public int Persona
    {
        get => persona >= 0 ? persona : CharacterGrunts.Voice(Kind);
        set => persona = value;
    }

    public override string ToString() => Name;
}

public static partial class PlayableCharacters
{
    static readonly Dictionary<ulong, int> chosen = new();

    /// <summary>Makes a player play as a character (by kind).</summary>
    public static void Choose(ulong client, int kind) => chosen[client] = kind;

    /// <summary>The character a player plays as; Leon unless another was chosen, null without a player.</summary>
    public static PlayableCharacter For(PlayerControllerB player)
    {
        if (player == null) return null;
        var all = All;
        if (all.Length == 0) return null;
        return chosen.TryGetValue(player.actualClientId, out var kind) && kind >= 0 && kind < all.Length
            ? all[kind] : all[0];
    }
}

public static partial class CharacterGrunts
{
    /// <summary>The grunt voice of a kind: its own row where one exists, otherwise the first voice.</summary>
    public static int Voice(int kind) => waves != null && kind >= 0 && kind < waves.Length ? kind : 0;

    /// <summary>The grunt sounds of a kind.</summary>
    public static int[] For(int kind) => waves == null || waves.Length == 0 ? Array.Empty<int>()
        : kind >= 0 && kind < waves.Length && waves[kind] != null ? waves[kind] : waves[0];
}

public static partial class WeaponRigRules
{
    public static string Bank(int weapon) => Banks[WeaponSpec.Stock(weapon, Banks.Length)];
    public static string Parent(int weapon) => Parents[WeaponSpec.Stock(weapon, Parents.Length)];
}

/// <summary>How a weapon sits in the hands: which bone grips it and how it is turned.</summary>
public sealed class HeldWeaponProfile
{
    /// <summary>The bone that holds the weapon: 10 for the right hand, 16 for the left.</summary>
    public int GripBone = 10;
    /// <summary>Yaw of the grip, in degrees.</summary>
    public float Yaw;
    /// <summary>Length of the weapon, in metres.</summary>
    public float Length;
    /// <summary>Whether the other hand supports the weapon.</summary>
    public bool TwoHanded;
    /// <summary>Where the other hand holds the fore-end, in the weapon's space.</summary>
    public System.Numerics.Vector3 ForeEnd;
    /// <summary>Where the wrist sits, in the weapon's space.</summary>
    public System.Numerics.Vector3 Wrist;

    public HeldWeaponProfile Clone() => (HeldWeaponProfile)MemberwiseClone();
}

public static partial class HeldWeaponRules
{
    /// <summary>The weapon's held profile; weapons past the stock rows use their template's.</summary>
    public static HeldWeaponProfile For(int weapon)
    {
        var length = lengths[WeaponSpec.Stock(weapon, lengths.Length)];
        var twoHanded = WeaponRigRules.Parent(weapon) == "both hands";
        return new HeldWeaponProfile
        {
            GripBone = WeaponRigRules.Parent(weapon) == "left hand" ? 16 : 10,
            Yaw = twoHanded ? 0f : 5f,
            Length = length,
            TwoHanded = twoHanded,
            ForeEnd = twoHanded ? new System.Numerics.Vector3(0f, -0.02f, length * 0.6f) : System.Numerics.Vector3.Zero,
            Wrist = new System.Numerics.Vector3(0f, -0.04f, -0.02f),
        };
    }

    /// <summary>Where the wrist sits on the weapon, in the weapon's space.</summary>
    public static System.Numerics.Vector3 Wrist(int index) => new(0f, -0.04f, -0.02f - 0.01f * lengths[WeaponSpec.Stock(index, lengths.Length)]);

    /// <summary>Whether the supporting hand is placed on the weapon by IK.</summary>
    public static bool SupportIK(int weapon) => WeaponRigRules.Parent(weapon) == "both hands";
}

public static partial class ShopRules
{
    /// <summary>What the Merchant charges for a weapon; weapons past the stock rows cost their row's price.</summary>
    public static int Price(int weapon)
    {
        if (weapon >= 0 && weapon < prices.Length) return prices[weapon];
        var all = WeaponSpec.All;
        return weapon >= 0 && weapon < all.Length ? all[weapon].Price : 0;
    }

    /// <summary>Whether one more round of a launcher-like weapon may be bought.</summary>
    public static bool CanRefillRocket(Loadout state, int weapon)
    {
        if (state == null || weapon < 0 || weapon >= WeaponSpec.All.Length || !state.Owns(weapon)) return false;
        return weapon < state.Loaded.Length && state.Loaded[weapon] < state.Capacity(weapon);
    }
}

public static partial class WeaponTunes
{
    /// <summary>The Merchant's price for a stock weapon's upgrade step.</summary>
    public static int Price(int weapon, int stat, int level)
    {
        if (weapon < 0 || weapon >= RetailTune.PowerPrice.Length || level < 0) return 0;
        var table = stat switch
        {
            0 => RetailTune.PowerPrice,
            1 => RetailTune.SpeedPrice,
            2 => RetailTune.ReloadPrice,
            3 => RetailTune.CapacityPrice,
            _ => null,
        };
        return table == null || level >= table[weapon].Length ? 0 : table[weapon][level];
    }

    /// <summary>
    /// How many levels a weapon has in an upgrade category (0 power, 1 speed, 2 reload, 3
    /// capacity): a stock weapon's retail ladder, an add-on weapon's registered steps.
    /// </summary>
    public static int Maximum(int weapon, int category)
    {
        var all = WeaponSpec.All;
        if (weapon < 0 || weapon >= all.Length || category < 0 || category > 3) return 0;
        var addon = all[weapon].Addon;
        if (addon != null) return addon.Upgrades.Count(u => (int)u.Stat == category);
        if (weapon >= RetailTune.Maximum.Length) return 0;
        var levels = RetailTune.Maximum[weapon];
        return category < levels.Length ? levels[category] : levels[0];
    }

    /// <summary>The exclusive upgrade a fully upgraded weapon offers; empty when it has none.</summary>
    public static string ExclusiveDescription(int weapon)
    {
        var all = WeaponSpec.All;
        if (weapon < 0 || weapon >= all.Length) return "";
        return all[weapon].Name switch
        {
            "Punisher" => "Penetrates five enemies",
            "Blacktail" => "Power x1.5",
            "Matilda" => "Capacity 100",
            "Riot Gun" => "Power x1.5",
            "Striker" => "Capacity 100",
            "TMP" => "Power x1.5",
            "Rifle" => "Power x2",
            "Semi-auto Rifle" => "Power x2",
            "Broken Butterfly" => "Power x2",
            "Handgun" => "Critical x5",
            "Shotgun" => "Wider spread",
            "Mine Thrower" => "Homing",
            _ => "",
        };
    }

    /// <summary>The price of the exclusive upgrade; 0 when there is none.</summary>
    public static int ExclusivePrice(int weapon)
    {
        if (string.IsNullOrEmpty(ExclusiveDescription(weapon))) return 0;
        return Math.Max(1, ShopRules.Price(weapon)) * 3 / 2;
    }
}

/// <summary>
/// Builds WeaponSpec.All and PlayableCharacters.All from the stock rows and the add-ons' registered
/// weapons and characters. A registered weapon gets a copy of its template's row (Addon set,
/// ReferenceIndex its template); a registered character a copy of its template (ReferenceKind the
/// template). Runs after every registration.
/// </summary>
internal static class AddonCatalogs
{
    static readonly MethodInfo copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// How many stock weapons there are: the rows ahead of the first add-on row (the rows Tables.cs
    /// builds, and any a preloader added to them).
    /// </summary>
    internal static int StockWeapons
    {
        get
        {
            var all = WeaponSpec.All;
            int i = 0;
            while (i < all.Length && all[i] != null && all[i].Addon == null) i++;
            return i;
        }
    }

    /// <summary>Fills in what Tables.cs leaves out of a stock row.</summary>
    static void Dress(WeaponSpec w, int index)
    {
        string bank = index < WeaponRigRules.Banks.Length ? WeaponRigRules.Banks[index] : "wp" + index.ToString("x2");
        w.AnimationBank ??= "wep" + index.ToString("00");
        w.WeaponScript ??= bank;
        w.Model ??= Path.Combine(Plugin.AssetPath, "models", bank);
        w.Icon ??= "re4/" + bank;
        w.Sound ??= Path.Combine(Plugin.AssetPath, "sounds", bank);
        w.MotionBank ??= Path.Combine(Plugin.AssetPath, "sounds", "motion_" + w.AnimationBank);
        if (w.ReferenceIndex < 0) w.ReferenceIndex = index;
        if (w.Spread == 0f) w.Spread = w.Pellets > 1 ? 0.3f : 0.02f;
        // Weapons that fire ten or more shots a second are automatic.
        w.Automatic |= w.Interval > 0f && w.Interval <= 0.15f;
    }

    /// <summary>
    /// Rebuilds both tables: the stock rows (every row no add-on brought), then one row for each
    /// registered weapon and one entry for each registered character, in registration order.
    /// </summary>
    internal static void Rebuild()
    {
        var stock = WeaponSpec.All.Where(w => w != null && w.Addon == null).ToList();
        for (int i = 0; i < stock.Count; i++) Dress(stock[i], i);
        var weapons = new List<WeaponSpec>(stock);
        foreach (var definition in GameApi.Weapons)
            weapons.Add(Row(stock, definition));
        WeaponSpec.All = weapons.ToArray();

        var cast = PlayableCharacters.All.Where(c => c != null && c.Addon == null).ToList();
        var characters = new List<PlayableCharacter>(cast);
        foreach (var definition in GameApi.Characters)
            characters.Add(Person(cast, characters.Count, definition));
        PlayableCharacters.All = characters.ToArray();
    }

    static WeaponSpec Row(List<WeaponSpec> stock, WeaponDefinition d)
    {
        int template = (int)d.Template;
        if (template < 0 || template >= stock.Count) template = 0;
        var row = (WeaponSpec)copy.Invoke(stock[template], null);
        row.Name = d.Item.Name;
        row.Width = d.Item.Width;
        row.Height = d.Item.Height;
        row.Price = d.Item.PurchasePrice;
        if (d.Capacity > 0) row.Capacity = d.Capacity;
        if (d.Damage > 0) row.Power = (int)Math.Round(d.Damage);
        if (d.Interval > 0) row.Interval = d.Interval;
        if (d.ReloadSeconds > 0) row.Reload = d.ReloadSeconds;
        if (d.Range > 0) row.Range = d.Range;
        row.Spread = d.Spread;
        row.Pellets = d.Pellets;
        row.Burst = d.Burst;
        row.Automatic = d.Automatic;
        row.Infinite = d.Infinite;
        if (d.AmmoId != null) row.Ammo = d.AmmoId;
        row.Addon = d;
        row.ReferenceIndex = template;
        return row;
    }

    static PlayableCharacter Person(List<PlayableCharacter> cast, int kind, CharacterDefinition d)
    {
        int template = (int)d.Template;
        if (template < 0 || template >= cast.Count) template = 0;
        var reference = cast[template];
        return new PlayableCharacter(kind, reference.Key, d.Name, reference.Bank, (string[])reference.Parts.Clone())
        {
            Addon = d,
            ReferenceKind = template,
        };
    }

    /// <summary>Points the stock rows' files at a moved asset folder.</summary>
    internal static void Moved(string from, string to)
    {
        if (string.IsNullOrEmpty(from) || to == null) return;
        string Move(string path) => path != null && path.StartsWith(from, StringComparison.Ordinal) ? to + path.Substring(from.Length) : path;
        foreach (var w in WeaponSpec.All)
        {
            if (w == null || w.Addon != null) continue;
            w.Model = Move(w.Model);
            w.Sound = Move(w.Sound);
            w.MotionBank = Move(w.MotionBank);
        }
    }

    /// <summary>Runs the first build as RE4Gameplay loads, so the stock rows are complete from the start.</summary>
#pragma warning disable CA2255 // the stand-in loads as RE4Gameplay does, on first use of its assembly
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Load() => Rebuild();
}
