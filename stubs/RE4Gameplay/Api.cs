// Stand-in for RE4Gameplay's add-on API (namespace ResidentEvil.API): GameApi and the definitions an
// add-on registers (modules, items, weapons, characters). Registering records the definition and
// rebuilds RE4Gameplay's tables (AddonCatalogs.Rebuild), as the real API does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RE4Company;

namespace ResidentEvil.API;

/// <summary>The stock weapon a registered weapon copies (RE4Gameplay's weapon order).</summary>
public enum WeaponTemplate
{
    Handgun, Punisher, Blacktail, Matilda, Shotgun, RiotGun, Striker, TMP, Rifle, SemiAutoRifle,
    BrokenButterfly, Killer7, ChicagoTypewriter, RocketLauncher, RocketLauncherSpecial, MineThrower, KrauserBow,
}

/// <summary>The stock character a registered character copies (PlayableCharacters order).</summary>
public enum CharacterTemplate
{
    Leon, Ada, Ashley, Luis, Krauser, Hunk, Wesker,
}

/// <summary>The four things the Merchant tunes up.</summary>
public enum WeaponUpgrade
{
    Power, Speed, Reload, Capacity,
}

public sealed class ModuleInfo
{
    public string Id { get; }
    public string Name { get; }
    public string Version { get; }

    public ModuleInfo(string id, string name, string version)
    {
        Id = id;
        Name = name;
        Version = version;
    }

    public override string ToString() => $"{Id}@{Version}";
}

/// <summary>Position, turn and scale of a model (System.Numerics, as the API is engine-free).</summary>
public readonly struct ModelTransform
{
    public System.Numerics.Vector3 Offset { get; }
    public System.Numerics.Vector3 EulerAngles { get; }
    public float Scale { get; }

    public ModelTransform(System.Numerics.Vector3 offset, System.Numerics.Vector3 eulerAngles, float scale = 1f)
    {
        Offset = offset;
        EulerAngles = eulerAngles;
        Scale = scale;
    }

    public static ModelTransform Identity => new(System.Numerics.Vector3.Zero, System.Numerics.Vector3.Zero, 1f);
}

public sealed class ItemDefinition
{
    public string Id { get; }
    public string Name { get; }
    public int Width { get; }
    public int Height { get; }
    public int StackLimit { get; }
    public int PurchasePrice { get; }
    public int SellPrice { get; }

    public ItemDefinition(string id, string name, int width, int height, int stackLimit = 1, int price = 0, int sellPrice = -1)
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        Name = name ?? id;
        Width = Math.Max(1, width);
        Height = Math.Max(1, height);
        StackLimit = Math.Max(1, stackLimit);
        PurchasePrice = Math.Max(0, price);
        // Unless given, an item sells back for half its price.
        SellPrice = sellPrice >= 0 ? sellPrice : PurchasePrice / 2;
    }

    public override string ToString() => Id;
}

public sealed class WeaponUpgradeStep
{
    public WeaponUpgrade Stat { get; }
    public float Value { get; }
    public int Price { get; }

    public WeaponUpgradeStep(WeaponUpgrade stat, float value, int price)
    {
        Stat = stat;
        Value = value;
        Price = price;
    }
}

public sealed class WeaponDefinition
{
    public ItemDefinition Item { get; }
    public string Id => Item.Id;
    public string Name => Item.Name;
    public WeaponTemplate Template { get; }
    public string AmmoId { get; }
    public int Capacity { get; }
    public float Damage { get; }
    public float Interval { get; }
    public float ReloadSeconds { get; }
    public float Range { get; }
    public float Spread { get; }
    public int Pellets { get; }
    public int Burst { get; }
    public bool Automatic { get; }
    public bool Infinite { get; }
    public ModelTransform HeldTransform { get; }
    public string MuzzlePath { get; }
    public IReadOnlyList<WeaponUpgradeStep> Upgrades { get; }

    public WeaponDefinition(ItemDefinition item, WeaponTemplate template, int capacity = 0, float damage = 0f,
        float interval = 0f, float reloadSeconds = 0f, float range = 0f, float spread = 0f, int pellets = 1,
        int burst = 1, bool automatic = false, bool infinite = false, IEnumerable<WeaponUpgradeStep> upgrades = null,
        string ammoId = null, ModelTransform? heldTransform = null, string muzzlePath = "")
    {
        Item = item ?? throw new ArgumentNullException(nameof(item));
        Template = template;
        Capacity = capacity;
        Damage = damage;
        Interval = interval;
        ReloadSeconds = reloadSeconds;
        Range = range;
        Spread = spread;
        Pellets = Math.Max(1, pellets);
        Burst = Math.Max(1, burst);
        Automatic = automatic;
        Infinite = infinite;
        Upgrades = (upgrades ?? Enumerable.Empty<WeaponUpgradeStep>()).ToList().AsReadOnly();
        AmmoId = ammoId;
        HeldTransform = heldTransform ?? ModelTransform.Identity;
        MuzzlePath = muzzlePath ?? "";
    }

    public override string ToString() => Id;
}

public sealed class CharacterDefinition
{
    public string Id { get; }
    public string Name { get; }
    public CharacterTemplate Template { get; }
    /// <summary>Builds the character's body (a GameObject) when RE4Gameplay needs one.</summary>
    public Func<object> CreateModel { get; }
    public ModelTransform ModelTransform { get; }
    /// <summary>Builds the first-person arms; null uses the template's.</summary>
    public Func<object> CreateFirstPerson { get; }
    public string RightHandPath { get; }
    public string HeadPath { get; }
    public string ChestPath { get; }

