using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RE5Arsenal.Re5
{
    /// <summary>Turns the game's own weapon files into fitted models and textures, cached under the mod folder so the conversion costs nothing on the second start</summary>
    public static class Converter
    {
        /// <summary>What makes a cached conversion stale: bump this whenever the conversion changes and every machine that cached an older build converts again</summary>
        private const string Stamp = "RE5Gameplay cache v27";

        const int Bone = 900;  // the one bone every vertex of a written model hangs on
        /// <summary>The sound number of the shot's file</summary>
        public const int ShotSound = 1;

        /// <summary>The sound number of the reload's file</summary>
        public const int ReloadSound = 2;

        /// <summary>The base of the burst files' numbers: a burst of n rounds is written under this plus n</summary>
        public const int BurstSound = 200;

        /// <summary>The base of the loop files' numbers, and of the cast's call files</summary>
        public const int LoopSound = 101;

        /// <summary>The synthesized whoosh: its sample rate, the time of its peak and its length, in seconds</summary>
        public const int WhooshRate = 48000;
        public const double WhooshPeak = 0.26;
        public const double WhooshLength = 0.5;

        /// <summary>Reads every gun the local archives hold, and writes its fitted model, its sprite-sheet icon and its sound files into the cache<br/>
        /// A gun whose archive is missing, or whose model the converter cannot yet read, is left out: the RE4 stand-in keeps playing for it, and the log says why.  A later build reads the files again, so a cache from an older build is never trusted</summary>
        public static Dictionary<string, Files> Run(string archives, string cache, Func<string, (int X, int Y)> cells, Action<string> warn)
        {
            string models = Path.Combine(cache, "models"), textures = Path.Combine(cache, "textures"),
                   icons = Path.Combine(cache, "icons"), audio = Path.Combine(cache, "audio");
            string stamp = Path.Combine(cache, "stamp.txt");
            foreach (string folder in new[] { models, textures, icons, audio })
                Directory.CreateDirectory(folder);

            bool current = File.Exists(stamp) && File.ReadAllText(stamp) == Stamp;

            // A stale cache's cast models are converted again
            if (!current)
                foreach (var (_, _, _, model) in Cast.All)
                    File.Delete(Path.Combine(models, model + ".r4m"));

            var result = new Dictionary<string, Files>();
            foreach (var gun in Guns.All)
            {
                try
                {
                    var cell = cells(gun.Name);
                    // A weapon with no burst entry fires one round. Runs of 2 or more add "_x" and
                    // the count to the sound file base, so changing a burst size gives new file
                    // names and misses the old cache.
                    int burst = Guns.Bursts.Where(b => b.Gun == gun.Name).Select(b => b.Rounds).DefaultIfEmpty(1).First();
                    var files = new Files
                    {
                        Model = Path.Combine(models, "wp" + gun.Id),
                        Case = Path.Combine(models, "wp" + gun.Id + "_case"),
                        Icon = Path.Combine(icons, $"wp{gun.Id}_{cell.X}x{cell.Y}.png"),
                        Sound = Path.Combine(audio, "wp" + gun.Id + (burst > 1 ? "_x" + burst : "")),
                    };
                    // Every gun's files are written together, from the local install, or not at all: fall back to the RE4 stand-in whole
                    if (!current || !File.Exists(files.Model + ".r4m") || !File.Exists(files.Case + ".r4m")
                        || !File.Exists(files.Icon) || !File.Exists(ShotFile(files)))
                    {
                        // With no archives a gun is left out of the result, unlike a cached gun,
                        // which is returned without them.
                        if (archives == null)
                            continue;   // nothing is here to build from, and no cached files: the RE4 stand-in keeps playing
                        if (!current)   // an older build's files are not trusted next time, should this conversion fail
                            foreach (string old in new[] { files.Model + ".r4m", files.Case + ".r4m", files.Icon, ShotFile(files) })
                                File.Delete(old);
                        Convert(Path.Combine(archives, "uWp" + gun.Id + ".arc"), gun.Id, files, textures,
                            cell.X, cell.Y, gun.Name == Guns.Bow.Gun, burst);
                    }
                    // Reached only when the files were already cached or Convert returned without
                    // throwing.
                    result[gun.Name] = files;
                }
                catch (Exception e)
                {
                    warn($"{gun.Name}: not converted from RE5, keeping the RE4 stand-in ({e.Message})");
                }
            }

            // The ammo boxes lying around for the player to find
            foreach (var look in Guns.RoundLooks)
            {
                var files = BoxFile(cache, look.Model);
                // Boxes are not added to the result. Boxes() finds them later by checking the same
                // three files.
                if (!current || !File.Exists(files.Model + ".r4m") || !File.Exists(files.Case + ".r4m") || !File.Exists(files.Icon))
                {
                    if (archives == null)
                        continue;   // nothing to build from: the box keeps its RE4 stand-in
                    try
                    {
                        if (!current)
                            foreach (string old in new[] { files.Model + ".r4m", files.Case + ".r4m", files.Icon })
                                File.Delete(old);
                        ConvertBox(Path.Combine(archives, "uIt" + look.Model + ".arc"), look.Model, files, textures);
                    }
                    catch (Exception e)
                    {
                        warn($"{look.Weapon}: RE5 box not converted, keeping the RE4 stand-in ({e.Message})");
                    }
                }
            }

            // RE5's own inventory artwork for the built-in slots
            string hudDir = Path.Combine(cache, "hud");
            Directory.CreateDirectory(hudDir);
            foreach (var piece in Slots.HudTextures)
            {
                string file = HudFile(cache, piece.Name);
                if (!current || !File.Exists(file))
                {
                    if (archives != null)
                        try
                        {
                        if (!current)
                            File.Delete(file);
                        var arc = new Arc(Path.Combine(archives, "GameResource_e.arc"));
                        var bitmap = Tex.Decode(arc.Read(arc.Find(Arc.Texture, piece.Entry)));
                        Save(file, Png.Encode(bitmap.Width, bitmap.Height, bitmap.Rgba));
                        }
                        catch (Exception e)
                        {
                            warn($"RE5 inventory artwork '{piece.Name}' not converted; the slots stay plain ({e.Message})");
                        }
                }
            }

            // With no archives nothing was converted, so the stamp is left as it was.
            if (archives != null)
                File.WriteAllText(stamp, Stamp);  // written only once everything is written: a crash midway is a cold start next time
            return result;
        }

        /// <summary>Points the texture paths in the cached model files at this cache's own textures folder, where a path still names another folder: a cache copied from another machine keeps that machine's paths<br/>
        /// Returns how many model files were rewritten</summary>
        public static int Repath(string cache)
        {
            string models = Path.Combine(cache, "models");
            string textures = Path.Combine(cache, "textures");
            if (!Directory.Exists(models))
                return 0;
            // Matches every JSON string literal, escaped quotes and backslashes included, keys as
            // well as values.
            var quoted = new Regex("\"((?:[^\"\\\\]|\\\\.)*)\"");
            int changed = 0;
            foreach (string file in Directory.GetFiles(models, "*.json"))
            {
                string text = File.ReadAllText(file);
                string updated = quoted.Replace(text, m =>
                {
                    // Undoes Quote. Backslashes are unescaped first, the same order Quote escapes
                    // them.
                    string path = m.Groups[1].Value.Replace("\\\\", "\\").Replace("\\\"", "\"");
                    string[] steps = path.Split('/', '\\');
                    // Only a string whose parent folder is named "textures" and whose PNG is
                    // missing here is touched. Keys and the "source" text have no folder, so they
                    // pass through unchanged.
                    if (steps.Length < 2 || !steps[steps.Length - 2].Equals("textures", StringComparison.OrdinalIgnoreCase) || File.Exists(path + ".png"))
                        return m.Value;
                    string moved = Path.Combine(textures, steps[steps.Length - 1]);
                    // A path is moved only when this cache holds a texture of the same file name.
                    // Otherwise it stays as written.
                    return File.Exists(moved + ".png") ? Quote(moved) : m.Value;
                });
                // Files whose text did not change are not rewritten and are not counted.
                if (updated != text)
                {
                    File.WriteAllText(file, updated);
                    changed++;
                }
            }
            return changed;
        }

        /// <summary>Where a piece of the inventory artwork is cached</summary>
        public static string HudFile(string cache, string name)
            => Path.Combine(cache, "hud", name + ".png");

        /// <summary>The ammo boxes whose converted files are all in the cache, by weapon</summary>
        public static Dictionary<string, Files> Boxes(string cache)
            => Guns.RoundLooks
                .Select(look => (Weapon: look.Weapon, Box: BoxFile(cache, look.Model)))
                .Where(b => File.Exists(b.Box.Model + ".r4m") && File.Exists(b.Box.Case + ".r4m") && File.Exists(b.Box.Icon))
                .ToDictionary(b => b.Weapon, b => b.Box);

        static Files BoxFile(string cache, string it) => new Files
        {
            Model = Path.Combine(cache, "models", "it" + it),
            Case = Path.Combine(cache, "models", "it" + it + "_case"),
            Icon = Path.Combine(cache, "icons", "it" + it + "_2x1.png"),
        };

        /// <summary>Writes the model, its case copy, its textures and its 2x1 icon for an ammo box</summary>
        static void ConvertBox(string archive, string it, Files files, string textures)
        {
            var arc = new Arc(archive);
            var mod = Mod.Load(arc.Read(arc.FirstUnder(Arc.Model, @"pawn\it\it" + it + @"\model\")), null, null, null, null, null, false);
            var decoded = new List<Tex>();
            var paths = new List<string>();
            foreach (var part in mod.Parts)
            {
                var texture = Tex.Decode(arc.Read(arc.Find(Arc.Texture, part.Texture)));
                // Every alpha byte is forced to 255, so these textures always come out opaque.
                for (int i = 3; i < texture.Rgba.Length; i += 4)
                    texture.Rgba[i] = 255;
                // The texture file is named by the last part of its archive path, lowercased. Two
                // textures with the same name from different folders share one PNG, and the later
                // one wins.
                string path = Path.Combine(textures, part.Texture.Substring(part.Texture.LastIndexOf('\\') + 1).ToLowerInvariant());
                Save(path + ".png", Png.Encode(texture.Width, texture.Height, texture.Rgba));
                decoded.Add(texture);
                paths.Add(path);
            }
            byte[] manifest = Encoding.UTF8.GetBytes("{\"textures\": [" + string.Join(", ", paths.Select(Quote)) + "], \"source\": \"RE5 local installation\"}");
            var icon = Icon.Render(mod, decoded, 2, 1, false);
            Save(files.Icon, Png.Encode(icon.Width, icon.Height, icon.Rgba));
            Save(files.Case + ".json", manifest);
            Save(files.Case + ".r4m", R4m(mod, true));
            Save(files.Model + ".json", manifest);
            // Written last. Together with the case model and the icon, it is what Boxes() and Run
            // check.
            Save(files.Model + ".r4m", R4m(mod, false));
        }

        /// <summary>The shot sound's file</summary>
        public static string ShotFile(Files files)
            => $"{files.Sound}_{ShotSound:000}.wav";

        /// <summary>The shot sound of a burst of the given rounds</summary>
        public static string BurstFile(Files files, int rounds)
            => $"{files.Sound}_{BurstSound + rounds:000}.wav";

        /// <summary>The model of the spinning gun's barrel, written apart from the rest</summary>
        public static string BarrelModel(Files files)
            => files.Model + "_barrel";

        /// <summary>The model of the bow's arrow, written apart from the rest</summary>
        public static string ArrowModel(Files files)
            => files.Model + "_arrow";

        /// <summary>The model of a gun's tanks, written apart from the rest</summary>
        public static string TankModel(Files files)
            => files.Model + "_tanks";

        /// <summary>The reload sound's file</summary>
        public static string ReloadFile(Files files)
            => $"{files.Sound}_{ReloadSound:000}.wav";

        /// <summary>One of the three parts of a looping gun's sound</summary>
        public static string LoopFile(Files files, int part)
            => $"{files.Sound}_{LoopSound + part:000}.wav";

        /// <summary>A one-shot cue's sound file</summary>
        public static string CueFile(Files files, int number)
            => $"{files.Sound}_{number:000}.wav";

        /// <summary>Finds a gun's own sound bank</summary>
        public static byte[] Bank(Arc arc)
            => arc.Read(arc.FirstUnder(Arc.Sounds, @"sound\se\wp\se_wp"));

        /// <summary>The reload's sound layers, motion 4<br/>
        /// A gun with none of its own that requests 9, 10 and 11 borrows the motion table of wp02</summary>
        static List<Cues.Layer> Reload(Cues.Table t, string archive)
        {
            var reload = Cues.Motion(t, Cues.ReloadMotion, 0);
            string wp02Archive = Path.Combine(Path.GetDirectoryName(archive), "uWp02.arc");
            // The borrowing happens only when the gun has no reload layers of its own, requests 9,
            // 10 and 11 all exist, and uWp02.arc sits beside this archive.
            if (reload.Count == 0 && new[] { 9, 10, 11 }.All(t.Requests.ContainsKey) && File.Exists(wp02Archive))
            {
                var other = Cues.Read(new Arc(wp02Archive), @"sound\se\wp\se_wp02", "02");
                // The caller's table is changed in place. Every later read of it in Convert sees
                // wp02's motion sound list.
                t.MotionSe.Clear(); t.MotionSe.AddRange(other.MotionSe);
                // If wp02 has no motion 4, the reload is left empty rather than keeping the gun's
                // own.
                t.Motions[Cues.ReloadMotion] = other.Motions.TryGetValue(Cues.ReloadMotion, out var motion02) ? motion02 : new List<(int, uint)>();
                reload = Cues.Motion(t, Cues.ReloadMotion, 0);
            }
            return reload;
        }

        /// <summary>A synthesized swing: noise through a resonant filter whose pitch and loudness follow a bell around WhooshPeak, normalised to 0.55 of full scale</summary>
        public static short[] Whoosh(int rate)
        {
            // 0.5 s at 48000 Hz is 24000 samples.
            var signal = new short[(int)(WhooshLength * rate)];
            var shaped = new double[signal.Length];
            uint state = 0x2545F491;            // fixed seed: the same whoosh every time
            double low = 0, band = 0;           // the filter's two states
            double lowNoise = 0;                // the low-passed noise
            double peak = 0;
            for (int i = 0; i < signal.Length; i++)
            {
                double t = i / (double)rate;
                // The bell is lopsided: its width is 0.075 s before the peak and 0.1 s after it.
                double u = (t - WhooshPeak) / (t < WhooshPeak ? 0.075 : 0.1);
                double shape = Math.Exp(-u * u);            // rises over 0.075 s, falls over 0.1 s
                // Xorshift32
                state ^= state << 13; state ^= state >> 17; state ^= state << 5;
                // Maps the 32-bit state onto the range -1 to 1.
                double white = state / 4294967295.0 * 2 - 1;
                // The coefficient of a state-variable filter. Its centre sweeps from 280 Hz up to
                // 1430 Hz at the peak of the bell. band is the band-pass output, and 0.9 is the
                // damping.
                double frequency = 2 * Math.Sin(Math.PI * (280 + 1150 * shape) / rate);
                double high = white - low - 0.9 * band;
                band += frequency * high;
                low += frequency * band;
                lowNoise += (white - lowNoise) * (1 - Math.Exp(-2 * Math.PI * 160 / rate));  // one-pole low-pass at 160 Hz
                shaped[i] = shape * band + Math.Pow(shape, 1.5) * lowNoise * 2.5;
                peak = Math.Max(peak, Math.Abs(shaped[i]));
            }
            for (int i = 0; i < signal.Length; i++)
                signal[i] = (short)Math.Round(shaped[i] / Math.Max(1e-9, peak) * 0.55 * 32767);
            return signal;
        }

        /// <summary>A looping copy of a sound: the tail is cut off and cross-faded into the head, or the end clicks every cycle</summary>
        public static short[] Seamless(short[] pcm, int rate)
        {
            // The overlap is the smaller of a quarter of the sound or 80 ms. At 48000 Hz that is
            // at most 3840 samples, and a 10000-sample sound gets 2500. The loop is shorter than
            // the input by the overlap.
            int overlap = Math.Min(pcm.Length / 4, (int)(0.08 * rate));
            var loop = pcm.Take(pcm.Length - overlap).ToArray();
            for (int i = 0; i < overlap; i++)
            {
                double blend = i / (double)overlap;
                // At i = 0 this is all tail, which continues from the loop's last sample. By the
                // end of the overlap it is all head, so both joins are continuous.
                loop[i] = (short)Math.Round(pcm[i] * blend + pcm[pcm.Length - overlap + i] * (1 - blend));
            }
            return loop;
        }

        /// <summary>The highest point of a written model's triangles, read back from its file</summary>
        public static float Top(string r4m)
        {
            var b = File.ReadAllBytes(r4m);
            int vertices = BitConverter.ToInt32(b, 4), nodes = BitConverter.ToInt32(b, 8);
            int parts = BitConverter.ToInt32(b, 12);
            // The header is 16 bytes: the tag, then the vertex, bone and part counts. Each bone
            // record is 20 bytes (id, parent, three floats), so with the single bone R4m writes,
            // the vertices begin at byte 36.
            int first = 16 + 20 * nodes;                    // past the bone records: the vertices begin
            // Each vertex is 56 bytes: position 12, normal 12, UV 8, three bone ints 12, three
            // weights 12. A model with 100 vertices and one bone has its parts starting at 36 +
            // 5600 = 5636.
            int at = first + 56 * vertices;                 // past the vertices: the parts begin
            float top = float.NegativeInfinity;
            for (int p = 0; p < parts; p++)
            {
                int count = BitConverter.ToInt32(b, at + 4);
                for (int i = 0; i < count; i++)
                    top = Math.Max(top, -BitConverter.ToSingle(b, first + 56 * BitConverter.ToInt32(b, at + 8 + 4 * i) + 8));
                // Each part record is its index, its count, then count indices: 8 + 4 * count
                // bytes.
                at += 8 + 4 * count;
            }
            return top;
        }

        /// <summary>Converts the cast's bodies, grips, grunts and calls from the local archives, fitted onto the RE4 templates; a member that cannot be converted keeps the RE4 stand-in</summary>
        public static Dictionary<string, Suit> RunCast(string archives, string cache, string re4Models, Action<string> warn)
        {
            string models = Path.Combine(cache, "models"), textures = Path.Combine(cache, "textures"),
                   audio = Path.Combine(cache, "audio");
            foreach (string folder in new[] { models, textures, audio })
                Directory.CreateDirectory(folder);

            var result = new Dictionary<string, Suit>();
            foreach (var member in Cast.All)
            {
                var (name, like, source, model) = member;
                try
                {
                    string body = Path.Combine(models, model);
                    string person = Cast.PersonKey(name);
                    var suit = new Suit
                    {
                        Body = body,
                        Parts = new[] { body + "_head", body + "_right_hand", body + "_left_hand" },
                        GripRight = body + "_grip_right",
                        GripLeft = body + "_grip_left",
                        GripWrap = body + "_grip_wrap",
                        GripClasp = body + "_grip_clasp",
                        Voice = Path.Combine(audio, person),
                    };
                    // Only the body file counts as converted. A member whose body exists is never
                    // converted again here.
                    if (!File.Exists(body + ".r4m"))
                    {
                        string archive = archives == null ? null : Path.Combine(archives, source + ".arc");
                        if (archive == null || !File.Exists(archive))
                            continue;
                        ConvertBody(archive, File.ReadAllBytes(Path.Combine(re4Models, CastTemplate(like) + ".r4m")),
                            suit, textures, Body.Grips[person], Grunts[person]);
                    }
                    // First throws for a person with no voice entry. The catch then leaves the
                    // whole member out.
                    string voice = Cast.Voices.First(v => v.Name == Cast.Person(name)).Initial;
                    for (int call = 0; call < Cast.Calls.Length; call++)
                    {
                        // The call files live two folders above the archives folder.
                        string from = archives == null ? null
                            : Path.Combine(archives, "..", "..", "sound", "bgm", "oto", "emo_voice", $"{voice}_{Cast.Calls[call].Id}.sngw");
                        // An existing call file is never overwritten. A missing source is skipped
                        // quietly.
                        if (!File.Exists(CallFile(suit, call)) && from != null && File.Exists(from))
                            File.Copy(from, CallFile(suit, call));
                    }
                    result[name] = suit;
                }
                catch (Exception e)
                {
                    warn($"{name}: not converted from RE5, keeping the RE4 stand-in ({e.Message})");
                }
            }
            return result;
        }

        /// <summary>The file of one of a cast member's calls</summary>
        public static string CallFile(Suit suit, int call)
            => $"{suit.Voice}_{LoopSound + call:000}.ogg";

        /// <summary>The RE4 model a cast member is fitted onto</summary>
        public static string CastTemplate(string like)
            => like.ToLowerInvariant();

        static void ConvertBody(string archive, byte[] template, Suit suit, string textures, double[][] grip, int[] grunts)
        {
            var arc = new Arc(archive);
            var raw = Raw.Read(arc.Read(arc.FirstUnder(Arc.Model, @"pawn\pl\")));
            var relaxed = Body.Convert(raw, template, Body.Relaxed);
            var gripRight = Body.Convert(raw, template, grip)["right_hand"];
            var gripLeft = Body.Convert(raw, template, Body.Support)["left_hand"];
            var gripWrap = Body.Convert(raw, template, Body.Wrap)["left_hand"];
            var gripClasp = Body.Convert(raw, template, Body.Clasp)["left_hand"];
            var written = new Dictionary<string, (string Saved, bool Masked)>();
            // Every piece is checked before anything is written, so a body missing one writes no
            // files at all.
            foreach (string piece in new[] { "body", "head", "right_hand", "left_hand" })
                if (!relaxed.ContainsKey(piece))
                    throw new InvalidDataException("Body has no " + piece);

            void Write(string model, Body.Part part)
            {
                foreach (var group in part.Groups)
                {
                    string name = group.Texture;
                    // A texture shared by several parts is decoded and saved once.
                    if (written.ContainsKey(name))
                        continue;
                    var texture = Tex.Decode(arc.Read(arc.Find(Arc.Texture, name)));
                    // Textures without alpha are made opaque. Those with alpha keep it and are
                    // listed as opacity masks.
                    if (!texture.HasAlpha)
                        for (int i = 3; i < texture.Rgba.Length; i += 4)
                            texture.Rgba[i] = 255;
                    string path = Path.Combine(textures, name.Substring(name.LastIndexOf('\\') + 1).ToLowerInvariant());
                    Save(path + ".png", Png.Encode(texture.Width, texture.Height, texture.Rgba));
                    written[name] = (path, texture.HasAlpha);
                }
                Save(model + ".json", Encoding.UTF8.GetBytes("{\"textures\": ["
                    + string.Join(", ", part.Groups.Select(g => Quote(written[g.Texture].Saved)))
                    + "], \"opacityMasks\": ["
                    + string.Join(", ", part.Groups.Select(g => Quote(written[g.Texture].Masked ? written[g.Texture].Saved : "")))
                    + "], \"source\": \"RE5 local installation\"}"));
                Save(model + ".r4m", Body.R4m(template, part));
            }

            // Head, hands and grips go first. The body is written last, so a failure midway leaves
            // the member unconverted.
            Write(suit.Parts[0], relaxed["head"]);
            Write(suit.Parts[1], relaxed["right_hand"]);
            Write(suit.Parts[2], relaxed["left_hand"]);
            Write(suit.GripRight, gripRight);
            Write(suit.GripLeft, gripLeft);
            Write(suit.GripWrap, gripWrap);
            Write(suit.GripClasp, gripClasp);
            // Grunt k uses sound number grunts[k - 1]. Both are decoded again if either file is
            // missing.
            if (!File.Exists(suit.Voice + "_001.wav") || !File.Exists(suit.Voice + "_002.wav"))
            {
                byte[] bank = arc.Read(arc.FirstUnder(Arc.Sounds, @"sound\se\pl\se_pl"));
                for (int k = 1; k <= 2; k++)
                {
                    var pcm = Spac.Decode(bank, grunts[k - 1], out int rate);
                    Save($"{suit.Voice}_{k:000}.wav", Spac.Wav(pcm, rate));
                }
            }
            // The body goes last: its file is what marks the member as converted
            Write(suit.Body, relaxed["body"]);
        }

        /// <summary>The archive number of a gun</summary>
        static string Wp(string gun)
            => Guns.All.First(g => g.Name == gun).Id;

        /// <summary>A shot layered into a burst of the given rounds, 60 ms apart, clipped to 16 bits</summary>
        public static short[] Burst(short[] shot, int rate, int rounds)
        {
            // 60 ms at 48000 Hz is 2880 samples.
            int gap = (int)(rate * 0.06);
            // The last round starts (rounds - 1) gaps in. Three rounds of a 10000-sample shot at
            // 48000 Hz make 15760 samples.
            var burst = new short[shot.Length + gap * (rounds - 1)];
            for (int i = 0; i < burst.Length; i++)
            {
                int sum = 0;
                for (int round = 0; round < rounds; round++)
                {
                    int at = i - round * gap;
                    if (at >= 0 && at < shot.Length)
                        sum += shot[at];
                }
                // The sum is kept in an int, so overlapping rounds cannot overflow before they are
                // clamped.
                burst[i] = (short)Math.Max(-32768, Math.Min(32767, sum));
            }
            return burst;
        }

        static void Convert(string archive, string wp, Files files, string textures, int wide, int high, bool bow, int rounds)
        {
            var arc = new Arc(archive);
            var bankEntry = arc.FirstUnder(Arc.Sounds, @"sound\se\wp\se_wp");
            byte[] bank = arc.Read(bankEntry);
            var cues = Cues.Read(arc, bankEntry.Name, wp);

            var shot = Cues.Shot(cues);
            shot.AddRange(Cues.Motion(cues, Cues.CycleMotion, 0));
            int rate;
            // With no shot layers, the bank's sound 1 is used as the shot.
            short[] pcm = shot.Count > 0 ? Cues.Mix(bank, shot, out rate) : Spac.Decode(bank, 1, out rate);
            // For a burst gun the shot file holds the full burst. The burst files hold the shorter
            // ones: with 3 rounds, _201 holds 1 and _202 holds 2.
            Save(ShotFile(files), Spac.Wav(rounds > 1 ? Burst(pcm, rate, rounds) : pcm, rate));
            for (int s = 1; s < rounds; s++)
                Save(BurstFile(files, s), Spac.Wav(Burst(pcm, rate, s), rate));

            var reload = Reload(cues, archive);
            if (reload.Count > 0)
                Save(ReloadFile(files), Spac.Wav(Cues.Mix(bank, reload, out int reloadRate), reloadRate));

            foreach (var cue in Guns.Cues.Where(c => Wp(c.Gun) == wp))
            {
                var layers = cue.Requests.Select(q => Cues.LayerOf(cues, q))
                    .Where(l => l.HasValue)
                    .Select(l => new Cues.Layer(0, l.Value.wave, l.Value.volume, l.Value.cents))
                    .ToList();
                if (layers.Count > 0)
                    Save(CueFile(files, cue.Sound), Spac.Wav(Cues.Mix(bank, layers, out int cueRate), cueRate));
            }

            if (Wp(Guns.Whoosh.Gun) == wp)
                Save(CueFile(files, Guns.Whoosh.Sound), Spac.Wav(Whoosh(WhooshRate), WhooshRate));

            foreach (var loop in Guns.Loops.Where(l => Wp(l.Gun) == wp))
            {
                if (Guns.MadeLoops.Contains(loop.Gun))
                {
                    for (int part = 0; part < 3; part++)
                        Save(LoopFile(files, part), Spac.Wav(Made.Loop(loop.Gun, part), Made.Rate));
                }
                else
                {
                    var wholeCue = Cues.Whole(cues, loop.Sound);
                    var parts = new[] { loop.Start, loop.Loop, loop.End };
                    for (int part = 0; part < 3; part++)
                    {
                        // Indexes past the end of the whole cue are dropped. A part left with
                        // nothing is not written.
                        var layers = parts[part].Where(index => index < wholeCue.Count).Select(index => wholeCue[index]).ToList();
                        if (layers.Count == 0)
                            continue;
                        var mixed = Cues.Mix(bank, layers, out int loopRate);
                        // Only the middle part is made seamless, since it is the one that repeats.
                        Save(LoopFile(files, part), Spac.Wav(part == 1 ? Seamless(mixed, loopRate) : mixed, loopRate));
                    }
                }
            }

            byte[] ReadModel() => arc.Read(arc.FirstUnder(Arc.Model, @"pawn\wp\wp" + wp + @"\model\"));

            byte[] Manifest(Mod mod) => Encoding.UTF8.GetBytes("{\"textures\": ["
                + string.Join(", ", mod.Parts.Select(p => Quote(Path.Combine(textures, p.Texture.Substring(p.Texture.LastIndexOf('\\') + 1).ToLowerInvariant()))))
                + "], \"source\": \"RE5 local installation\"}");

            var arrows = bow ? Guns.Bow : default((string, int[], double)?);
            // Picked by the end of the model path, not by wp.
            var removed = files.Model.EndsWith("wp" + Wp(Guns.Removed.Gun), StringComparison.Ordinal)
                ? Guns.Removed : default((string, string, double, string, double)?);
            int[] carried = wp == Wp(Guns.Carried.Name) ? Guns.Carried.Groups : null;
            var sight = Array.Exists(Guns.Sights, s => Wp(s.Gun) == wp)
                ? Array.Find(Guns.Sights, s => Wp(s.Gun) == wp)
                : default((string, double, double, double, double, double, double)?);

            var whole = Mod.Load(ReadModel(), arrows, removed, carried, sight, null, false);
            var shown = whole;
            Mod apart = null;
            if (wp == Wp(Guns.Spinning.Gun))
            {
                byte[] data = ReadModel();
                shown = Mod.Load(data, null, null, null, null, new[] { Guns.Spinning.Group }, false);
                shown.KeepBox(whole);
                apart = Mod.Load(data, null, null, new[] { Guns.Spinning.Group }, null, null, false);
            }
            Mod tanks = null;
            if (wp == Wp(Guns.Tanks.Name))
                tanks = Mod.Load(ReadModel(), null, null, Guns.Tanks.Groups, null, null, true);
            if (bow)
            {
                byte[] data = ReadModel();
                shown = Mod.Load(data, Guns.Bow, null, null, null, Guns.BowLoose, false);
                shown.KeepBox(whole);
                apart = Mod.Load(data, Guns.Bow, null, new[] { 8 }, null, null, false);
            }

            var decoded = new List<Tex>();
            var paths = new List<string>();
            foreach (var part in whole.Parts)
            {
                var texture = Tex.Decode(arc.Read(arc.Find(Arc.Texture, part.Texture)));
                for (int i = 3; i < texture.Rgba.Length; i += 4)
                    texture.Rgba[i] = 255;
                string path = Path.Combine(textures, part.Texture.Substring(part.Texture.LastIndexOf('\\') + 1).ToLowerInvariant());
                Save(path + ".png", Png.Encode(texture.Width, texture.Height, texture.Rgba));
                decoded.Add(texture);
                paths.Add(path);
            }
            byte[] manifest = Encoding.UTF8.GetBytes("{\"textures\": [" + string.Join(", ", paths.Select(Quote)) + "], \"source\": \"RE5 local installation\"}");

            var icon = Icon.Render(whole, decoded, wide, high, Guns.LaidIcons.Any(name => Wp(name) == wp));
            Save(files.Icon, Png.Encode(icon.Width, icon.Height, icon.Rgba));
            Save(files.Case + ".json", manifest);
            Save(files.Case + ".r4m", R4m(whole, true));
            // When nothing is split off, the shown model reuses the whole model's manifest.
            Save(files.Model + ".json", ReferenceEquals(shown, whole) ? manifest : Manifest(shown));
            if (apart != null)
            {
                string name = bow ? ArrowModel(files) : BarrelModel(files);
                Save(name + ".json", Manifest(apart));
                Save(name + ".r4m", R4m(apart, false));
            }
            if (tanks != null)
            {
                Save(TankModel(files) + ".json", Manifest(tanks));
                Save(TankModel(files) + ".r4m", R4m(tanks, false));
            }
            // The model goes last: its file is what marks the gun as converted
            Save(files.Model + ".r4m", R4m(shown, false));
        }

        /// <summary>Writes a model as R4M: one bone, every vertex on it, then each part's triangles; flat lays the model down for the case</summary>
        static byte[] R4m(Mod mod, bool flat)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);

            void Vector(List<double> from, int v)
            {
                double x = from[3 * v], y = from[3 * v + 1], z = from[3 * v + 2];
                if (flat)
                    (x, y, z) = (-x, -z, -y);
                w.Write((float)x);
                w.Write((float)y);
                w.Write((float)z);
            }

            w.Write(new byte[] { 82, 52, 77, 49 });   // "R4M1"
            w.Write(mod.VertexCount);
            // One bone: id Bone, parent -1, at the origin.
            w.Write(1);
            w.Write(mod.Parts.Count);
            w.Write(Bone);
            w.Write(-1);
            w.Write(0f);
            w.Write(0f);
            w.Write(0f);
            for (int v = 0; v < mod.VertexCount; v++)
            {
                Vector(mod.Positions, v);
                Vector(mod.Normals, v);
                w.Write((float)mod.Uvs[2 * v]);
                w.Write((float)mod.Uvs[2 * v + 1]);
                // Every vertex names Bone in all three slots, with weights 1, 0 and 0.
                w.Write(Bone);
                w.Write(Bone);
                w.Write(Bone);
                w.Write(1f);
                w.Write(0f);
                w.Write(0f);
            }
            for (int p = 0; p < mod.Parts.Count; p++)
            {
                // Each part is written as its index, its index count, then the indices, the layout
                // Top reads back.
                w.Write(p);
                w.Write(mod.Parts[p].Triangles.Count);
                foreach (int index in mod.Parts[p].Triangles)
                    w.Write(index);
            }
            return stream.ToArray();
        }

        /// <summary>Writes a file whole or not at all</summary>
        static void Save(string path, byte[] data)
        {
            // File.Move fails when the target exists, hence the delete first. A crash between the
            // delete and the move leaves only the .tmp file, and the existence checks treat that
            // as missing.
            File.WriteAllBytes(path + ".tmp", data);
            File.Delete(path);
            File.Move(path + ".tmp", path);
        }

        /// <summary>The sound numbers of each cast member's two grunts in the player's sound bank</summary>
        public static readonly Dictionary<string, int[]> Grunts = new()
        {
            ["chris"] = new[] { 64, 66 },
            ["sheva"] = new[] { 66, 67 },
        };

        /// <summary>A path as a JSON string</summary>
        internal static string Quote(string text)
            => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        /// <summary>Where a gun's or a box's converted files go</summary>
        public sealed class Files
        {
            public string Model = "";
            public string Case = "";
            public string Icon = "";
            public string Sound = "";
        }

        /// <summary>Where a cast member's converted files go</summary>
        public sealed class Suit
        {
            public string Body = "";
            public string[] Parts = new string[0];
            public string GripRight = "";
            public string GripLeft = "";
            public string GripWrap = "";
            public string GripClasp = "";
            public string Voice = "";
        }
    }
}
