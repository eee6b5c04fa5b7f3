using System;
using System.IO;
using System.Linq;

namespace RE5Arsenal;

/// <summary>The RE5 install the mod packages are read from.</summary>
public static class Re5Folder
{
    public const string ConfigFile = "evnonor.re5gameplay.cfg";

    public const string Setting = "InstallFolder";

    public const string Cache = "RE5Gameplay";

    /// <summary>
    /// Where the packages are read from: the configured folder, else the
    /// "Resident Evil 5" folder beside the game root, and only one whose archive folder exists.
    /// </summary>
    public static string Archives(string configured, string gameRoot) =>
        new[] { configured, Path.Combine(gameRoot, "..", "Resident Evil 5") }
            .Where(folder => !string.IsNullOrEmpty(folder))
            .Select(folder => Path.Combine(folder, "nativePC_MT", "Image", "Archive"))
            .FirstOrDefault(Directory.Exists);

    /// <summary>
    /// Returns the value of the first InstallFolder line, or an empty string when the file or line
    /// is missing; Archives skips an empty value.
    /// </summary>
    public static string Configured(string configFolder)
    {
        string file = Path.Combine(configFolder, ConfigFile);
        if (!File.Exists(file))
            return "";
        // Prefix match, so a longer key starting with InstallFolder also counts; the value is
        // everything after the first '=', trimmed.
        foreach (string line in File.ReadAllLines(file))
            if (line.TrimStart().StartsWith(Setting, StringComparison.Ordinal) && line.Contains("="))
                return line.Substring(line.IndexOf('=') + 1).Trim();
        return "";
    }
}
