/*
 * Reads a weapon's sound cue data from an archive and mixes it into PCM. Read fills a Table from
 * up to four optional archive entries: sound groups with their layers, request records, the
 * motion-sound request list and per-motion frame events. Shot follows the request link chain that
 * starts at ShotRequest. Motion maps each set bit of an event mask to the request at that index in
 * MotionSe. LayerOf picks one layer of a request's sound for Shot and Motion, and Mix decodes each
 * wave once, resamples, sums and rescales the layers.
 */
using System.Collections.Generic;
using System.Linq;

namespace RE5Arsenal.Re5;

public static class Cues
{
    public sealed class Table
    {
        /// <summary>
        /// Keyed by sound group id; each list holds that group's layers in record order.
        /// </summary>
        public readonly Dictionary<int, List<(int wave, int volume, int cents)>> Sounds = [];
        /// <summary>
        /// Keyed by request id; sound picks a Sounds group, alt ranks the layer and link names the
        /// next request for Shot.
        /// </summary>
        public readonly Dictionary<int, (int sound, int alt, int link)> Requests = [];
        /// <summary>
        /// The position in this list is the bit number used by the masks in Motions.
        /// </summary>
        public readonly List<int> MotionSe = [];
        /// <summary>
        /// Keyed by motion slot; frame is the total duration of all earlier events in that motion.
        /// </summary>
        public readonly Dictionary<int, List<(int frame, uint mask)>> Motions = [];
    }

    private const uint Requests = 466372966u;
    private const uint MotionSounds = 1285711912u;
    private const uint Motions = 1988234625u;
    public const double Fps = 60d;
    public const int ShotRequest = 100;
    public const int ReloadMotion = 4;
    public const int CycleMotion = 2;

