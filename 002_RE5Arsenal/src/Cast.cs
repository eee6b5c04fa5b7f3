using System.Linq;

namespace RE5Arsenal;

/// <summary>
/// The characters of the mod: the original character each one replaces, their
/// models, costumes, heights, voices and menu calls.
/// </summary>
public static class Cast
{
    public const double Leon = 180d;

    public const int CallSound = 101;

    /// <summary>
    /// Each character and costume with the original character it replaces, its
    /// model and its key.
    /// </summary>
    public static readonly (string Name, string Like, string Model, string Key)[] All =
    {
        ("Chris", "Leon", "uPl00ChrisNormal", "chris"),
        ("Sheva", "Ada", "uPl01ShebaNormal", "sheva"),
        ("Chris (Heavy Metal)", "Leon", "uPl00ChrisCos3", "chris_heavymetal"),
        ("Sheva (Fairy Tale)", "Ada", "uPl01ShebaCos4", "sheva_fairytale"),
    };

    /// <summary>
    /// The costumes and the character who wears each one.
    /// </summary>
    public static readonly (string Costume, string Wearer)[] Costumes =
    {
        ("Chris (Heavy Metal)", "Chris"),
        ("Sheva (Fairy Tale)", "Sheva"),
    };

    /// <summary>
    /// Height of each character, in centimetres.
    /// </summary>
    public static readonly (string Name, double Height)[] Heights =
    {
        ("Chris", 185),
        ("Sheva", 165),
    };

    /// <summary>
    /// Voice code of each character.
    /// </summary>
    public static readonly (string Name, string Initial)[] Voices =
    {
        ("Chris", "c"),
        ("Sheva", "s"),
    };

    /// <summary>
    /// Menu sound identifiers of the cardinal directions.
    /// </summary>
    public static readonly (string label, int Id)[] Calls =
    {
        ("Up", 16),
        ("Down", 27),
        ("Left", 41),
        ("Right", 49),
    };

    /// <summary>
    /// The character behind a name: the name itself, or the wearer of a costume.
    /// </summary>
    public static string Person(string name)
    {
        // Names that are not costumes, including unknown ones, come back unchanged. "Sheva (Fairy
        // Tale)" gives "Sheva".
        return Costumes.Where(c => c.Costume == name).Select(c => c.Wearer).DefaultIfEmpty(name).First();
    }

    /// <summary>
    /// The key of the character behind a name.
    /// </summary>
    public static string PersonKey(string name)
    {
        // Costumes resolve to their wearer's key, so "Chris (Heavy Metal)" gives "chris", not
        // "chris_heavymetal". Matching is exact and case-sensitive. A person with no entry in All
        // makes First throw.
        return All.First(m => m.Name == Cast.Person(name)).Key;
    }
}
