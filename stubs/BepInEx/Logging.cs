// Stand-in for BepInEx's logging: a named log source that prints each line to the console, as
// the mod loader's console shows it, and hands it to Logger.Listeners.
using System;
using System.Collections.Generic;

namespace BepInEx.Logging;

public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

public static class Logger
{
    /// <summary>Called with every line any source logs, after it is printed.</summary>
    public static readonly List<Action<LogLevel, string, string>> Listeners = new();

    public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);
}

public sealed class ManualLogSource(string sourceName)
{
    public string SourceName { get; } = sourceName;

    public void LogInfo(object data) => Log(LogLevel.Info, data);
    public void LogWarning(object data) => Log(LogLevel.Warning, data);
    public void LogError(object data) => Log(LogLevel.Error, data);

    void Log(LogLevel level, object data)
    {
        var text = data?.ToString();
        Console.WriteLine($"[{level,-7}:{SourceName}] {text}");
        foreach (var listener in Logger.Listeners.ToArray()) listener(level, SourceName, text);
    }
}