    public CharacterDefinition(string id, string name, CharacterTemplate template, Func<object> createModel,
        ModelTransform? modelTransform = null, Func<object> createFirstPerson = null, string rightHandPath = "",
        string headPath = "", string chestPath = "")
    {
        Id = id ?? throw new ArgumentNullException(nameof(id));
        Name = name ?? id;
        Template = template;
        CreateModel = createModel;
        ModelTransform = modelTransform ?? ModelTransform.Identity;
        CreateFirstPerson = createFirstPerson;
        RightHandPath = rightHandPath ?? "";
        HeadPath = headPath ?? "";
        ChestPath = chestPath ?? "";
    }

    public override string ToString() => Id;
}

/// <summary>
/// The add-on API. Each registration is recorded and RE4Gameplay's tables are rebuilt, so a
/// registered weapon has its WeaponSpec row (after the stock ones, in registration order) and a
/// registered character its PlayableCharacter as soon as the call returns.
/// </summary>
public static class GameApi
{
    static readonly List<ModuleInfo> modules = new();
    static readonly List<WeaponDefinition> weapons = new();
    static readonly List<CharacterDefinition> characters = new();
    static readonly List<ItemDefinition> items = new();

    public static IReadOnlyList<ModuleInfo> Modules => modules.AsReadOnly();
    public static IReadOnlyList<WeaponDefinition> Weapons => weapons.AsReadOnly();
    public static IReadOnlyList<CharacterDefinition> Characters => characters.AsReadOnly();

    /// <summary>Every item an add-on brought: its own items and the items of its weapons.</summary>
    internal static IEnumerable<ItemDefinition> CustomItems =>
        items.Concat(weapons.Select(w => w.Item)).ToList();

    /// <summary>
    /// The hash players compare when joining a lobby: every module, custom item, weapon and
    /// character, one line each, hashed with SHA-256.
    /// </summary>
    internal static string Manifest
    {
        get
        {
            var custom = CustomItems.OrderBy(i => i.Id, StringComparer.Ordinal);
            var lines = modules.Select(m => $"{m.Id}@{m.Version}")
                .Concat(custom.Select(i => $"{i.Id}|{i.Width}|{i.Height}|{i.StackLimit}|{i.PurchasePrice}|{i.SellPrice}"))
                .Concat(weapons.Select(w => string.Join("|", "weapon", w.Id, (int)w.Template,
                    w.AmmoId ?? "", w.Capacity, W(w.Damage), W(w.Interval), W(w.ReloadSeconds), W(w.Range), W(w.Spread), w.Pellets,
                    w.Burst, w.Automatic, w.Infinite, Transform(w.HeldTransform), w.MuzzlePath,
                    string.Join(";", w.Upgrades.Select(u => $"{(int)u.Stat}:{W(u.Value)}:{u.Price}")))))
                .Concat(characters.Select(c => string.Join("|", "character", c.Id, c.Name,
                    (int)c.Template, Transform(c.ModelTransform), c.RightHandPath, c.HeadPath, c.ChestPath)));
            using var sha = System.Security.Cryptography.SHA256.Create();
            return Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Join("\n", lines))));
        }
    }

    static string W(float v) => v.ToString("R", CultureInfo.InvariantCulture);

    static string Transform(ModelTransform t) => string.Join(",", new[] { t.Offset.X, t.Offset.Y, t.Offset.Z,
        t.EulerAngles.X, t.EulerAngles.Y, t.EulerAngles.Z, t.Scale }.Select(W));

    public static ModuleInfo RegisterModule(string id, string name, string version)
    {
        if (string.IsNullOrEmpty(id)) throw new ArgumentException("A module needs an id.", nameof(id));
        if (modules.Any(m => m.Id == id)) throw new InvalidOperationException($"Module {id} is already registered.");
        var module = new ModuleInfo(id, name ?? id, version ?? "0.0.0");
        modules.Add(module);
        AddonCatalogs.Rebuild();
        return module;
    }

    public static void RegisterItem(ModuleInfo module, ItemDefinition item)
    {
        Check(module, item?.Id);
        items.Add(item);
        AddonCatalogs.Rebuild();
    }

    /// <summary>Registers a weapon; returns its index in WeaponSpec.All.</summary>
    public static int RegisterWeapon(ModuleInfo module, WeaponDefinition definition)
    {
        Check(module, definition?.Id);
        weapons.Add(definition);
        AddonCatalogs.Rebuild();
        return Array.FindIndex(WeaponSpec.All, w => ReferenceEquals(w.Addon, definition));
    }

    /// <summary>Registers a character; returns its kind in PlayableCharacters.All.</summary>
    public static int RegisterCharacter(ModuleInfo module, CharacterDefinition definition)
    {
        Check(module, definition?.Id);
        characters.Add(definition);
        AddonCatalogs.Rebuild();
        return Array.FindIndex(PlayableCharacters.All, c => ReferenceEquals(c.Addon, definition));
    }

    static void Check(ModuleInfo module, string id)
    {
        if (module == null || !modules.Contains(module)) throw new InvalidOperationException("Register the module first.");
        if (id == null) throw new ArgumentNullException("definition");
        if (weapons.Any(w => w.Id == id) || characters.Any(c => c.Id == id) || items.Any(i => i.Id == id))
            throw new InvalidOperationException($"{id} is already registered.");
    }

    /// <summary>Forgets every registration (for tests) and rebuilds the stock tables.</summary>
    public static void Reset()
    {
        modules.Clear();
        weapons.Clear();
        characters.Clear();
        items.Clear();
        AddonCatalogs.Rebuild();
    }
}
