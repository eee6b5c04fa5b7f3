using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RE5Arsenal;

/// <summary>
/// Packs the asset cache into a compressed bundle and extracts it again. This
/// happens only when the bundle carries a stamp other than the one already
/// extracted.
/// </summary>
public static class Bundle {

    /// <summary>
    /// The file name of the bundle.
    /// </summary>
    public const string FileName = "RE5Gameplay.assets";

    /// <summary>
    /// The entry holding the version stamp. The cache is extracted again
    /// whenever the stamp differs from the one already extracted.
    /// </summary>
    private const string Stamp = "stamp.txt";

    /// <summary>
    /// Stands for the absolute cache path in the packaged .json files. It is
    /// written when packing and replaced by the actual cache path when extracting.
    /// </summary>
    private const string CacheToken = "{cache}";

    /// <summary>
    /// Doubles each backslash so the path matches its escaped form inside JSON strings. For
    /// example, C:\Game\cache becomes C:\\Game\\cache.
    /// </summary>
    private static string JsonEscaped(string folder)
    {
        return folder.Replace(@"\", @"\\");
    }

    /// <summary>
    /// Packs every file of the cache into the bundle. In the .json files the
    /// absolute cache path is replaced by a token.
    /// </summary>
    public static void Pack(string cache, string file)
    {
        // ZipFile.Open in Create mode fails on an existing file, so any previous bundle is removed
        // first.
        File.Delete(file);
        using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
        {
            foreach (string path in Directory.GetFiles(cache, "*", SearchOption.AllDirectories))
            {
                // This assumes the cache path has no trailing separator. With cache C:\c, the file
                // C:\c\a\b.json becomes the entry a/b.json.
                string name = path.Substring(cache.Length + 1).Replace('\\', '/');
                using (Stream stream = zip.CreateEntry(name, CompressionLevel.Optimal).Open())
                {
                    // The extension test is case-sensitive, so .JSON files are stored without the
                    // token.
                    byte[] data = path.EndsWith(".json", StringComparison.Ordinal)
                        ? Encoding.UTF8.GetBytes(File.ReadAllText(path).Replace(JsonEscaped(cache), CacheToken))
                        : File.ReadAllBytes(path);
                    stream.Write(data, 0, data.Length);
                }
            }
        }
    }

    /// <summary>
    /// Extracts the bundle into the cache unless the same stamp is already there.
    /// In the .json files the token is replaced by the absolute cache path.
    /// </summary>
    public static bool Unpack(string file, string cache)
    {
        if (!File.Exists(file))
        {
            return false;
        }

        using (ZipArchive zip = ZipFile.OpenRead(file))
        {
            string stamp;
            using (StreamReader stampReader = new StreamReader((zip.GetEntry(Stamp) ?? throw new InvalidDataException("RE5Gameplay.assets has no stamp.txt")).Open()))
            {
                stamp = stampReader.ReadToEnd();
            }

            string marker = Path.Combine(cache, Stamp);
            if (File.Exists(marker) && File.ReadAllText(marker) == stamp)
            {
                return false;
            }

            Directory.CreateDirectory(cache);
            File.Delete(marker); // an aborted extraction does not look finished
            // The trailing separator keeps a sibling folder such as cache2 from passing the prefix
            // test.
            string root = Path.GetFullPath(cache) + Path.DirectorySeparatorChar;
            foreach (ZipArchiveEntry entry in zip.Entries)
            {
                string target = Path.GetFullPath(Path.Combine(cache, entry.FullName));
                // Skips the stamp, which is written last. Also skips directory entries, whose name
                // is empty, and any entry whose path resolves outside the cache.
                if (entry.FullName == Stamp || entry.Name.Length == 0
                    || !target.StartsWith(root, StringComparison.Ordinal))
                {
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!target.EndsWith(".json", StringComparison.Ordinal))
                {
                    entry.ExtractToFile(target, true);
                }
                else
                {
                    using (StreamReader reader = new StreamReader(entry.Open()))
                    {
                        File.WriteAllText(target, reader.ReadToEnd().Replace(CacheToken, JsonEscaped(cache)));
                    }
                }
            }

            // This is written only after every entry, so an interrupted run leaves no marker and
            // extracts again next time.
            File.WriteAllText(marker, stamp);
            return true;
        }
    }
}
