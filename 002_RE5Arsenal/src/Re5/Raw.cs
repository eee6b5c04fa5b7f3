using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RE5Arsenal.Re5
{
    /// <summary>A model entry (type 1486968918) as the file holds it: its skeleton, and each textured mesh's vertices in RE5's units and axes with their triangles<br/>
    /// The header: "MOD\0", version (u16), bone, mesh and material counts (u16 each), then u32s: vertex, index and edge counts, the two buffer sizes, the texture count (at 32), and the offsets of the bones (36), the groups (40), the texture names (44), the meshes (48), the vertices (52), the second buffer (56) and the indices (60)</summary>
    public sealed class Raw
    {
        /// <summary>Each bone's role, the number the animations know it by</summary>
        public int[] BoneAnim;

        /// <summary>Each bone's parent, 255 for a root</summary>
        public int[] BoneParent;

        /// <summary>Each bone's x, y, z from its parent</summary>
        public double[] BoneOffset;

        public readonly List<Mesh> Meshes = new List<Mesh>();

        public sealed class Mesh
        {
            /// <summary>The archive name of the mesh's base-map texture</summary>
            public string Texture;

            /// <summary>The part group the mesh belongs to, what Mod keeps or leaves out</summary>
            public int Group;

            public Vertex[] Vertices;

            /// <summary>Vertex indices in threes</summary>
            public readonly List<int> Triangles = new List<int>();
        }

        public struct Vertex
        {
            public double X, Y, Z, NX, NY, NZ, U, V;

            /// <summary>Bone indices of the model, with the matching weights</summary>
            public int[] Bones;
            public double[] Weights;
        }

        const int BoneSize = 24, MaterialSize = 128, MeshSize = 48, NameSize = 64, VertexSize = 32;

        /// <summary>Reads a model entry<br/>
        /// Bones are 24-byte records (role, parent, mirror, palette as bytes; furthest vertex and length as floats; x, y, z), then a 64-byte local and a 64-byte inverse matrix per bone, the 256-byte role map, and the palettes: a u32 count, then 36-byte records (a u32 count and 32 bone indices) that turn a vertex's bone bytes into the model's bones<br/>
        /// The materials follow the texture names; a material is 128 bytes, its base map's texture number (1 on, 0 for none) a u32 at 16<br/>
        /// A mesh is 48 bytes: its vertex count (u16 at 2), group (u8 at 4), material (u16 at 6), vertex stride (u8 at 10), first vertex (12) and byte offset in the vertex buffer (16), first index (24), index count (28), base vertex (32), palette (u8 at 36); its indices are a u16 triangle strip that 0xFFFF restarts<br/>
        /// A vertex is 32 bytes: position (3 floats), four bone bytes, four weight bytes (of 255), normal and tangent (4 bytes each, 127.5 meaning 0), u and v (half floats)</summary>
        public static Raw Read(byte[] data)
        {
            if (data.Length < 64 || data[0] != 'M' || data[1] != 'O' || data[2] != 'D' || data[3] != 0)
                throw new InvalidDataException("Not an RE5 model");
            int bones = U16(data, 6), meshes = U16(data, 8), materials = U16(data, 10);
            int textures = I32(data, 32), boneAt = I32(data, 36), nameAt = I32(data, 44), meshAt = I32(data, 48);
            int vertexAt = I32(data, 52), indexAt = I32(data, 60);

            var raw = new Raw { BoneAnim = new int[bones], BoneParent = new int[bones], BoneOffset = new double[3 * bones] };
            var palettes = new List<int[]>();
            if (bones > 0)
            {
                for (int b = 0; b < bones; b++)
                {
                    int at = boneAt + BoneSize * b;
                    raw.BoneAnim[b] = data[at];
                    raw.BoneParent[b] = data[at + 1];
                    for (int k = 0; k < 3; k++)
                        raw.BoneOffset[3 * b + k] = BitConverter.ToSingle(data, at + 12 + 4 * k);
                }
                int paletteAt = boneAt + (BoneSize + 128) * bones + 256;
                for (int p = 0, count = I32(data, paletteAt); p < count; p++)
                {
                    int at = paletteAt + 4 + 36 * p;
                    var palette = new int[Math.Min(32, I32(data, at))];
                    for (int k = 0; k < palette.Length; k++)
                        palette[k] = data[at + 4 + k];
                    palettes.Add(palette);
                }
            }

            var names = new string[textures];
            for (int t = 0; t < textures; t++)
            {
                int at = nameAt + NameSize * t, end = Array.IndexOf(data, (byte)0, at, NameSize);
                names[t] = Encoding.ASCII.GetString(data, at, (end < 0 ? at + NameSize : end) - at);
            }
            int materialAt = nameAt + NameSize * textures;

            for (int m = 0; m < meshes; m++)
            {
                int at = meshAt + MeshSize * m;
                int material = U16(data, at + 6);
                int texture = material < materials ? I32(data, materialAt + MaterialSize * material + 16) : 0;
                // A mesh with no base map (a shadow or an outline) is not drawn.
                if (texture < 1 || texture > textures)
                    continue;
                int stride = data[at + 10];
                if (stride != VertexSize)
                    throw new InvalidDataException($"Vertices of {stride} bytes are not read");
                int palette = data[at + 36];
                var mesh = new Mesh { Texture = names[texture - 1], Group = data[at + 4], Vertices = new Vertex[U16(data, at + 2)] };
                int first = vertexAt + I32(data, at + 16) + VertexSize * I32(data, at + 12);
                for (int v = 0; v < mesh.Vertices.Length; v++)
                {
                    int o = first + VertexSize * v;
                    var vertex = new Vertex
                    {
                        X = BitConverter.ToSingle(data, o),
                        Y = BitConverter.ToSingle(data, o + 4),
                        Z = BitConverter.ToSingle(data, o + 8),
                        NX = data[o + 20] / 127.5 - 1,
                        NY = data[o + 21] / 127.5 - 1,
                        NZ = data[o + 22] / 127.5 - 1,
                        U = (double)BitConverter.ToHalf(data, o + 28),
                        V = (double)BitConverter.ToHalf(data, o + 30),
                        Bones = new int[4],
                        Weights = new double[4],
                    };
                    for (int k = 0; k < 4; k++)
                    {
                        int bone = data[o + 12 + k];
                        vertex.Bones[k] = palette < palettes.Count && bone < palettes[palette].Length ? palettes[palette][bone] : bone;
                        // A bone past the skeleton (in a model with none) is held at weight 0.
                        vertex.Weights[k] = vertex.Bones[k] < bones ? data[o + 16 + k] / 255.0 : 0;
                        if (vertex.Bones[k] >= bones)
                            vertex.Bones[k] = 0;
                    }
                    mesh.Vertices[v] = vertex;
                }

                // The strip: each index with the two before it makes a triangle, every second one turned round so all face the same way.
                // A triangle with a repeated corner only joins strips; 0xFFFF starts a new strip.
                int start = I32(data, at + 24), count = I32(data, at + 28), baseVertex = I32(data, at + 32);
                for (int i = 0, run = 0; i < count; i++)
                {
                    int c = U16(data, indexAt + 2 * (start + i));
                    if (c == 0xFFFF)
                    {
                        run = 0;
                        continue;
                    }
                    if (++run < 3)
                        continue;
                    int a = U16(data, indexAt + 2 * (start + i - 2)) - baseVertex, b = U16(data, indexAt + 2 * (start + i - 1)) - baseVertex;
                    c -= baseVertex;
                    if (a == b || b == c || a == c)
                        continue;
                    if (a < 0 || b < 0 || c < 0 || a >= mesh.Vertices.Length || b >= mesh.Vertices.Length || c >= mesh.Vertices.Length)
                        throw new InvalidDataException("Triangle past its mesh's vertices");
                    if (run % 2 == 0)
                        (a, b) = (b, a);
                    mesh.Triangles.AddRange(new[] { a, b, c });
                }
                raw.Meshes.Add(mesh);
            }
            return raw;
        }

        static int U16(byte[] d, int o) => BitConverter.ToUInt16(d, o);
        static int I32(byte[] d, int o) => BitConverter.ToInt32(d, o);
    }
}
