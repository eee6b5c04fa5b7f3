// Stand-in for BepInEx's configuration: a plugin's settings file of [Section] headers and
// "Key = Value" lines. Bind reads a setting's value from the file, and writes its default there
// when the file does not hold it yet.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

public sealed class ConfigFile(string configPath)
{
    public string ConfigFilePath { get; } = configPath;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        var lines = File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : [];
        var inSection = false;
        foreach (var line in lines.Select(l => l.Trim()))
        {
            if (line.StartsWith('[')) inSection = line == "[" + section + "]";
            else if (inSection && line.Contains('=') && line[..line.IndexOf('=')].Trim() == key)
                return new ConfigEntry<T>((T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(line[(line.IndexOf('=') + 1)..].Trim()));
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.AppendAllLines(ConfigFilePath, [$"[{section}]", "## " + description, $"{key} = {defaultValue}", ""]);
        return new ConfigEntry<T>(defaultValue);
    }
}

public sealed class ConfigEntry<T>(T value)
{
    public T Value { get; set; } = value;
}
