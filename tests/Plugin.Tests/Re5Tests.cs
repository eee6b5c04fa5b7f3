using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RE5Arsenal.Re5;
using Xunit;

namespace RE5Arsenal.Tests;

/// <summary>The RE5 readers, through the converter: small archives written in the formats the readers read</summary>
public class Re5Tests
{
    // The gun's quad, in RE5 centimetres: 20 long (x), 5 high (y), leaning from z 2 to z -3
    static readonly float[][] Quad = [[-10, 0, 2], [10, 0, 2], [10, 5, -3], [-10, 5, -3]];

    [Fact]
    public void RunWritesTheGunsModelCaseIconAndShot()
    {
        var vertices = Quad.Select(p => (p, 0, 0.0, 0.1)).ToArray();   // v counts down from the top: all red
        string run = Armory("02", Model(0, [@"pawn\wp\wp02\model\wp0200_BM"], (1, 0, vertices, [0, 1, 3, 2]))), cache = Converted.Cache(run);
        File.WriteAllText(Path.Combine(cache, "stamp.txt"), "RE5Gameplay cache v26");
        Converted.Gun(cache, "10", "2x1", Converted.Model(0));   // an older build's H&K P8, whose archive is gone now
        var warnings = new List<string>();

        var files = Converter.Run(Path.Combine(run, "arc"), cache, _ => (2, 1), warnings.Add);

        Assert.Equal(["M92F"], files.Keys);
        Assert.Contains(warnings, w => w.StartsWith("M93R:"));
        Assert.Equal(["M92F"], Converter.Run(Path.Combine(run, "arc"), cache, _ => (2, 1), _ => { }).Keys);
        // Up is -z: the quad's top is RE5's 5 cm; the case model lies on its back, so its top is the lean's 2 cm
        Assert.Equal(0.05f, Converter.Top(files["M92F"].Model + ".r4m"), 4);
        Assert.Equal(0.02f, Converter.Top(files["M92F"].Case + ".r4m"), 4);
        // The strip 0 1 3 2 makes two triangles, the second turned round to face the same way
        var model = File.ReadAllBytes(files["M92F"].Model + ".r4m");
        Assert.Equal([0, 6, 0, 1, 3, 3, 1, 2], Enumerable.Range(0, 8).Select(i => BitConverter.ToInt32(model, 36 + 56 * 4 + 4 * i)));
        var icon = File.ReadAllBytes(files["M92F"].Icon);
        Assert.Equal((196, 100), Size(icon));
        var middle = Pixels(icon).Skip((50 * 196 + 98) * 4).Take(4).ToArray();
        Assert.True(middle[0] > 200 && middle[1] == 0 && middle[2] == 0 && middle[3] == 255, string.Join(",", middle));
        Assert.Equal(Enumerable.Repeat(new byte[] { 255, 0, 0, 255 }, 8).Concat(Enumerable.Repeat(new byte[] { 0, 0, 255, 255 }, 8)).SelectMany(b => b),
            Pixels(File.ReadAllBytes(Path.Combine(cache, "textures", "wp0200_bm.png"))));
        // The shot is the bank's sound 1
        Assert.Equal(new short[] { 1000, -2000, 3000 }, Wav(File.ReadAllBytes(Converter.ShotFile(files["M92F"])), out int rate));
        Assert.Equal(22050, rate);
        Directory.Delete(run, true);
    }

    [Fact]
    public void RunSplitsTheSpinningBarrelOffKeepingTheWholeBox()
    {
        // Group 22, the barrel, stands 20 cm higher than the rest
        var body = Quad.Select(p => (p, 0, 0.0, 0.1)).ToArray();
        var barrel = Quad.Select(p => (new[] { p[0], p[1] + 20, p[2] }, 0, 0.0, 0.1)).ToArray();
        string run = Armory("15", Model(0, [@"pawn\wp\wp15\model\wp1500_BM"], (5, 0, body, [0, 1, 3, 2]), (22, 0, barrel, [0, 1, 3, 2])));

        var gun = Converter.Run(Path.Combine(run, "arc"), Path.Combine(run, "cache"), _ => (2, 1), _ => { })["Gatling Gun"];

        Assert.Equal(0.25f, Converter.Top(Converter.BarrelModel(gun) + ".r4m"), 4);
        Assert.Equal(0.05f, Converter.Top(gun.Model + ".r4m"), 4);
        var shown = File.ReadAllBytes(gun.Model + ".r4m");
        // The shown model's 4 vertices, then the whole box's corners: its top is the barrel's
        Assert.Equal(6, BitConverter.ToInt32(shown, 4));
        Assert.Equal(-0.25f, BitConverter.ToSingle(shown, 36 + 56 * 4 + 8), 4);
        Directory.Delete(run, true);
    }

