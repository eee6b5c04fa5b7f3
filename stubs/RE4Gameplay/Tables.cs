// Stand-in for RE4Gameplay's per-weapon and per-character tables: the stock weapons and characters,
// each table created in its type's static constructor with a literal row count, as the preloader's
// layout check reads them.
namespace RE4Company;

public partial class WeaponSpec
{
    public string Name;
    public int Capacity;
    public int Power;
    public int Price;
    public int Pellets;
    public int Burst;
    public float Interval;
    public float Reload;
    public string Ammo;
    public bool Infinite;
    public int Width;
    public int Height;
    // The motion set the weapon is held and fired with: 0 pistol, 1 shotgun, 2 machine gun, 3 rifle,
    // 4 launcher, 5 bow.
    public int Motion;
    public float Range;
    public string Mode;

    public static WeaponSpec[] All;

    static WeaponSpec()
    {
        All = new WeaponSpec[17];
        var rows = new (string Name, int Capacity, int Power, int Price, int Pellets, float Interval, float Reload, string Ammo, int Width, int Height, int Motion, float Range, string Mode)[]
        {
            ("Handgun", 10, 100, 8000, 1, 0.47f, 1.73f, "Handgun ammo", 3, 2, 0, 30f, "bullet"),
            ("Punisher", 10, 90, 20000, 1, 0.47f, 1.7f, "Handgun ammo", 3, 2, 0, 30f, "bullet"),
            ("Blacktail", 15, 160, 24000, 1, 0.4f, 1.7f, "Handgun ammo", 3, 2, 0, 30f, "bullet"),
            ("Matilda", 15, 75, 70000, 1, 0.17f, 1.73f, "Handgun ammo", 4, 2, 0, 30f, "bullet"),
            ("Shotgun", 6, 400, 20000, 6, 1.53f, 3f, "Shotgun shells", 8, 2, 1, 15f, "pellets"),
            ("Riot Gun", 7, 500, 32000, 6, 1.53f, 3f, "Shotgun shells", 8, 2, 1, 15f, "pellets"),
            ("Striker", 12, 600, 43000, 6, 0.7f, 3f, "Shotgun shells", 7, 2, 1, 15f, "pellets"),
            ("TMP", 30, 40, 15000, 1, 0.1f, 1.5f, "TMP ammo", 4, 2, 2, 25f, "bullet"),
            ("Rifle", 5, 400, 12000, 1, 2.73f, 4f, "Rifle ammo", 9, 2, 3, 100f, "bullet"),
            ("Semi-auto Rifle", 10, 450, 35000, 1, 0.8f, 2.33f, "Rifle ammo", 9, 2, 3, 100f, "bullet"),
            ("Broken Butterfly", 6, 1300, 38000, 1, 0.7f, 3.67f, "Magnum ammo", 6, 2, 0, 40f, "bullet"),
            ("Killer7", 7, 2500, 77700, 1, 0.7f, 1.83f, "Magnum ammo", 5, 2, 0, 40f, "bullet"),
            ("Chicago Typewriter", 100, 1000, 1000000, 1, 0.1f, 1f, "None", 9, 3, 2, 30f, "bullet"),
            ("Rocket Launcher", 1, 30000, 30000, 1, 1f, 0f, "Rockets", 8, 2, 4, 200f, "rocket"),
            ("Rocket Launcher Special", 1, 30000, 1000000, 1, 1f, 0f, "None", 8, 2, 4, 200f, "rocket"),
            ("Mine Thrower", 5, 1000, 28000, 1, 1.6f, 2.5f, "Mine darts", 9, 2, 4, 60f, "mine"),
            ("Krauser Bow", 1, 700, 50000, 1, 1.2f, 1f, "Arrows", 7, 3, 5, 80f, "arrow"),
        };
        for (var i = 0; i < rows.Length; i++)
        {
            var r = rows[i];
            All[i] = new WeaponSpec
            {
                Name = r.Name, Capacity = r.Capacity, Power = r.Power, Price = r.Price, Pellets = r.Pellets, Burst = r.Name == "Matilda" ? 3 : 1,
                Interval = r.Interval, Reload = r.Reload, Ammo = r.Ammo, Infinite = r.Ammo == "None", Width = r.Width,
                Height = r.Height, Motion = r.Motion, Range = r.Range, Mode = r.Mode,
            };
        }
    }
}

public static partial class WeaponRigRules
{
    public static string[] Banks;
    public static string[] Parents;

    static WeaponRigRules()
    {
        Banks = new string[17];
        Parents = new string[17];
        for (var i = 0; i < 17; i++)
        {
            Banks[i] = "wp" + i.ToString("x2");
            Parents[i] = i == 16 ? "left hand" : i == 4 || i == 5 || i == 6 || i >= 8 ? "both hands" : "right hand";
        }
    }
}

public static partial class OriginalShop
{
    public static int[] Purchase;
    public static int[] Power;
    public static int[] Capacity;

