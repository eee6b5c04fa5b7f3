/*
 * Holds the character tables and the file handling around them: finding the archive folder from a
 * key=value config file, zipping a cache folder into one bundle and unpacking it again, and
 * turning inventory slot records into text and back. Re5Folder.Configured reads the install folder
 * that Archives tries before its fallback. Pack and Unpack are a pair: Pack swaps the cache path
 * inside JSON files for a placeholder, and Unpack writes the current path back in. A stamp entry
 * decides whether Unpack does anything at all. Slots.Write and Slots.Read read and write the same
 * pipe-and-semicolon format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace RE5Arsenal
{
    public static class Cast
    {
        public const double Leon = 180;
        public const int CallSound = 101;

        public static readonly (string name, string alias, string remake, string body)[] All =
            new[]
            {
                ("Chris", "Leon", "uPl00ChrisNormal", "chris"),
                ("Sheva", "Ada", "uPl01ShebaNormal", "sheva"),
            };

        public static readonly (string Name, double Height)[] Heights =
            new[] { ("Chris", 185.0), ("Sheva", 165.0) };

        public static readonly (string Name, string Voice)[] Voices =
            new[] { ("Chris", "c"), ("Sheva", "s") };

        public static readonly (string Direction, int Sound)[] Calls =
            new[] { ("Up", 16), ("Down", 27), ("Left", 41), ("Right", 49) };
    }

    public static class Re5Folder
    {
        public const string ConfigFile = "evnonor.re5gameplay.cfg";
        public const string Setting = "InstallFolder";
        public const string Cache = "RE5Gameplay";

        // the configured install folder first, then the game's usual folder beside this one
        public static string Archives(string configured, string gameRoot)
        {
            // A null or empty configured folder is skipped, so only the sibling of gameRoot is
            // tried; each candidate gets the nativePC_MT/Image/Archive tail before the existence
            // check, and null comes back when neither folder exists.
            return new[] { configured, Path.Combine(gameRoot, "..", "Resident Evil 5") }
                .Where(folder => !string.IsNullOrEmpty(folder))
                .Select(folder => Path.Combine(folder, "nativePC_MT", "Image", "Archive"))
                .FirstOrDefault(Directory.Exists);
        }

        /// <summary>
        /// Returns "" both when the config file is missing and when no line carries the setting.
        /// The first matching line wins, and its value is everything after the first '=', trimmed,
        /// so "  InstallFolder = D:\Game " gives "D:\Game".
        /// </summary>
        public static string Configured(string configFolder)
        {
            string path = Path.Combine(configFolder, ConfigFile);
            if (!File.Exists(path))
                return "";
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.TrimStart().StartsWith(Setting, StringComparison.Ordinal) && line.Contains("="))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }
    }

    public static class Bundle
    {
        public const string FileName = "RE5Gameplay.assets";
        private const string Stamp = "stamp.txt";
        private const string CacheToken = "{cache}";

        /// <summary>
        /// Doubles each backslash so the folder matches how it is written inside a JSON string,
        /// e.g. C:\x becomes C:\\x; Pack and Unpack must both escape the same way or the
        /// placeholder swap misses.
        /// </summary>
        private static string JsonEscaped(string folder)
        {
            return folder.Replace("\\", "\\\\");
        }

        // json files name the cache folder; it is stored as a placeholder so the zip can be unpacked anywhere
        public static void Pack(string cache, string file)
        {
            // ZipFile.Open in Create mode throws if the file already exists, so the old bundle is
            // removed first; File.Delete does nothing when the file is absent.
            File.Delete(file);
            using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                // The cache must already hold stamp.txt, because it is packed like any other file
                // and Unpack throws on a bundle without it.
                foreach (string path in Directory.GetFiles(cache, "*", SearchOption.AllDirectories))
                {
                    // Entry names are paths relative to the cache; the +1 skips the separator, so
                    // cache must be given without a trailing separator, and backslashes become '/'
                    // as zip entry names expect.
                    using (Stream entry = zip.CreateEntry(path.Substring(cache.Length + 1).Replace('\\', '/'), CompressionLevel.Optimal).Open())
                    {
                        // Only .json files are read as text and get the escaped cache path
                        // replaced by the placeholder; every other file is copied byte for byte.
                        byte[] bytes = path.EndsWith(".json", StringComparison.Ordinal)
                            ? Encoding.UTF8.GetBytes(File.ReadAllText(path).Replace(JsonEscaped(cache), CacheToken))
                            : File.ReadAllBytes(path);
                        entry.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        // unpacks only when the zip's stamp differs from the one last unpacked
        public static bool Unpack(string file, string cache)
        {
            // A missing bundle means nothing to unpack: false, and the cache is left as it is.
            if (!File.Exists(file))
                return false;
            using (ZipArchive zip = ZipFile.OpenRead(file))
            {
                string stamp;
                using (var reader = new StreamReader((zip.GetEntry(Stamp) ?? throw new InvalidDataException("RE5Gameplay.assets has no stamp.txt")).Open()))
                    stamp = reader.ReadToEnd();
                string stampPath = Path.Combine(cache, Stamp);
                // An identical stamp means this bundle was already unpacked, so the cache is not
                // touched and false is returned.
                if (File.Exists(stampPath) && File.ReadAllText(stampPath) == stamp)
                    return false;
                Directory.CreateDirectory(cache);
                // The old stamp goes before any file is written and the new one only after all of
                // them, so an unpack cut short leaves no stamp and the next call unpacks again.
                File.Delete(stampPath);
                // The trailing separator keeps the prefix check from accepting a sibling folder
                // whose name starts with the cache's name, such as "cache2" next to "cache".
                string root = Path.GetFullPath(cache) + Path.DirectorySeparatorChar;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(cache, entry.FullName));
                    // Skips the stamp (written last, below), directory entries (empty Name) and
                    // any entry whose resolved path lands outside the cache.
                    if (entry.FullName == Stamp || entry.Name.Length == 0 || !target.StartsWith(root, StringComparison.Ordinal))
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (!target.EndsWith(".json", StringComparison.Ordinal))
                    {
                        entry.ExtractToFile(target, true);
                    }
                    else
                    {
                        // The placeholder is swapped for this machine's cache path, escaped as
                        // JSON text.
                        using (var reader = new StreamReader(entry.Open()))
                            File.WriteAllText(target, reader.ReadToEnd().Replace(CacheToken, JsonEscaped(cache)));
                    }
                }
                File.WriteAllText(stampPath, stamp);
                return true;
            }
        }
    }

    public static class Slots
    {
        public const int Rows = 3;
        public const string Mark = "re5gameplay.slots";
        public const string Stash = "re5gameplay.resting:";

        /// <summary>
        /// Three base columns plus extras by width: 15 or more gives 6, 14 gives 5, 12 or 13 gives
        /// 4, anything below 12 gives 3.
        /// </summary>
        public static int Columns(int caseWidth)
        {
            return 3 + (caseWidth >= 15 ? 3 : caseWidth >= 14 ? 2 : caseWidth >= 12 ? 1 : 0);
        }

        public static int ShownColumns(int width)
        {
            // Widths below 10 are shown as they are; from 10 up the column count comes from
            // Columns, so 9 gives 9, 10 gives 3 and 16 gives 6.
            return width < 10 ? width : Columns(width);
        }

        public static int ShownRows(int height)
        {
            return height < 6 ? height : Rows;
        }

        /// <summary>
        /// Each record's seven fields are joined by '|' and records by ';', numbers in invariant
        /// culture and flags as 1 or 0; ("M92F", 1, 0, 10, true, false, false) becomes
        /// "M92F|1|0|10|1|0|0".
        /// </summary>
        public static string Write(IEnumerable<(string Name, int Count, int Slot, int Ammo, bool Equipped, bool Locked, bool Resting)> items)
        {
            var lines = new List<string>();
            foreach (var item in items)
            {
                lines.Add(string.Join("|", new[]
                {
                    item.Name,
                    item.Count.ToString(CultureInfo.InvariantCulture),
                    item.Slot.ToString(CultureInfo.InvariantCulture),
                    item.Ammo.ToString(CultureInfo.InvariantCulture),
                    item.Equipped ? "1" : "0",
                    item.Locked ? "1" : "0",
                    item.Resting ? "1" : "0",
                }));
            }
            return string.Join(";", lines);
        }

        // entries written before the last field was added have six fields
        public static List<(string Name, int Count, int Slot, int Ammo, bool Equipped, bool Locked, bool Resting)> Read(string text)
        {
            var items = new List<(string Name, int Count, int Slot, int Ammo, bool Equipped, bool Locked, bool Resting)>();
            // Null reads as empty text; "" splits into one empty record with one field, which the
            // count check drops, giving an empty list.
            foreach (string line in (text ?? "").Split(';'))
            {
                string[] fields = line.Split('|');
                if (fields.Length != 6 && fields.Length != 7)
                    continue;
                int count, slot, ammo;
                // Records with an empty name, a non-numeric field or a count of zero or less are
                // dropped silently; slot and ammo may be any integer, negatives included.
                if (fields[0].Length > 0
                    && int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count) && count > 0
                    && int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out slot)
                    && int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out ammo))
                {
                    // Flags are true only for exactly "1"; a six-field record gets false for the
                    // last one.
                    items.Add((fields[0], count, slot, ammo, fields[4] == "1", fields[5] == "1", fields.Length == 7 && fields[6] == "1"));
                }
            }
            return items;
        }
    }
}