    [Fact]
    public void RunCastWritesTheBodysPartsMasksAndGrunts()
    {
        string run = Directory.CreateTempSubdirectory("re5-cast").FullName, archives = Path.Combine(run, "arc"), cache = Path.Combine(run, "cache");
        string re4 = Path.Combine(run, "re4");
        Directory.CreateDirectory(archives);
        Directory.CreateDirectory(re4);
        // The RE4 template: bones 0 to 25, each a root
        var template = new MemoryStream();
        var w = new BinaryWriter(template);
        w.Write("R4M1"u8.ToArray()); w.Write(0); w.Write(26); w.Write(0);
        for (int b = 0; b < 26; b++) { w.Write(b); w.Write(-1); w.Write(b * 0.01f); w.Write(1f); w.Write(0f); }
        File.WriteAllBytes(Path.Combine(re4, "leon.r4m"), template.ToArray());
        // One triangle on each of bones 0 (body), 4 (head), 8 (right hand) and 13 (left hand), in one strip that 0xFFFF restarts
        var vertices = new[] { 0, 4, 8, 13 }.SelectMany(bone => Quad.Take(3).Select(p => (p, bone, 0.5, 0.5))).ToArray();
        ushort[] strip = [0, 1, 2, 0xFFFF, 3, 4, 5, 0xFFFF, 6, 7, 8, 0xFFFF, 9, 10, 11];
        // DXT5: alpha ends 255 and 0, every pixel picking the second, 0
        var clear = Texture(0x35545844, [255, 0, 0x49, 0x92, 0x24, 0x49, 0x92, 0x24, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0]);
        var waves = Enumerable.Range(0, 67).Select(k => Pcm([(short)k, (short)-k])).ToArray();
        Arc(Path.Combine(archives, "uPl00ChrisNormal.arc"),
            (@"pawn\pl\pl00\model\pl00", 1486968918u, Model(24, [@"pawn\pl\pl00\model\pl0000_BM"], (0, 0, vertices, strip))),
            (@"pawn\pl\pl00\model\pl0000_BM", 606035435u, clear),
            (@"sound\se\pl\se_pl00", 2117312876u, Bank(waves)));

        var cast = Converter.RunCast(archives, cache, re4, _ => { });

        var suit = Assert.Single(cast).Value;
        foreach (string part in new[] { suit.Body }.Concat(suit.Parts))
            Assert.Equal(3, BitConverter.ToInt32(File.ReadAllBytes(part + ".r4m"), 4));
        Assert.Contains("pl0000_bm\"], \"source\"", File.ReadAllText(suit.Body + ".json"));   // listed as an opacity mask
        Assert.Equal(new short[] { 64, -64 }, Wav(File.ReadAllBytes(suit.Voice + "_001.wav"), out _));
        Assert.Equal(new short[] { 66, -66 }, Wav(File.ReadAllBytes(suit.Voice + "_002.wav"), out _));
        Directory.Delete(run, true);
    }

    [Fact]
    public void TexturesDecodeTheirBlockFormats()
    {
        // DXT1 with the first end not above the second: index 2 is the midpoint, 3 transparent black
        var three = Tex.Decode(Texture(0x31545844, [0, 0, 0xFF, 0xFF, 0b11100100, 0, 0, 0]));
        Assert.Equal(new byte[] { 0, 0, 0, 255, 255, 255, 255, 255, 127, 127, 127, 255, 0, 0, 0, 0 }, three.Rgba.Take(16));
        Assert.True(three.HasAlpha);
        // DXT5 alpha with the first end above the second: six steps between, 255 and 0 give 218 for code 2
        var steps = Tex.Decode(Texture(0x35545844, [255, 0, 2, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0]));
        Assert.Equal(new byte[] { 255, 255, 255, 218 }, steps.Rgba.Take(4));
        // A8R8G8B8 is stored blue, green, red, alpha
        var argb = Tex.Decode(Texture(21, Enumerable.Repeat(new byte[] { 1, 2, 3, 255 }, 16).SelectMany(b => b).ToArray()));
        Assert.Equal(new byte[] { 3, 2, 1, 255 }, argb.Rgba.Take(4));
        Assert.False(argb.HasAlpha);
    }

