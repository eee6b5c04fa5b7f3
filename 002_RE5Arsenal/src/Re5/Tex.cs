using System;
using System.IO;

namespace RE5Arsenal.Re5
{
    /// <summary>A picture: an archive's texture decoded to 8-bit RGBA, or an icon drawn by Icon</summary>
    public sealed class Tex
    {
        public int Width;
        public int Height;

        /// <summary>Four bytes a pixel, red, green, blue, alpha, row by row from the top</summary>
        public byte[] Rgba;

        /// <summary>Whether any pixel is less than opaque</summary>
        public bool HasAlpha;

        const uint Dxt1 = 0x31545844, Dxt5 = 0x35545844;   // "DXT1", "DXT5"
        const uint Argb = 21;                               // D3DFMT_A8R8G8B8: B, G, R, A in memory

        /// <summary>Decodes the largest picture of a TEX entry (type 606035435)<br/>
        /// The header: "TEX\0", version (u16), type (u16), mip count (u8), face count (u8), width (u16), height (u16), depth (u16), the format (u32: a DXT FourCC or a D3DFMT number), four floats, then one offset per mip of each face; the first is the top mip of the first face</summary>
        public static Tex Decode(byte[] data)
        {
            if (data.Length < 40 || data[0] != 'T' || data[1] != 'E' || data[2] != 'X' || data[3] != 0)
                throw new InvalidDataException("Not an RE5 texture");
            int width = BitConverter.ToUInt16(data, 10), height = BitConverter.ToUInt16(data, 12);
            uint format = BitConverter.ToUInt32(data, 16);
            int at = BitConverter.ToInt32(data, 36);
            var tex = new Tex { Width = width, Height = height, Rgba = new byte[width * height * 4] };
            int need = format == Argb ? width * height * 4 : ((width + 3) / 4) * ((height + 3) / 4) * (format == Dxt1 ? 8 : 16);
            if (format != Argb && format != Dxt1 && format != Dxt5)
                throw new InvalidDataException($"Texture format {format:X8} is not read");
            if (width == 0 || height == 0 || at < 40 || at + need > data.Length)
                throw new InvalidDataException("Texture cut short");

            if (format == Argb)
                for (int p = 0; p < width * height; p++, at += 4)
                {
                    tex.Rgba[4 * p] = data[at + 2];
                    tex.Rgba[4 * p + 1] = data[at + 1];
                    tex.Rgba[4 * p + 2] = data[at];
                    tex.Rgba[4 * p + 3] = data[at + 3];
                }
            else
                // 4x4 blocks, row by row. A DXT5 block is 8 bytes of alpha before the 8 bytes of colour a DXT1 block is.
                for (int by = 0; by < height; by += 4)
                    for (int bx = 0; bx < width; bx += 4)
                    {
                        var alpha = format == Dxt5 ? Alpha(data, at) : null;
                        if (format == Dxt5)
                            at += 8;
                        Block(data, at, format == Dxt1, alpha, tex, bx, by);
                        at += 8;
                    }

            for (int i = 3; i < tex.Rgba.Length && !tex.HasAlpha; i += 4)
                tex.HasAlpha = tex.Rgba[i] < 255;
            return tex;
        }

        /// <summary>A colour block: two RGB565 ends, then 2 bits a pixel picking an end or a blend<br/>
        /// When the first end is not above the second in a DXT1 block, the third colour is the midpoint and the fourth is transparent black; DXT5 always blends in thirds</summary>
        static void Block(byte[] data, int at, bool dxt1, byte[] alpha, Tex tex, int bx, int by)
        {
            int c0 = BitConverter.ToUInt16(data, at), c1 = BitConverter.ToUInt16(data, at + 2);
            var colours = new int[4, 4];
            for (int e = 0; e < 2; e++)
            {
                int c = e == 0 ? c0 : c1;
                colours[e, 0] = (c >> 11 & 31) * 255 / 31;
                colours[e, 1] = (c >> 5 & 63) * 255 / 63;
                colours[e, 2] = (c & 31) * 255 / 31;
                colours[e, 3] = 255;
            }
            bool thirds = !dxt1 || c0 > c1;
            for (int ch = 0; ch < 3; ch++)
            {
                colours[2, ch] = thirds ? (2 * colours[0, ch] + colours[1, ch]) / 3 : (colours[0, ch] + colours[1, ch]) / 2;
                colours[3, ch] = thirds ? (colours[0, ch] + 2 * colours[1, ch]) / 3 : 0;
            }
            colours[2, 3] = 255;
            colours[3, 3] = thirds ? 255 : 0;

            uint bits = BitConverter.ToUInt32(data, at + 4);
            for (int p = 0; p < 16; p++)
            {
                int x = bx + p % 4, y = by + p / 4;
                // Pixels past the right or bottom edge of a picture that is not a multiple of 4 are dropped.
                if (x >= tex.Width || y >= tex.Height)
                    continue;
                int pick = (int)(bits >> 2 * p & 3), o = (y * tex.Width + x) * 4;
                for (int ch = 0; ch < 4; ch++)
                    tex.Rgba[o + ch] = (byte)colours[pick, ch];
                if (alpha != null)
                    tex.Rgba[o + 3] = alpha[p];
            }
        }

        /// <summary>A DXT5 alpha block: two 8-bit ends, then 3 bits a pixel (48 bits, little-endian)<br/>
        /// Above the second end, six steps lie between the ends; otherwise four, then 0 and 255</summary>
        static byte[] Alpha(byte[] data, int at)
        {
            int a0 = data[at], a1 = data[at + 1];
            var levels = new int[8];
            levels[0] = a0;
            levels[1] = a1;
            for (int i = 1; i < 7; i++)
                levels[i + 1] = a0 > a1 ? ((7 - i) * a0 + i * a1) / 7 : i < 5 ? ((5 - i) * a0 + i * a1) / 5 : i == 5 ? 0 : 255;
            ulong bits = 0;
            for (int i = 0; i < 6; i++)
                bits |= (ulong)data[at + 2 + i] << 8 * i;
            var alpha = new byte[16];
            for (int p = 0; p < 16; p++)
                alpha[p] = (byte)levels[(int)(bits >> 3 * p & 7)];
            return alpha;
        }
    }
}
