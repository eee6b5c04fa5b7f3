using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RE5Arsenal.Re5
{
    /// <summary>Writes 8-bit RGBA pictures as PNG files</summary>
    public static class Png
    {
        /// <summary>A PNG file of the picture: colour type 6 (RGBA, 8 bits a channel), every row unfiltered, one zlib stream in one IDAT chunk</summary>
        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            if (width <= 0 || height <= 0 || rgba.Length < width * height * 4)
                throw new ArgumentException($"A {width}x{height} picture needs {width * height * 4} bytes, not {rgba.Length}");
            var file = new MemoryStream();
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });

            var header = new byte[13];
            Big(header, 0, width);
            Big(header, 4, height);
            header[8] = 8;    // bits per channel
            header[9] = 6;    // RGBA; compression, filter and interlace stay 0
            Chunk(file, "IHDR", header);

            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++)
                {
                    // Each row starts with its filter type, 0: the bytes as they are.
                    zlib.WriteByte(0);
                    zlib.Write(rgba, y * width * 4, width * 4);
                }
            Chunk(file, "IDAT", packed.ToArray());
            Chunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        /// <summary>A chunk: its length, its type, its data, then the CRC of type and data, numbers big-endian</summary>
        static void Chunk(Stream file, string type, byte[] data)
        {
            var head = new byte[8];
            Big(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            file.Write(head);
            file.Write(data);
            var crc = new byte[4];
            // The CRC runs over the type, then carries on over the data.
            Big(crc, 0, (int)Crc(data, 0, data.Length, Crc(head, 4, 4, 0)));
            file.Write(crc);
        }

        static void Big(byte[] to, int at, int value)
        {
            to[at] = (byte)(value >> 24);
            to[at + 1] = (byte)(value >> 16);
            to[at + 2] = (byte)(value >> 8);
            to[at + 3] = (byte)value;
        }

        /// <summary>The CRC-32 of PNG (and zip): reflected polynomial 0xEDB88320, carried on from an earlier run's result, 0 to start</summary>
        static uint Crc(byte[] data, int at, int count, uint before)
        {
            uint c = ~before;
            for (int i = at; i < at + count; i++)
            {
                c ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }
    }
}