    [Fact]
    public void SoundsDecodeMicrosoftAdpcm()
    {
        // One mono block: predictor 1 (twice the last sample less the one before), step 16, samples 100 then 50 (older), then codes
        // +7, +7, +1, +1: a 7 takes the step to 614/256 of itself, a 1 to 230/256
        var block = new byte[] { 1, 16, 0, 100, 0, 50, 0, 0x77, 0x11 };
        var wave = Riff(2, 4, 8000, block.Length, block);
        Assert.Equal(new short[] { 50, 100, 262, 690, 1209, 1809 }, Spac.Decode(Bank(Pcm([1]), wave), 1, out int rate));
        Assert.Equal(8000, rate);
        // IMA ADPCM (format 0x11) is not read
        Assert.Throws<InvalidDataException>(() => Spac.Decode(Bank(Riff(0x11, 4, 8000, block.Length, block)), 0, out _));
    }

    // ---- writers of the formats the readers read ----

    /// <summary>A run folder whose "arc" holds a gun's archive: a sound bank, the model, and its red-over-blue texture</summary>
    static string Armory(string wp, byte[] model)
    {
        string run = Directory.CreateTempSubdirectory("re5-gun").FullName;
        Directory.CreateDirectory(Path.Combine(run, "arc"));
        Arc(Path.Combine(run, "arc", $"uWp{wp}.arc"),
            ($@"sound\se\wp\se_wp{wp}", 2117312876u, Bank(Pcm([9, 9]), Pcm([1000, -2000, 3000]))),
            ($@"pawn\wp\wp{wp}\model\wp{wp}", 1486968918u, model),
            ($@"pawn\wp\wp{wp}\model\wp{wp}00_BM", 606035435u, Texture(0x31545844, [0x00, 0xF8, 0x1F, 0, 0, 0, 0x55, 0x55])));
        return run;
    }

    /// <summary>An archive: "ARC\0", version 7, the count, 80-byte entries, then each file zlib-packed</summary>
    static void Arc(string path, params (string Name, uint Type, byte[] Data)[] files)
    {
        var packed = files.Select(f => { var s = new MemoryStream(); using (var z = new ZLibStream(s, CompressionLevel.Optimal)) z.Write(f.Data); return s.ToArray(); }).ToArray();
        var w = new BinaryWriter(File.Create(path));
        w.Write(0x00435241); w.Write((ushort)7); w.Write((ushort)files.Length);
        int at = 8 + 80 * files.Length;
        for (int i = 0; i < files.Length; i++)
        {
            var name = new byte[64];
            Encoding.ASCII.GetBytes(files[i].Name).CopyTo(name, 0);
            w.Write(name); w.Write(files[i].Type); w.Write(packed[i].Length); w.Write(files[i].Data.Length | 0x40000000); w.Write(at);
            at += packed[i].Length;
        }
        foreach (var p in packed)
            w.Write(p);
        w.Close();
    }

    /// <summary>A 4x4 TEX of one format: the 36-byte header, one mip offset, the picture</summary>
    static byte[] Texture(uint format, byte[] picture)
    {
        var head = new byte[40];
        "TEX\0"u8.CopyTo(head);
        BitConverter.GetBytes((ushort)0x70).CopyTo(head, 4);
        head[8] = head[9] = 1;
        BitConverter.GetBytes((ushort)4).CopyTo(head, 10);
        BitConverter.GetBytes((ushort)4).CopyTo(head, 12);
        BitConverter.GetBytes(format).CopyTo(head, 16);
        BitConverter.GetBytes(40).CopyTo(head, 36);
        return [.. head, .. picture];
    }

