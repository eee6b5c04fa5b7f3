// Stand-in for BepInEx's Chainloader: the loader's table of loaded plugins by GUID. Nothing loads
// plugins here; the host (the start, or a test) puts the PluginInfo of each plugin it pretends is
// loaded into PluginInfos, and a plugin made without an entry adds its own when it is constructed.
using System.Collections.Generic;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    /// <summary>Every loaded plugin's info, keyed by its GUID.</summary>
    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
}
