using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RE5Arsenal.Re5
{
    /// <summary>One texture's triangles of a model</summary>
    public sealed class Part
    {
        /// <summary>The archive name of the texture</summary>
        public string Texture;

        /// <summary>Vertex indices in threes</summary>
        public readonly List<int> Triangles = new List<int>();
    }

    /// <summary>A gun's or a box's model, read from its model entry (type 1486968918) and set in the written models' space: metres, x across, y along the barrel, up at -z</summary>
    public sealed class Mod
    {
        /// <summary>x, y, z per vertex</summary>
        public readonly List<double> Positions = new List<double>();

        /// <summary>x, y, z per vertex</summary>
        public readonly List<double> Normals = new List<double>();

        /// <summary>u, v per vertex, v counted up from the picture's bottom</summary>
        public readonly List<double> Uvs = new List<double>();

        public int VertexCount;

        /// <summary>One part per texture, in the order the meshes first use them</summary>
        public readonly List<Part> Parts = new List<Part>();

        /// <summary>Reads a model, keeping the parts asked for and reshaping it<br/>
        /// bow: the groups of its Parts are moved its Draw back along x, from where the file holds them to the braced string<br/>
        /// removed: the triangles of the meshes whose texture is named with its Part, lying wholly lower than its Below (its Instead and Until are not read)<br/>
        /// kept: only the meshes of these groups (all when null); dropped: none of the meshes of these groups<br/>
        /// sight: the glass between its Back and Front along y, within HalfWide of its Across along x and within HalfHigh of its Height up, is left out so the sight can be seen through<br/>
        /// tanks: the model is set on the middle of its box, as the tanks are worn apart from the gun</summary>
        public static Mod Load(byte[] data, (string, int[], double)? bow, (string, string, double, string, double)? removed, int[] kept,
            (string, double, double, double, double, double, double)? sight, int[] dropped, bool tanks)
        {
            var raw = Raw.Read(data);
            var mod = new Mod();
            foreach (var mesh in raw.Meshes)
            {
                if (kept != null && !kept.Contains(mesh.Group) || dropped != null && dropped.Contains(mesh.Group))
                    continue;
                // RE5 counts in centimetres with y up and z forward; the written models count in metres with up at -z and forward at y.
                double shift = bow != null && bow.Value.Item2.Contains(mesh.Group) ? bow.Value.Item3 : 0;
                int first = mod.VertexCount;
                foreach (var v in mesh.Vertices)
                {
                    mod.Positions.AddRange(new[] { v.X * 0.01 - shift, v.Z * 0.01, -v.Y * 0.01 });
                    mod.Normals.AddRange(new[] { v.NX, v.NZ, -v.NY });
                    mod.Uvs.AddRange(new[] { v.U, 1 - v.V });
                }
                mod.VertexCount += mesh.Vertices.Length;

                var part = mod.Parts.FirstOrDefault(p => p.Texture == mesh.Texture);
                if (part == null)
                    mod.Parts.Add(part = new Part { Texture = mesh.Texture });
                bool cut = removed != null && mesh.Texture.IndexOf(removed.Value.Item2, StringComparison.OrdinalIgnoreCase) >= 0;
                for (int t = 0; t < mesh.Triangles.Count; t += 3)
                {
                    var corners = new[] { first + mesh.Triangles[t], first + mesh.Triangles[t + 1], first + mesh.Triangles[t + 2] };
                    if (cut && corners.All(c => -mod.Positions[3 * c + 2] < removed.Value.Item3))
                        continue;
                    if (sight is var (_, back, front, across, height, halfWide, halfHigh) && corners.All(c =>
                            Math.Abs(mod.Positions[3 * c] - across) <= halfWide && Math.Abs(-mod.Positions[3 * c + 2] - height) <= halfHigh
                            && mod.Positions[3 * c + 1] >= back && mod.Positions[3 * c + 1] <= front))
                        continue;
                    part.Triangles.AddRange(corners);
                }
            }
            // A texture whose every triangle was left out is not listed.
            mod.Parts.RemoveAll(p => p.Triangles.Count == 0);
            if (mod.Parts.Count == 0)
                throw new InvalidDataException("The model has nothing left to draw");

            if (tanks)
            {
                var (low, high) = mod.Box();
                for (int i = 0; i < mod.Positions.Count; i++)
                    mod.Positions[i] -= (low[i % 3] + high[i % 3]) / 2;
            }
            return mod;
        }

        /// <summary>Keeps another model's bounding box: two vertices no triangle uses are added at its corners, so a model with parts split off still fits where the whole one did</summary>
        public void KeepBox(Mod other)
        {
            var (low, high) = other.Box();
            foreach (var corner in new[] { low, high })
            {
                Positions.AddRange(corner);
                Normals.AddRange(new double[3]);
                Uvs.AddRange(new double[2]);
            }
            VertexCount += 2;
        }

        /// <summary>The lowest and highest x, y and z of the vertices</summary>
        (double[] Low, double[] High) Box()
        {
            var low = new[] { double.MaxValue, double.MaxValue, double.MaxValue };
            var high = new[] { double.MinValue, double.MinValue, double.MinValue };
            for (int i = 0; i < Positions.Count; i++)
            {
                low[i % 3] = Math.Min(low[i % 3], Positions[i]);
                high[i % 3] = Math.Max(high[i % 3], Positions[i]);
            }
            return (low, high);
        }
    }
}
