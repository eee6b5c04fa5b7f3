// Stand-in for LethalLevelLoader's level list, with only what this mod reads: PatchedContent's
// ExtendedLevels, each with the game's SelectableLevel and whether its route is locked.
using System.Collections.Generic;

namespace LethalLevelLoader;

/// <summary>A moon the level loader knows: the game's level and whether the route to it is locked.</summary>
public class ExtendedLevel
{
    public SelectableLevel SelectableLevel { get; set; }
    public bool IsRouteLocked { get; set; }
}

/// <summary>What the level loader has added to the game.</summary>
public static class PatchedContent
{
    /// <summary>Every moon, the game's own and the added ones; the host fills it.</summary>
    public static List<ExtendedLevel> ExtendedLevels { get; } = new();
}
