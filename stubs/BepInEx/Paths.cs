// Stand-in for BepInEx's Paths: the folders the mod loader hands its plugins. The host's part
// (the start, or a test) sets them before the mod runs.
namespace BepInEx;

public static class Paths
{
    public static string CachePath { get; set; } = "";
    public static string ConfigPath { get; set; } = "";
    public static string GameRootPath { get; set; } = "";
}
