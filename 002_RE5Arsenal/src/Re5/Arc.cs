/*
 * Reads the archive's header and entry table once, in the constructor, into a fixed array. Later
 * lookups scan that array, and each Read reopens the file at the entry's offset. Find and
 * FirstUnder match on the type code and on a case-insensitive name, either the whole name or a
 * prefix, and throw when nothing matches. Read returns the stored bytes as they are unless they
 * begin with 0x78; in that case it inflates them to exactly Size bytes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RE5Arsenal.Re5;

/// <summary>A .arc archive: 8-byte header, 80-byte entries. Compressed files are a zlib stream at the file's offset.</summary>
public sealed class Arc
{
    public const uint Model = 0x58A15856;
    public const uint Texture = 0x241F5DEB;
    public const uint Sounds = 0x7E33A16C;

    private readonly string path;
    public readonly Entry[] Entries;

    public Arc(string path)
    {
        this.path = path;
        using var ar = new BinaryReader(File.OpenRead(path));
        // The header is a 32-bit magic value followed by two 16-bit fields, version then entry
        // count. Either mismatch stops construction.
        if (ar.ReadUInt32() != 0x00435241) throw new InvalidDataException("Not an RE5 archive: " + path);
        var version = ar.ReadUInt16();
        var count = ar.ReadUInt16();
        if (version != 7) throw new InvalidDataException($"Archive version {version}, expected 7: {path}");
        Entries = new Entry[count];
        for (var i = 0; i < count; i++)
        {
            var name = ar.ReadBytes(64);
            var type = ar.ReadUInt32();
            var packed = ar.ReadInt32();
            var size = ar.ReadUInt32();
            var offset = ar.ReadUInt32();
            // The name is the ASCII text before the first zero byte. If the 64 bytes hold no zero,
            // IndexOf gives -1 and Max makes it 0, so the name is empty. Size keeps only its low
            // 29 bits: 0x40000100 becomes 0x100.
            Entries[i] = new Entry(Encoding.ASCII.GetString(name, 0, System.Math.Max(0, Array.IndexOf(name, (byte)0))),
                type, packed, (int)size & 0x1FFFFFFF, offset);
        }
    }

    public Entry Find(uint type, string name)
    {
        // Entries are checked in table order, so with duplicate names the first one wins.
        foreach (var e in Entries)
            if (e.Type == type && string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))
                return e;
        throw new FileNotFoundException(name + " is not in " + Path.GetFileName(path));
    }

    public Entry FirstUnder(uint type, string folder)
    {
        foreach (var e in Entries)
            if (e.Type == type && e.Name.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                return e;
        throw new FileNotFoundException("Nothing under " + folder + " in " + Path.GetFileName(path));
    }

    public byte[] Read(Entry entry)
    {
        byte[] data;
        using (var fs = File.OpenRead(path))
        {
            fs.Position = entry.Offset;
            data = new BinaryReader(fs).ReadBytes(entry.Packed);
        }
        if (data.Length != entry.Packed) throw new EndOfStreamException(entry.Name);
        // Data shorter than two bytes, or whose first byte is not 0x78, is treated as uncompressed
        // and returned as stored.
        if (data.Length < 2 || data[0] != 0x78) return data;
        var output = new byte[entry.Size];
        // DeflateStream expects raw deflate data, so the two zlib header bytes are skipped by
        // starting the MemoryStream at index 2.
        using var inflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress);
        // Read may return fewer bytes than asked for, so the loop continues until Size bytes
        // arrive. A zero return before that means the stream ended early.
        for (var got = 0; got < output.Length;)
        {
            var n = inflate.Read(output, got, output.Length - got);
            if (n <= 0) throw new InvalidDataException("Truncated file in archive: " + entry.Name);
            got += n;
        }
        return output;
    }

    public readonly struct Entry(string name, uint type, int packed, int size, long offset)
    {
        public readonly string Name = name;
        public readonly uint Type = type;
        public readonly int Packed = packed;
        public readonly int Size = size;
        public readonly long Offset = offset;
    }
}
