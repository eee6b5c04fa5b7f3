using System;
using System.IO;
using System.Text;

namespace RE5Arsenal.Re5
{
    /// <summary>Reads the waves of a sound bank entry (type 2117312876) and writes WAV files</summary>
    public static class Spac
    {
        /// <summary>Sound number of the bank as mono 16-bit PCM, and its sample rate<br/>
        /// The bank's header holds the wave count at 4 and the wave table's offset at 8 (Cues reads its tables at 12 to 24); each table record is a wave's offset and length, and each wave is a RIFF WAVE: 16-bit PCM (format 1) or Microsoft ADPCM (format 2), one or two channels, two mixed down to one</summary>
        public static short[] Decode(byte[] bank, int number, out int rate)
        {
            int count = BitConverter.ToInt32(bank, 4), table = BitConverter.ToInt32(bank, 8);
            if (number < 0 || number >= count)
                throw new InvalidDataException($"The sound bank has no sound {number}");
            int at = BitConverter.ToInt32(bank, table + 8 * number), length = BitConverter.ToInt32(bank, table + 8 * number + 4);
            if (at < 0 || length < 12 || at + length > bank.Length || Encoding.ASCII.GetString(bank, at, 4) != "RIFF"
                || Encoding.ASCII.GetString(bank, at + 8, 4) != "WAVE")
                throw new InvalidDataException($"Sound {number} is not a wave");

            int format = 0, channels = 0, align = 0, bits = 0, data = -1, size = 0;
            rate = 0;
            // Chunks follow the 12-byte RIFF head, each padded to an even length.
            for (int c = at + 12; c + 8 <= at + length; c += 8 + ((BitConverter.ToInt32(bank, c + 4) + 1) & ~1))
            {
                string id = Encoding.ASCII.GetString(bank, c, 4);
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(bank, c + 8);
                    channels = BitConverter.ToUInt16(bank, c + 10);
                    rate = BitConverter.ToInt32(bank, c + 12);
                    align = BitConverter.ToUInt16(bank, c + 20);
                    bits = BitConverter.ToUInt16(bank, c + 22);
                }
                else if (id == "data")
                {
                    data = c + 8;
                    size = Math.Min(BitConverter.ToInt32(bank, c + 4), at + length - data);
                }
            }
            if (data < 0 || rate <= 0 || channels < 1 || channels > 2)
                throw new InvalidDataException($"Sound {number} has no wave data");
            if (format == 1 && bits == 16)
            {
                var pcm = new short[size / 2 / channels];
                for (int i = 0; i < pcm.Length; i++)
                {
                    int sum = 0;
                    for (int ch = 0; ch < channels; ch++)
                        sum += BitConverter.ToInt16(bank, data + 2 * (i * channels + ch));
                    pcm[i] = (short)(sum / channels);
                }
                return pcm;
            }
            if (format == 2 && align > 7 * channels)
                return Adpcm(bank, data, size, channels, align);
            throw new InvalidDataException($"Sound {number}: wave format {format} ({bits} bits) is not read");
        }

        // The seven predictor pairs every Microsoft ADPCM wave uses
        static readonly int[] First = { 256, 512, 0, 192, 240, 460, 392 };
        static readonly int[] Second = { 0, -256, 0, 64, 0, -208, -232 };
        static readonly int[] Steps = { 230, 230, 230, 230, 307, 409, 512, 614, 768, 614, 512, 409, 307, 230, 230, 230 };

        /// <summary>Microsoft ADPCM: blocks of align bytes, each opening with every channel's predictor, step, and two first samples (older one second), then 4-bit codes, high nibble first, channels taking turns</summary>
        static short[] Adpcm(byte[] bank, int data, int size, int channels, int align)
        {
            int perBlock = (align - 7 * channels) * 2 / channels + 2;
            var pcm = new short[size / align * perBlock];
            var predictor = new int[channels];
            var step = new int[channels];
            var last = new int[channels];
            var before = new int[channels];
            for (int block = 0, o = 0; block < size / align; block++)
            {
                int at = data + block * align;
                for (int ch = 0; ch < channels; ch++)
                {
                    predictor[ch] = Math.Min(6, (int)bank[at + ch]);
                    step[ch] = BitConverter.ToInt16(bank, at + channels + 2 * ch);
                    last[ch] = BitConverter.ToInt16(bank, at + 3 * channels + 2 * ch);
                    before[ch] = BitConverter.ToInt16(bank, at + 5 * channels + 2 * ch);
                }
                int Mono(int[] s)
                {
                    int sum = 0;
                    foreach (int v in s)
                        sum += v;
                    return sum / channels;
                }
                pcm[o++] = (short)Mono(before);
                pcm[o++] = (short)Mono(last);
                var frame = new int[channels];
                for (int n = 0; n < 2 * (align - 7 * channels); n++)
                {
                    int ch = n % channels;
                    int code = n % 2 == 0 ? bank[at + 7 * channels + n / 2] >> 4 : bank[at + 7 * channels + n / 2] & 15;
                    int signed = code >= 8 ? code - 16 : code;
                    int guess = (last[ch] * First[predictor[ch]] + before[ch] * Second[predictor[ch]]) / 256;
                    int sample = Math.Max(-32768, Math.Min(32767, guess + signed * step[ch]));
                    before[ch] = last[ch];
                    last[ch] = sample;
                    step[ch] = Math.Max(16, step[ch] * Steps[code] / 256);
                    frame[ch] = sample;
                    if (ch == channels - 1)
                        pcm[o++] = (short)Mono(frame);
                }
            }
            return pcm;
        }

        /// <summary>A WAV file of mono 16-bit PCM: the 44-byte RIFF header, then the samples</summary>
        public static byte[] Wav(short[] pcm, int rate)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + 2 * pcm.Length);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);      // PCM
            w.Write((short)1);      // mono
            w.Write(rate);
            w.Write(rate * 2);      // bytes a second
            w.Write((short)2);      // bytes a frame
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(2 * pcm.Length);
            foreach (short s in pcm)
                w.Write(s);
            return stream.ToArray();
        }
    }
}
