/*
 * Synthesizes gun-fire audio at 48 kHz: a filtered-noise flame for "Flamethrower" and a spinning
 * tone for any other gun name. The part number selects the segment: 0 is the onset, 1 is the
 * steady loop, and any other value is the tail. Loop converts a segment to 16-bit samples using a
 * gain derived from the steady loop. The steady loop is also passed through Converter.Seamless.
 */
using System;
using System.Linq;

namespace RE5Arsenal.Re5;

/// <summary>Synthesized gun fire.</summary>
public static class Made
{
    public const int Rate = 48000;
    const double Peak = 0.42, Overlap = 0.08;

    public static short[] Loop(string gun, int part)
    {
        // Every part takes the gain of the steady loop, so all three share one level.
        double gain = Peak / Math.Max(1.0e-9, Samples(gun, 1).Max(Math.Abs));
        // Clamping matters because onset or tail samples may exceed the steady loop's peak.
        var b = Samples(gun, part).Select(v => (short)Math.Round(Math.Max(-1, Math.Min(1, v * gain)) * 32767)).ToArray();
        return part == 1 ? Converter.Seamless(b, Rate) : b;
    }

    static double[] Samples(string gun, int part) => gun == "Flamethrower" ? Flame(part) : Spin(part);

    /// <summary>
    /// Smoothstep on u clamped to [0,1]; for example, Smooth(0.5) = 0.5.
    /// </summary>
    static double Smooth(double u) { u = Math.Max(0.0, Math.Min(1.0, u)); return u * u * (3.0 - 2.0 * u); }
    /// <summary>
    /// Coefficient of a one-pole low-pass, applied as x += (input - x) * Pole(hz).
    /// </summary>
    static double Pole(double hz) => 1.0 - Math.Exp(-2.0 * Math.PI * hz / Rate);

    static double[] Flame(int part)
    {
        // Segment lengths are 0.4 s, 2.08 s and 0.7 s.
        double len = part switch { 0 => 0.4, 1 => 2.08, _ => 0.7 };
        var b = new double[(int)(len * Rate)];
        // Each part has a fixed seed, so its output is the same on every call.
        var noise = new Noise((uint)(0x9E3779B9u + part));
        double low = 0, rumble = 0, svfBand = 0, svfLow = 0, hiss = 0, mod = 0, flick = 0;
        for (int i = 0; i < b.Length; i++)
        {
            double t = i / (double)Rate;
            // The envelope eases in, holds at 1, or decays as (1 - t/len)^1.8.
            double env = part switch { 0 => Smooth(t / len), 1 => 1.0, _ => Math.Pow(1 - t / len, 1.8) };
            double n = noise.Next();
            low += (n - low) * Pole(90);
            rumble += (low - rumble) * Pole(160);
            double f0 = 140 + 180 * env;
            // State-variable filter: svfBand is the band output, with the centre moving from 140 to
            // 320 Hz with env.
            double svfCoefficient = 2 * Math.Sin(Math.PI * f0 / Rate), svfHigh = n - svfLow - 1.3 * svfBand;
            svfBand += svfCoefficient * svfHigh; svfLow += svfCoefficient * svfBand;
            // 600-2500 Hz low-pass.
            hiss += (n - hiss) * Pole(600 + 1900 * env);
            // Slow aperiodic flame flicker over the whole flame, 6 Hz.
            flick += (noise.Next() - flick) * Pole(6);
            mod += (flick - mod) * Pole(3);
            // The flicker swings the amplitude between roughly 0.1 and 1.9 times env.
            double amp = env * (1 + 0.9 * mod);
            b[i] = amp * (3.2 * rumble + 1.0 * svfBand + 0.18 * (hiss - svfBand * 0.2));
        }
        return b;
    }

    static double[] Spin(int part)
    {
        double len = part switch { 0 => Guns.Gatling.SpinUp, 1 => 1.08, _ => 1.5 };
        var b = new double[(int)(len * Rate)];
        var noise = new Noise((uint)(0x85EBCA6Bu + part));
        double phase = 0, svfLow = 0, svfBand = 0, lowPassed = 0;
        for (int i = 0; i < b.Length; i++)
        {
            double t = i / (double)Rate / len;
            // The onset rises steeply at first, and the tail falls quadratically to zero.
            double env = part switch { 0 => 1 - (1 - t) * (1 - t), 1 => 1.0, _ => (1 - t) * (1 - t) };
            // The fundamental runs from 20 Hz to 120 Hz with env, plus the 2nd and 3rd harmonics
            // below.
            double hz = 20 + 100 * env;
            phase += 2 * Math.PI * hz / Rate;
            double tone = Math.Sin(phase) * 0.5 + Math.Sin(2 * phase) * 0.22 + Math.Sin(3 * phase) * 0.1;
            double wobble = 1.0 + 0.15 * Math.Sin(phase / 6.0);
            // 350-1600 Hz band-pass.
            double svfCoefficient = 2 * Math.Sin(Math.PI * (350 + 1250 * env) / Rate), svfHigh = noise.Next() - svfLow - 1.1 * svfBand;
            svfBand += svfCoefficient * svfHigh; svfLow += svfCoefficient * svfBand;
            double mix = Math.Pow(env, 0.7) * (tone * wobble + 0.6 * svfBand * env);
            // A final 5 kHz one-pole low-pass softens the mix.
            b[i] = lowPassed += (mix - lowPassed) * Pole(5000);
        }
        return b;
    }

    /// <summary>xorshift.</summary>
    sealed class Noise(uint seed)
    {
        /// <summary>
        /// A 32-bit xorshift step, mapped from 0..2^32-1 onto [-1, 1].
        /// </summary>
        public double Next() { seed ^= seed << 13; seed ^= seed >> 17; seed ^= seed << 5; return seed / 4294967295.0 * 2 - 1; }
    }
}