    public static Table Read(Arc arc, string container, string wp)
    {
        // Yields null when no entry matches this type and, case-insensitively, this name, so a
        // missing section leaves its part of the table empty.
        byte[] Get(uint type, string name) => arc.Entries.Any(e => e.Type == type && e.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase)) ? arc.Read(arc.Find(type, name)) : null;
        var t = new Table();
        var cd = Get(Arc.Sounds, container);
        if (cd == null) return t;
        int nc = I32(cd, 12), ns = I32(cd, 16), oc = I32(cd, 20), os = I32(cd, 24);
        for (int i = 0; i < nc; i++)
            t.Sounds[I32(cd, oc + i * 20)] = [];
        for (int i = 0; i < ns; i++)
        {
            int s = os + i * 44;
            if (t.Sounds.TryGetValue(I32(cd, s), out var g)) g.Add((I32(cd, s + 40), I32(cd, s + 8), I32(cd, s + 12)));
        }
        var rq = Get(Requests, container);
        if (rq != null)
            for (int i = 0, n = I32(rq, 8); i < n; i++)
            {
                // The records are 156 bytes each after a 52-byte header, and a repeated request id
                // overwrites the earlier one.
                int at = 52 + i * 156;
                t.Requests[U16(rq, at)] = (U16(rq, at + 30), U16(rq, at + 18), U16(rq, at + 28));
            }
        var ms = Get(MotionSounds, container);
        if (ms != null)
        {
            byte[] magic = System.Text.Encoding.ASCII.GetBytes("rSoundRequest\0");
            for (int p = 0, after; (p = Find(ms, magic, p)) >= 0; p = after)
            {
                after = System.Array.IndexOf(ms, (byte)0, p + magic.Length) + 1;
                // The request id sits 10 bytes past the NUL that ends the string following each
                // marker.
                t.MotionSe.Add(I32(ms, after + 4 + 2 + 4));
            }
        }
        var m = Get(Motions, $@"pawn\wp\wp{wp}\motion\wp{wp}");
        // Motion data is used only with the LMT signature and version 51; anything else leaves
        // Motions empty.
        if (m != null && m[0] == 'L' && m[1] == 'M' && m[2] == 'T' && U16(m, 4) == 51)
            for (int i = 0, n = U16(m, 6); i < n; i++)
            {
                int list = I32(m, 8 + i * 4);
                if (list == 0) continue;
                var events = new List<(int, uint)>();
                int frame = 0, ne = I32(m, list + 184), data = I32(m, list + 188);
                for (int e = 0; e < ne; e++)
                {
                    // Each 8-byte event holds a mask and a duration, and zero masks only advance
                    // time: (0,10),(4,5),(0,3),(2,1) gives (10,4) and (18,2).
                    uint mask = (uint)I32(m, data + e * 8);
                    if (mask != 0) events.Add((frame, mask));
                    frame += I32(m, data + e * 8 + 4);
                }
                t.Motions[i] = events;
            }
        return t;
    }

    public readonly struct Layer
    {
        public readonly double At;
        public readonly int Wave, Volume, Cents;
        public Layer(double at, int wave, int volume, int cents) { At = at; Wave = wave; Volume = volume; Cents = cents; }
    }

    public static (int wave, int volume, int cents)? LayerOf(Table t, int request)
    {
        // Returns null for an unknown request, an unknown sound or an empty layer list.
        if (!t.Requests.TryGetValue(request, out var rq) || !t.Sounds.TryGetValue(rq.sound, out var layers) || layers.Count == 0) return null;
        // Example: requests on one sound with alts 3, 1, 3 give [1,3], so alt 3 takes layers[1],
        // clamped to the last layer when fewer exist.
        var alts = t.Requests.Values.Where(q => q.sound == rq.sound).Select(q => q.alt).Distinct().OrderBy(e => e).ToList();
        return layers[System.Math.Min(layers.Count - 1, alts.IndexOf(rq.alt))];
    }

    public static List<Layer> Shot(Table t)
    {
        var r = new List<Layer>();
        var seen = new HashSet<int>();
        // Follows the links from ShotRequest; seen stops at a repeated id, and a link to a missing
        // request ends the chain.
        for (int rq = ShotRequest; t.Requests.ContainsKey(rq) && seen.Add(rq); rq = t.Requests[rq].link)
        {
            if (LayerOf(t, rq) is var (w, v, c)) r.Add(new Layer(0, w, v, c));
        }
        return r;
    }

    public static List<Layer> Motion(Table t, int motion, double offset = 0)
    {
        var r = new List<Layer>();
        if (!t.Motions.TryGetValue(motion, out var events)) return r;
        foreach (var (frame, mask) in events)
            for (int bit = 0; bit < 32 && bit < t.MotionSe.Count; bit++)
                if ((mask & (1 << bit)) != 0 && LayerOf(t, t.MotionSe[bit]) is var (w, v, c))
                    r.Add(new Layer(offset + frame / Fps, w, v, c));
        return r;
    }

    public static List<Layer> Whole(Table t, int sound) =>
        t.Sounds.TryGetValue(sound, out var l) ? [.. l.Select(d => new Layer(0, d.wave, d.volume, d.cents))] : [];

    /// <summary>Mixes the layers and scales the mix so its peak matches the
    /// loudest sample of the clips it uses.</summary>
    public static short[] Mix(byte[] bank, IList<Layer> layers, out int rate)
    {
        rate = 0;
        if (layers.Count == 0) return System.Array.Empty<short>();
        var clips = new Dictionary<int, (short[] d, int rate)>();
        foreach (var l in layers)
            if (!clips.ContainsKey(l.Wave)) clips[l.Wave] = (Spac.Decode(bank, l.Wave, out int r), r);
        int outRate = rate = clips[layers[0].Wave].rate;
        // Source samples per output sample: +1200 cents on a 22050 Hz clip mixed at 44100 Hz gives
        // 2 × 0.5 = 1.0.
        double Speed(Layer l) => System.Math.Pow(2, l.Cents / 1200d) * clips[l.Wave].rate / outRate;
        int n = layers.Select(l => (int)System.Math.Ceiling(l.At * outRate + clips[l.Wave].d.Length / Speed(l))).Max();
        var m = new double[n];
        foreach (var l in layers)
        {
            var (s, r) = clips[l.Wave];
            double sp = Speed(l), vol = l.Volume / 100d;
            for (int i = (int)System.Math.Round(l.At * outRate), k = 0; i + k < n; k++)
            {
                double x = k * sp;
                int p = (int)x;
                // Stops before interpolation would read past the clip's last sample.
                if (p + 1 >= s.Length) break;
                m[i + k] += vol * (s[p] + (s[p + 1] - s[p]) * (x - p));
            }
        }
        double peak = m.Select(System.Math.Abs).Max();
        double loudest = clips.Values.Max(c => c.d.Select(v => System.Math.Abs((int)v)).Max());
        // Scales the mix peak to the loudest input sample, capped at 32767; a silent mix becomes
        // all zeros.
        double scale = peak > 0 ? System.Math.Min(32767, loudest) / peak : 0;
        return [.. m.Select(v => (short)System.Math.Round(System.Math.Max(-32768, System.Math.Min(32767, v * scale))))];
    }

    private static int Find(byte[] d, byte[] what, int from)
    {
        for (int i = from; i + what.Length <= d.Length; i++)
        {
            int j = 0;
            for (; j < what.Length && d[i + j] == what[j]; j++) { }
            if (j == what.Length) return i;
        }
        return -1;
    }
    private static int I32(byte[] d, int o) => System.BitConverter.ToInt32(d, o);
    private static int U16(byte[] d, int o) => System.BitConverter.ToUInt16(d, o);
}
