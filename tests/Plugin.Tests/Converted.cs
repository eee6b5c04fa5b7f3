using System.IO;
using System.Linq;
using RE5Arsenal.Re5;

namespace RE5Arsenal.Tests;

/// <summary>A cache as the plugin's converter leaves it, for the test classes' Lay.</summary>
static class Converted
{
    /// <summary>The RE5Gameplay cache under a folder, with the converter's folders and stamp (its
    /// private Stamp: a cache without it is converted again, and what the start found deleted).</summary>
    public static string Cache(string under)
    {
        string cache = Path.Combine(under, "RE5Gameplay");
        foreach (var folder in new[] { "models", "icons", "audio" })
            Directory.CreateDirectory(Path.Combine(cache, folder));
        File.WriteAllText(Path.Combine(cache, "stamp.txt"), "RE5Gameplay cache v27");
        return cache;
    }

    /// <summary>An R4M1 model: the vertex, bone and part counts, one bone, the vertices at the origin
    /// on it, one part of triangles.</summary>
    public static byte[] Model(int vertices, params int[] triangles)
    {
        var write = new BinaryWriter(new MemoryStream());
        foreach (int i in new[] { 0x314D3452, vertices, 1, 1, 900, -1, 0, 0, 0 }) write.Write(i);
        for (int v = 0; v < vertices; v++)
            foreach (int i in new[] { 0, 0, 0, 0, 0, 0, 0, 0, 900, 900, 900, 0x3F800000, 0, 0 }) write.Write(i);
        foreach (int i in new[] { 0, triangles.Length }.Concat(triangles)) write.Write(i);
        return ((MemoryStream)write.BaseStream).ToArray();
    }

    /// <summary>A converted gun (wp{id}): its model and case model, its icon of the given cells and
    /// the shot sound of its bank (wp{id} unless given).</summary>
    public static Converter.Files Gun(string cache, string id, string cells, byte[] model, string bank = null)
    {
        var gun = new Converter.Files
        {
            Model = Path.Combine(cache, "models", "wp" + id), Case = Path.Combine(cache, "models", $"wp{id}_case"),
            Icon = Path.Combine(cache, "icons", $"wp{id}_{cells}.png"), Sound = Path.Combine(cache, "audio", bank ?? "wp" + id),
        };
        File.WriteAllBytes(gun.Model + ".r4m", model);
        File.WriteAllBytes(gun.Case + ".r4m", model);
        File.WriteAllBytes(gun.Icon, Png.Encode(1, 1, [0, 0, 0, 255]));
        File.WriteAllBytes(Converter.ShotFile(gun), Spac.Wav([1, -1], 22050));
        return gun;
    }
}
