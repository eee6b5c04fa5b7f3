/*
 * Renders a model in orthographic view along its Y axis into an RGBA icon. The icon is sized in
 * 96-pixel cells plus a 2-pixel border, with a working buffer three times larger on each axis.
 * Screen x and y come from negated X and Z, scaled to fit within a margin and centred. Depth
 * testing keeps the largest Y. Each covered subsample is shaded with a fixed light and a
 * nearest-neighbour texture lookup. Each icon pixel then averages its covered subsamples, and
 * alpha records how many were covered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RE5Arsenal.Re5;

/// <summary>Renders a model to an icon; each pixel tests coverage at 3×3
/// subsamples.</summary>
public static class Icon
{
    public const int PixelsPerCell = 96;
    public const int Padding = 2;
    const int Super = 3;
    const double Margin = 5;
    const double Ambient = 0.55, Diffuse = 0.75, Gain = 1.5;

    static List<double> Laid(List<double> xyz)
    {
        var r = new List<double>(xyz);
        // Rotates about the Y axis, (x, y, z) becomes (z, y, -x), and is used for normals as well
        // as positions.
        for (int i = 0; i + 2 < xyz.Count; i += 3) { r[i] = xyz[i + 2]; r[i + 2] = -xyz[i]; }
        return r;
    }

    public static Tex Render(Mod mod, IReadOnlyList<Tex> textures, int cellsWide, int cellsHigh, bool laid = false)
    {
        // Example: 2 × 1 cells gives a 196 × 100 icon and a 588 × 300 working buffer.
        int w = cellsWide * PixelsPerCell + 2 * Padding;
        int h = cellsHigh * PixelsPerCell + 2 * Padding;
        int W = w * Super, H = h * Super;
        var pos = laid ? Laid(mod.Positions) : mod.Positions;
        var nrm = laid ? Laid(mod.Normals) : mod.Normals;
        var uv = mod.Uvs;
        double x0 = double.MaxValue, x1 = double.MinValue, z0 = double.MaxValue, z1 = double.MinValue;
        for (int v = 0; v < mod.VertexCount; v++)
        {
            x0 = Math.Min(x0, -pos[3 * v]); x1 = Math.Max(x1, -pos[3 * v]);
            z0 = Math.Min(z0, -pos[3 * v + 2]); z1 = Math.Max(z1, -pos[3 * v + 2]);
        }
        // A single scale for both axes keeps proportions; the tighter axis decides it, leaving 15
        // subsamples of margin on each side.
        double scale = Math.Min((W - 2 * Margin * Super) / (x1 - x0), (H - 2 * Margin * Super) / (z1 - z0));
        double midX = (x0 + x1) / 2, midZ = (z0 + z1) / 2;
        double lx = 0.30, ly = 0.75, lz = -0.60;
        double ln = Math.Sqrt(lx * lx + ly * ly + lz * lz);
        lx /= ln; ly /= ln; lz /= ln;
        var depth = new double[W * H];
        // NegativeInfinity marks a subsample as uncovered; the resolve pass depends on this.
        Array.Fill(depth, double.NegativeInfinity);
        var color = new byte[W * H * 3];
        var sx = new double[3]; var sy = new double[3];
        foreach (Part part in mod.Parts)
        {
            // Textures must be supplied in the same order as Parts.
            Tex tex = textures[mod.Parts.IndexOf(part)];
            for (int t = 0; t < part.Triangles.Count; t += 3)
            {
                int a = part.Triangles[t], b = part.Triangles[t + 1], c = part.Triangles[t + 2];
                for (int k = 0; k < 3; k++)
                {
                    int v = part.Triangles[t + k];
                    sx[k] = W / 2.0 + (-pos[3 * v] - midX) * scale;
                    // Screen y decreases as -Z grows, so larger -Z is drawn higher.
                    sy[k] = H / 2.0 - (-pos[3 * v + 2] - midZ) * scale;
                }
                double area = (sx[1] - sx[0]) * (sy[2] - sy[0]) - (sx[2] - sx[0]) * (sy[1] - sy[0]);
                // Degenerate triangles are skipped; the area also divides the weights, and its
                // sign makes inside weights positive for either winding.
                if (Math.Abs(area) < 1e-9) continue;
                int minX = Math.Max(0, (int)Math.Floor(Math.Min(sx[0], Math.Min(sx[1], sx[2]))));
                int maxX = Math.Min(W - 1, (int)Math.Ceiling(Math.Max(sx[0], Math.Max(sx[1], sx[2]))));
                int minY = Math.Max(0, (int)Math.Floor(Math.Min(sy[0], Math.Min(sy[1], sy[2]))));
                int maxY = Math.Min(H - 1, (int)Math.Ceiling(Math.Max(sy[0], Math.Max(sy[1], sy[2]))));
                for (int yy = minY; yy <= maxY; yy++)
                    for (int xx = minX; xx <= maxX; xx++)
                    {
                        double px = xx + 0.5, py = yy + 0.5;
                        // Sampled at the pixel centre; wa, wb and wc weight vertices a, b and c.
                        double wa = ((sx[1] - px) * (sy[2] - py) - (sx[2] - px) * (sy[1] - py)) / area;
                        double wb = ((sx[2] - px) * (sy[0] - py) - (sx[0] - px) * (sy[2] - py)) / area;
                        double wc = 1 - wa - wb;
                        if (wa < 0 || wb < 0 || wc < 0) continue;
                        double z = wa * pos[3 * a + 1] + wb * pos[3 * b + 1] + wc * pos[3 * c + 1];
                        int di = yy * W + xx;
                        // The larger Y is nearer; on a tie the earlier triangle stays.
                        if (z <= depth[di]) continue;
                        depth[di] = z;
                        double nx = wa * nrm[3 * a] + wb * nrm[3 * b] + wc * nrm[3 * c];
                        double ny = wa * nrm[3 * a + 1] + wb * nrm[3 * b + 1] + wc * nrm[3 * c + 1];
                        double nz = wa * nrm[3 * a + 2] + wb * nrm[3 * b + 2] + wc * nrm[3 * c + 2];
                        double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                        // A surface facing the light gets (0.55 + 0.75) × 1.5 = 1.95, so bright
                        // texels clamp at 255 below.
                        double shade = Ambient + Diffuse * Math.Max(0, nl > 0 ? (nx * lx + ny * ly + nz * lz) / nl : 0);
                        shade *= Gain;
                        double u = wa * uv[2 * a] + wb * uv[2 * b] + wc * uv[2 * c];
                        double vv = 1 - (wa * uv[2 * a + 1] + wb * uv[2 * b + 1] + wc * uv[2 * c + 1]);
                        // The fractional part wraps UVs, so u = 1.25 samples at 0.25 of the width.
                        int tx = Math.Min(tex.Width - 1, (int)((u - Math.Floor(u)) * tex.Width));
                        int ty = Math.Min(tex.Height - 1, (int)((vv - Math.Floor(vv)) * tex.Height));
                        int ti = (ty * tex.Width + tx) * 4;
                        int ci = di * 3;
                        for (int ch = 0; ch < 3; ch++)
                            color[ci + ch] = (byte)Math.Min(255, tex.Rgba[ti + ch] * shade);
                    }
            }
        }
        var outTex = new Tex { Width = w, Height = h, Rgba = new byte[w * h * 4] };
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int covered = 0, r = 0, g = 0, bl = 0;
                for (int dy = 0; dy < Super; dy++)
                    for (int dx = 0; dx < Super; dx++)
                    {
                        int di = (y * Super + dy) * W + x * Super + dx;
                        if (double.IsNegativeInfinity(depth[di])) continue;
                        covered++;
                        r += color[3 * di]; g += color[3 * di + 1]; bl += color[3 * di + 2];
                    }
                // Pixels with no covered subsample stay fully transparent black.
                if (covered == 0) continue;
                int o = (y * w + x) * 4;
                outTex.Rgba[o] = (byte)(r / covered);
                outTex.Rgba[o + 1] = (byte)(g / covered);
                outTex.Rgba[o + 2] = (byte)(bl / covered);
                // Example: 6 of 9 subsamples covered gives alpha 170 and the mean colour of those
                // 6.
                outTex.Rgba[o + 3] = (byte)(255 * covered / (Super * Super));
            }
        return outTex;
    }
}