    static OriginalShop()
    {
        Purchase = new int[17];
        Power = new int[17];
        Capacity = new int[17];
        for (var i = 0; i < 17; i++)
        {
            Purchase[i] = WeaponSpec.All[i].Price;
            Power[i] = WeaponSpec.All[i].Power;
            Capacity[i] = WeaponSpec.All[i].Capacity;
        }
    }
}

public static partial class HeldWeaponRules
{
    static float[] lengths;

    static HeldWeaponRules()
    {
        lengths = new float[17];
        for (var i = 0; i < 17; i++) lengths[i] = WeaponSpec.All[i].Width * 0.1f;
    }
}

public static partial class ShopRules
{
    static int[] prices;

    static ShopRules()
    {
        prices = new int[17];
        // The shop sells at the original purchase prices.
        for (var i = 0; i < 17; i++) prices[i] = OriginalShop.Purchase[i];
    }
}

// Five upgrade levels a weapon, with the shop's price for each step.
public static partial class RetailTune
{
    public static int[][] Maximum;
    public static int[][] Capacity;
    public static double[][] Power;
    public static double[][] Interval;
    public static double[][] Reload;
    public static int[][] PowerPrice;
    public static int[][] SpeedPrice;
    public static int[][] ReloadPrice;
    public static int[][] CapacityPrice;
    public static double[][] Far;

    static RetailTune()
    {
        Maximum = new int[17][];
        Capacity = new int[17][];
        Power = new double[17][];
        Interval = new double[17][];
        Reload = new double[17][];
        PowerPrice = new int[17][];
        SpeedPrice = new int[17][];
        ReloadPrice = new int[17][];
        CapacityPrice = new int[17][];
        Far = new double[17][];
        for (var i = 0; i < 17; i++)
        {
            var w = WeaponSpec.All[i];
            var tuned = WeaponTunes.Tunable(i);
            // One maximum level for each upgradable stat: power, speed, reload and capacity.
            var most = tuned ? 5 : 1;
            Maximum[i] = [most, most, most, most];
            Capacity[i] = new int[5];
            Power[i] = new double[5];
            Interval[i] = new double[5];
            Reload[i] = new double[5];
            PowerPrice[i] = new int[5];
            SpeedPrice[i] = new int[5];
            ReloadPrice[i] = new int[5];
            CapacityPrice[i] = new int[5];
            Far[i] = new double[5];
            for (var k = 0; k < 5; k++)
            {
                var level = tuned ? k : 0;
                Capacity[i][k] = w.Capacity + w.Capacity * level / 4;
                Power[i][k] = 1.0 + 0.15 * level;
                Interval[i][k] = w.Interval * 30.0 * (1 - 0.05 * level);
                Reload[i][k] = w.Reload * 30.0 * (1 - 0.1 * level);
                PowerPrice[i][k] = tuned ? w.Price / 4 * (k + 1) : 0;
                SpeedPrice[i][k] = tuned ? w.Price / 5 * (k + 1) : 0;
                ReloadPrice[i][k] = tuned ? w.Price / 6 * (k + 1) : 0;
                CapacityPrice[i][k] = tuned ? w.Price / 5 * (k + 1) : 0;
                Far[i][k] = 1.0;
            }
        }
    }
}

public static partial class WeaponTunes
{
    // Weapons with infinite ammo and the bow have no upgrades.
    public static bool Tunable(int index) =>
        index >= 0 && index < WeaponSpec.All.Length && !WeaponSpec.All[index].Infinite && WeaponSpec.All[index].Ammo != "Arrows";
}

public partial class PlayableCharacter
{
    public int Kind;
    public string Key;
    public string Name;
    public string Bank;
    public string[] Parts;

    public PlayableCharacter(int kind, string key, string name, string bank, string[] parts)
    {
        Kind = kind;
        Key = key;
        Name = name;
        Bank = bank;
        Parts = parts;
    }
}

public static partial class PlayableCharacters
{
    public static PlayableCharacter[] All;

    static PlayableCharacters()
    {
        All = new PlayableCharacter[7];
        All[0] = new PlayableCharacter(0, "leon", "Leon", "pl00", ["head", "body", "jacket"]);
        All[1] = new PlayableCharacter(1, "ada", "Ada", "pl03", ["head", "body", "dress"]);
        All[2] = new PlayableCharacter(2, "ashley", "Ashley", "pl01", ["head", "body", "skirt"]);
        All[3] = new PlayableCharacter(3, "luis", "Luis", "pl02", ["head", "body"]);
        All[4] = new PlayableCharacter(4, "krauser", "Krauser", "pl04", ["head", "body", "arm"]);
        All[5] = new PlayableCharacter(5, "hunk", "HUNK", "pl05", ["head", "body"]);
        All[6] = new PlayableCharacter(6, "wesker", "Wesker", "pl06", ["head", "body", "coat"]);
    }
}

// The grunt sounds each character makes, one wave list a voice; characters past the table's end
// fall back to the first voice.
public static partial class CharacterGrunts
{
    static int[][] waves;

    static CharacterGrunts()
    {
        waves = new int[5][];
        for (var i = 0; i < 5; i++) waves[i] = [100 * i + 1, 100 * i + 2, 100 * i + 3];
    }
}
