/*
 * Replaces the walk, run and back motions of the wep13 bank with blends when they are judged
 * broken. Each blend keeps the non-arm tracks of the matching wep00 clip and takes arm parts 5 to
 * 17 from the wep13 idle clip. The results are stored by reflection into the private static clips
 * dictionary of OriginalMotion, under keys such as "wep13_walk". Install reports which moves it
 * replaced and which it kept.
 */
using System;
using RE4Company;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace RE5Arsenal.Re5;

/// <summary>Unarmed leg motion with the gun's idle arms laid over it.</summary>
public static class Gait
{
    public static readonly string[] Moves = ["walk", "run", "back"];

    public static bool Broken(string move, byte[] clip, byte[] unarmedRun, byte[] unarmed)
    {
        // A non-run gun clip that is byte-identical to the unarmed run counts as broken.
        if (move != "run" && clip.AsSpan().SequenceEqual(unarmedRun)) return true;
        return new FcvClip(clip).RootDistance < 0.5f * new FcvClip(unarmed).RootDistance;
    }

    public static (List<string> installed, List<string> skipped) Install(string motions)
    {
        var installed = new List<string>();
        var skipped = new List<string>();
        string gunIdle = Path.Combine(motions, "wep13_idle.fcv");
        string unarmedRun = Path.Combine(motions, "wep00_run.fcv");
        // Without the gun idle or the unarmed run file, nothing is installed and both lists are
        // empty.
        if (!File.Exists(gunIdle) || !File.Exists(unarmedRun)) return (installed, skipped);
        var clips = typeof(OriginalMotion).GetField("clips", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.GetValue(null) as Dictionary<string, FcvClip> ?? throw new MissingFieldException(nameof(OriginalMotion), "clips");
        var idle = new FcvClip(File.ReadAllBytes(gunIdle));
        byte[] run = File.ReadAllBytes(unarmedRun);
        var mixed = new Dictionary<string, FcvClip>();
        foreach (string move in Moves)
        {
            string unarmed = Path.Combine(motions, $"wep00_{move}.fcv");
            string source = Path.Combine(motions, $"wep13_{move}.fcv");
            // A move that lacks either file goes into neither list.
            if (!File.Exists(unarmed) || !File.Exists(source)) continue;
            byte[] clip = File.ReadAllBytes(unarmed);
            if (!Broken(move, File.ReadAllBytes(source), run, clip)) { skipped.Add(move); continue; }
            mixed["wep13_" + move] = Mix(clip, idle);
            installed.Add(move);
        }
        // The shared dictionary is written only after every blend is built.
        foreach (var kv in mixed)
        {
            clips[kv.Key] = kv.Value;
        }
        return (installed, skipped);
    }

    public const string Bank = "wep13";
    public const string Legs = "wep00";
    const int ArmsFrom = 5, ArmsTo = 17;

    public static FcvClip Mix(byte[] legs, FcvClip upper)
    {
        var clip = new FcvClip(legs);
        // Leg tracks come first, followed by the upper clip's arm tracks.
        var tracks = clip.Tracks.Where(t => t.Part < ArmsFrom || t.Part > ArmsTo)
            .Concat(upper.Tracks.Where(t => t.Part >= ArmsFrom && t.Part <= ArmsTo)).ToArray();
        typeof(FcvClip).GetField("Tracks").SetValue(clip, tracks);
        return clip;
    }
}