    /// <summary>A MOD: bones (roles 0 up, all roots, one palette naming them backwards) and meshes of 32-byte vertices and u16 strips; each texture gets its material</summary>
    static byte[] Model(int bones, string[] textures, params (int Group, int Texture, (float[] P, int Bone, double U, double V)[] Vertices, ushort[] Strip)[] meshes)
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        int boneAt = 64, nameAt = boneAt + (bones > 0 ? 152 * bones + 296 : 0), meshAt = nameAt + 192 * textures.Length;
        int vertexAt = meshAt + 48 * meshes.Length, indexAt = vertexAt + 32 * meshes.Sum(m => m.Vertices.Length);
        w.Write("MOD\0"u8.ToArray()); w.Write((ushort)0x99); w.Write((ushort)bones); w.Write((ushort)meshes.Length); w.Write((ushort)textures.Length);
        w.Write(new byte[16]); w.Write(0); w.Write(textures.Length); w.Write(bones > 0 ? boneAt : 0); w.Write(0); w.Write(nameAt); w.Write(meshAt);
        w.Write(vertexAt); w.Write(0); w.Write(indexAt);
        for (int b = 0; b < bones; b++) { w.Write((byte)b); w.Write((byte)255); w.Write((short)0); w.Write(0f); w.Write(0f); w.Write(b * 10f); w.Write(100f); w.Write(0f); }
        if (bones > 0)
        {
            w.Write(new byte[128 * bones + 256]); w.Write(1); w.Write(bones);
            w.Write(Enumerable.Range(0, 32).Select(i => (byte)(bones - 1 - i)).ToArray());
        }
        foreach (string name in textures) { var n = new byte[64]; Encoding.ASCII.GetBytes(name).CopyTo(n, 0); w.Write(n); }
        for (int t = 0; t < textures.Length; t++) { w.Write(new byte[16]); w.Write(t + 1); w.Write(new byte[108]); }
        int firstVertex = 0, firstIndex = 0;
        foreach (var m in meshes)
        {
            w.Write((short)0); w.Write((ushort)m.Vertices.Length); w.Write((byte)m.Group); w.Write((byte)0); w.Write((ushort)m.Texture);
            w.Write((short)0); w.Write((byte)32); w.Write((byte)0); w.Write(firstVertex); w.Write(0); w.Write(0);
            w.Write(firstIndex); w.Write(m.Strip.Length); w.Write(0); w.Write(new byte[12]);
            firstVertex += m.Vertices.Length;
            firstIndex += m.Strip.Length;
        }
        foreach (var v in meshes.SelectMany(m => m.Vertices))
        {
            w.Write(v.P[0]); w.Write(v.P[1]); w.Write(v.P[2]);
            w.Write(new byte[] { (byte)(bones > 0 ? bones - 1 - v.Bone : 0), 0, 0, 0, 255, 0, 0, 0, 128, 128, 255, 0, 0, 0, 0, 0 });
            w.Write((Half)v.U); w.Write((Half)v.V);
        }
        foreach (ushort i in meshes.SelectMany(m => m.Strip))
            w.Write(i);
        return s.ToArray();
    }

    /// <summary>A sound bank: the wave count at 4, the table's offset at 8, Cues's tables empty, then each wave's offset and length</summary>
    static byte[] Bank(params byte[][] waves)
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write(0); w.Write(waves.Length); w.Write(32); w.Write(new byte[20]);
        int at = 32 + 8 * waves.Length;
        foreach (var wave in waves) { w.Write(at); w.Write(wave.Length); at += wave.Length; }
        foreach (var wave in waves)
            w.Write(wave);
        return s.ToArray();
    }

    static byte[] Pcm(short[] samples)
        => Riff(1, 16, 22050, 2, samples.SelectMany(BitConverter.GetBytes).ToArray());

    static byte[] Riff(short format, short bits, int rate, int align, byte[] data)
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write("RIFF"u8.ToArray()); w.Write(36 + data.Length); w.Write("WAVEfmt "u8.ToArray()); w.Write(16);
        w.Write(format); w.Write((short)1); w.Write(rate); w.Write(rate * align); w.Write((short)align); w.Write(bits);
        w.Write("data"u8.ToArray()); w.Write(data.Length); w.Write(data);
        return s.ToArray();
    }

    // ---- readers of what the converter wrote ----

    static (int, int) Size(byte[] png)
    {
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }, png.Take(16));
        Assert.Equal(new byte[] { 0xAE, 0x42, 0x60, 0x82 }, png[^4..]);   // IEND's CRC
        return (Big(png, 16), Big(png, 20));
    }

    /// <summary>The RGBA bytes of a PNG the converter wrote (one IDAT, unfiltered rows)</summary>
    static byte[] Pixels(byte[] png)
    {
        var (width, height) = Size(png);
        int idat = 33;
        var rows = new MemoryStream();
        new ZLibStream(new MemoryStream(png, idat + 8, Big(png, idat)), CompressionMode.Decompress).CopyTo(rows);
        var bytes = rows.ToArray();
        Assert.Equal(height * (1 + 4 * width), bytes.Length);
        return Enumerable.Range(0, height).SelectMany(y => bytes.Skip(y * (1 + 4 * width) + 1).Take(4 * width)).ToArray();
    }

    static int Big(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

    static short[] Wav(byte[] wav, out int rate)
    {
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
        Assert.Equal(1, BitConverter.ToInt16(wav, 22));   // mono
        rate = BitConverter.ToInt32(wav, 24);
        return Enumerable.Range(0, BitConverter.ToInt32(wav, 40) / 2).Select(i => BitConverter.ToInt16(wav, 44 + 2 * i)).ToArray();
    }
}
