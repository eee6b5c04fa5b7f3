// Stand-in for RE4Gameplay's ammunition supply rules: which ammo the Merchant sells and to whom,
// how many come in a stack and at what price (Supplies), and what breakable crates drop (CrateLoot).
using System;
using System.Linq;

namespace RE4Company;

public static partial class Supplies
{
    /// <summary>Every ammo kind the Merchant sells.</summary>
    public static string[] AmmoKinds()
        => WeaponSpec.All.Select(w => w.Ammo).Where(a => !string.IsNullOrEmpty(a) && a != "None" && a != "Energy")
            .Distinct().ToArray();

    /// <summary>Whether the Merchant offers an ammo kind to a player: only ammo for a weapon they carry.</summary>
    public static bool OnSale(Loadout state, string kind)
    {
        if (state == null || kind == null) return false;
        var all = WeaponSpec.All;
        for (int i = 0; i < all.Length; i++)
            if (all[i].Ammo == kind && state.Owns(i)) return true;
        return false;
    }

    /// <summary>How many rounds of a kind come in one purchase.</summary>
    public static int Stack(string kind) => kind switch
    {
        "Handgun ammo" => 10,
        "Shotgun shells" => 5,
        "TMP ammo" => 50,
        "Rifle ammo" => 5,
        "Magnum ammo" => 5,
        "Rockets" => 1,
        "Mine darts" => 5,
        "Arrows" => 10,
        _ => 1,
    };

    /// <summary>What one purchase of a kind costs.</summary>
    public static int Price(string kind) => kind switch
    {
        "Handgun ammo" => 1000,
        "Shotgun shells" => 1500,
        "TMP ammo" => 1500,
        "Rifle ammo" => 2000,
        "Magnum ammo" => 4000,
        "Rockets" => 10000,
        "Mine darts" => 3000,
        "Arrows" => 1000,
        _ => 1000,
    };
}

/// <summary>What a broken crate drops, from a roll of 0-99.</summary>
public static partial class CrateLoot
{
    public static (string kind, int count) Roll(int roll)
    {
        if (roll < 0 || roll > 99) return (null, 0);
        if (roll < 30) return ("Handgun ammo", 10);
        if (roll < 45) return ("Shotgun shells", 5);
        if (roll < 55) return ("TMP ammo", 50);
        if (roll < 62) return ("Rifle ammo", 5);
        if (roll < 66) return ("Magnum ammo", 5);
        if (roll < 70) return ("Mine darts", 5);
        if (roll < 85) return ("Green Herb", 1);
        return (null, 0);
    }
}
