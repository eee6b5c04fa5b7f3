// Stand-in for BepInEx's plugin side: BaseUnityPlugin (the MonoBehaviour a plugin's class derives
// from, with its Logger, Config and Info), the BepInPlugin and BepInDependency attributes, and
// PluginInfo, the loader's record of a loaded plugin. As in BepInEx 5, the plugin's constructor
// reads its BepInPlugin attribute, takes its PluginInfo from Chainloader.PluginInfos when the host
// has put one there (and registers a new one when not), names its log source after the plugin's
// name, and opens its settings at Paths.ConfigPath/<GUID>.cfg.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx;

/// <summary>Marks a class as a plugin: its unique GUID, its display name and its version.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BepInPlugin : Attribute
{
    public string GUID { get; protected set; }
    public string Name { get; protected set; }
    /// <summary>The version string parsed as System.Version; null when it does not parse.</summary>
    public Version Version { get; protected set; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = TryParseLongVersion(Version);
    }

    static Version TryParseLongVersion(string version)
    {
        if (System.Version.TryParse(version, out var parsed)) return parsed;
        // BepInEx also takes a single number ("5") as a version.
        return long.TryParse(version, out var major) && major >= 0 && major <= int.MaxValue
            ? new Version((int)major, 0) : null;
    }

    /// <summary>The BepInPlugin attribute of a plugin type, or null when it has none.</summary>
    public static BepInPlugin FromType(Type type) => type?.GetCustomAttribute<BepInPlugin>(false);
}

/// <summary>Names another plugin this one needs (or would use), with the lowest version it takes.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    [Flags]
    public enum DependencyFlags
    {
        /// <summary>The plugin is not loaded without the dependency.</summary>
        HardDependency = 1,
        /// <summary>The dependency is loaded first when present; the plugin loads without it.</summary>
        SoftDependency = 2
    }

    public string DependencyGUID { get; protected set; }
    public DependencyFlags Flags { get; protected set; }
    /// <summary>The lowest version taken; 0.0 when none was given.</summary>
    public Version MinimumVersion { get; protected set; }

    public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
    {
        this.DependencyGUID = DependencyGUID;
        this.Flags = Flags;
        MinimumVersion = new Version();
    }

    public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) : this(DependencyGUID)
    {
        MinimumVersion = Version.TryParse(MinimumDependencyVersion, out var parsed) ? parsed : new Version();
    }
}

/// <summary>The loader's record of one plugin: its metadata, where its assembly lies, its instance.</summary>
public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public IEnumerable<BepInDependency> Dependencies { get; set; } = Array.Empty<BepInDependency>();
    /// <summary>The path of the plugin's assembly file.</summary>
    public string Location { get; set; } = "";
    /// <summary>The plugin's component once it has been made; null before.</summary>
    public BaseUnityPlugin Instance { get; set; }

    public override string ToString() => $"{Metadata?.Name} {Metadata?.Version}";
}

/// <summary>The base of every plugin: a MonoBehaviour with its own log, settings file and info.</summary>
public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    /// <summary>The plugin's log source, named after its BepInPlugin name.</summary>
    protected ManualLogSource Logger { get; }
    /// <summary>The plugin's settings, at Paths.ConfigPath/&lt;GUID&gt;.cfg.</summary>
    public ConfigFile Config { get; }
    /// <summary>The plugin's metadata, assembly location and instance.</summary>
    public PluginInfo Info { get; }

    protected BaseUnityPlugin()
    {
        var metadata = BepInPlugin.FromType(GetType())
            ?? throw new InvalidOperationException("Can't create an instance of " + GetType().FullName
                + " because it inherits from BaseUnityPlugin and the BepInPlugin attribute is missing.");
        if (Chainloader.PluginInfos.TryGetValue(metadata.GUID ?? "", out var known) && known != null)
        {
            Info = known;
            Info.Metadata ??= metadata;
            if (string.IsNullOrEmpty(Info.Location)) Info.Location = GetType().Assembly.Location;
        }
        else
        {
            Info = new PluginInfo
            {
                Metadata = metadata,
                Dependencies = GetType().GetCustomAttributes<BepInDependency>(true).ToArray(),
                Location = GetType().Assembly.Location
            };
            if (metadata.GUID != null) Chainloader.PluginInfos[metadata.GUID] = Info;
        }
        Info.Instance = this;
        Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath ?? "", metadata.GUID + ".cfg"));
    }
}
