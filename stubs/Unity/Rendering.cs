// Stand-in for UnityEngine rendering types: meshes, materials, shaders, textures (PNG decoding is
// real), renderers, lights and cameras keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public struct BoneWeight
    {
        public float weight0 { get; set; } public float weight1 { get; set; } public float weight2 { get; set; } public float weight3 { get; set; }
        public int boneIndex0 { get; set; } public int boneIndex1 { get; set; } public int boneIndex2 { get; set; } public int boneIndex3 { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_Submeshes = new List<int[]> { new int[0] };
        public Mesh() { }
        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true in this stub, unlike Unity, where a mesh stops being readable after
        /// UploadMeshData(true); UploadMeshData below ignores its argument and keeps the CPU-side
        /// data.
        /// </summary>
        public bool isReadable => true;
        public IndexFormat indexFormat { get; set; }
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public int vertexCount => m_Vertices.Length;
        public int subMeshCount { get => m_Submeshes.Count; set { while (m_Submeshes.Count < value) m_Submeshes.Add(new int[0]); if (value < m_Submeshes.Count) m_Submeshes.RemoveRange(value, m_Submeshes.Count - value); } }
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
        public Color32[] colors32 { get => m_Colors.Select(c => (Color32)c).ToArray(); set => m_Colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
        public int[] triangles
        {
            get => m_Submeshes.SelectMany(s => s).ToArray();
            // Indices are stored without checking them against vertexCount, unlike Unity, which
            // reports an error and rejects triangles that reference missing vertices.
            set { m_Submeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; if (value != null && value.Length > 0) RecalculateBounds(); }
        }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetVertices(Vector3[] v) => vertices = v;
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetNormals(Vector3[] v) => normals = v;
        public void GetNormals(List<Vector3> v) { v.Clear(); v.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> v) => tangents = v.ToArray();
        public void SetColors(List<Color> v) => colors = v.ToArray();
        public void SetColors(Color[] v) => colors = v;
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); }
        public void SetUVs(int channel, Vector2[] uvs) { if (channel == 0) uv = uvs; else if (channel == 1) uv2 = uvs; }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(channel == 0 ? m_UV : m_UV2); }
        public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);
        /// <summary>
        /// A submesh index past subMeshCount grows the submesh list here, unlike Unity, which
        /// reports the index as out of bounds and sets nothing.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_Submeshes[submesh] = (int[])tris.Clone(); if (calculateBounds) RecalculateBounds(); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh, true);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) => SetTriangles(tris.ToArray(), submesh, calculateBounds);
        public int[] GetTriangles(int submesh) => (int[])m_Submeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        /// <summary>
        /// The topology argument is ignored and indices are kept as a plain index list, unlike
        /// Unity, which records the topology for each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetTriangles(indices, submesh, calculateBounds);
        public uint GetIndexCount(int submesh) => (uint)m_Submeshes[submesh].Length;
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout) { m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_Colors = new Color[0]; m_Submeshes = new List<int[]> { new int[0] }; bounds = default; boneWeights = new BoneWeight[0]; }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            var b = new Bounds(); b.SetMinMax(mn, mx); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var tris in m_Submeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    var f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
        /// <summary>
        /// Every tangent is set to (1,0,0,1), unlike Unity, which derives tangents from the mesh's
        /// normals and first UV channel.
        /// </summary>
        public void RecalculateTangents() { m_Tangents = new Vector4[m_Vertices.Length]; for (int i = 0; i < m_Tangents.Length; i++) m_Tangents[i] = new Vector4(1, 0, 0, 1); }
        public void Optimize() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        internal override Object CloneSelf()
        {
            var c = (Mesh)base.CloneSelf();
            c.m_Vertices = (Vector3[])m_Vertices.Clone(); c.m_Normals = (Vector3[])m_Normals.Clone(); c.m_Tangents = (Vector4[])m_Tangents.Clone();
            c.m_UV = (Vector2[])m_UV.Clone(); c.m_UV2 = (Vector2[])m_UV2.Clone(); c.m_Colors = (Color[])m_Colors.Clone();
            c.m_Submeshes = m_Submeshes.Select(s => (int[])s.Clone()).ToList();
            return c;
        }
        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            switch (type)
            {
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    {
                        float h = type == PrimitiveType.Plane ? 5f : 0.5f;
                        m.vertices = type == PrimitiveType.Plane
                            ? new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h) }
                            : new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(-h, h, 0), new Vector3(h, h, 0) };
                        m.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                        m.triangles = type == PrimitiveType.Plane ? new[] { 0, 2, 1, 2, 3, 1 } : new[] { 0, 3, 1, 3, 0, 2 };
                        break;
                    }
                // Sphere, capsule, cylinder and cube all become one 8-vertex box here, 2 units
                // tall for capsule and cylinder, unlike Unity's built-in primitives, which have
                // their own shapes and many more vertices.
                default:
                    {
                        float h = 0.5f, y = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? 1f : 0.5f;
                        var v = new List<Vector3>();
                        for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) != 0 ? h : -h, (i & 2) != 0 ? y : -y, (i & 4) != 0 ? h : -h));
                        m.vertices = v.ToArray();
                        m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                        break;
                    }
            }
            m.RecalculateNormals(); m.RecalculateBounds();
            return m;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        Shader(string n) { name = n; }
        /// <summary>Finds a shader by name; the stand-in knows every name (as if the game shipped it).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // Any non-empty name gets a shader, created on first request and reused afterwards,
            // unlike Unity, which returns null for a shader it does not have.
            lock (s_Shaders) { if (!s_Shaders.TryGetValue(name, out var s) || !IsAlive(s)) s_Shaders[name] = s = new Shader(name); return s; }
        }
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
        internal static string IdToName(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(kv => kv.Value == id).Key; }
        public bool isSupported => true;
        /// <summary>
        /// Fixed at 2000 in this stub, unlike Unity, which reports the queue declared by the
        /// shader.
        /// </summary>
        public int renderQueue => 2000;
        /// <summary>
        /// The SetGlobal calls discard their values, unlike Unity, where shaders and the GetGlobal
        /// calls can read them back.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
        public static void SetGlobalTexture(string name, Texture value) { }
    }

    public class Material : Object
    {
        internal Dictionary<string, object> __props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; AddDefaults(); }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader; name = source.name; renderQueue = source.renderQueue; enableInstancing = source.enableInstancing;
            __props = new Dictionary<string, object>(source.__props); m_Keywords = new HashSet<string>(source.m_Keywords);
        }
        void AddDefaults()
        {
            // The properties a lit/unlit shader has; HasProperty answers from this list plus what was set.
            foreach (var p in new[] { "_Color", "_BaseColor", "_UnlitColor", "_EmissiveColor", "_EmissionColor" }) __props[p] = Color.white;
            if (__props.ContainsKey("_EmissiveColor")) __props["_EmissiveColor"] = Color.black;
            __props["_EmissionColor"] = Color.black;
            foreach (var p in new[] { "_MainTex", "_BaseColorMap", "_UnlitColorMap", "_BaseMap", "_EmissiveColorMap" }) __props[p] = null;
            foreach (var p in new[] { "_Cutoff", "_AlphaCutoff", "_Smoothness", "_Metallic", "_SurfaceType", "_BlendMode", "_AlphaCutoffEnable", "_CullMode", "_DoubleSidedEnable", "_ZWrite", "_SrcBlend", "_DstBlend", "_AlphaSrcBlend", "_AlphaDstBlend", "_ZTestTransparent", "_TransparentZWrite", "_EmissiveExposureWeight", "_EmissiveIntensity", "_UseEmissiveIntensity" }) __props[p] = 0f;
        }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        /// <summary>
        /// Always 1 here, unlike Unity, which reports the number of passes in the material's
        /// shader.
        /// </summary>
        public int passCount => 1;
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set { m_Keywords.Clear(); foreach (var k in value ?? new string[0]) m_Keywords.Add(k); } }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public bool HasProperty(string n) => __props.ContainsKey(n);
        public bool HasProperty(int id) => HasProperty(Shader.IdToName(id) ?? "");
        public bool HasFloat(string n) => __props.TryGetValue(n, out var v) && v is float;
        public bool HasColor(string n) => __props.TryGetValue(n, out var v) && v is Color;
        public bool HasTexture(string n) => __props.ContainsKey(n) && (__props[n] == null || __props[n] is Texture);
        public bool HasInt(string n) => HasFloat(n);
        public bool HasVector(string n) => __props.TryGetValue(n, out var v) && (v is Vector4 || v is Color);
        T Get<T>(string n, T d) => __props.TryGetValue(n, out var v) && v is T t ? t : d;
        public void SetColor(string n, Color v) => __props[n] = v;
        public void SetColor(int id, Color v) => SetColor(Shader.IdToName(id) ?? id.ToString(), v);
        public Color GetColor(string n) => __props.TryGetValue(n, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : default : default;
        public Color GetColor(int id) => GetColor(Shader.IdToName(id) ?? id.ToString());
        public void SetFloat(string n, float v) => __props[n] = v;
        public void SetFloat(int id, float v) => SetFloat(Shader.IdToName(id) ?? id.ToString(), v);
        public float GetFloat(string n) => Get(n, 0f);
        public float GetFloat(int id) => GetFloat(Shader.IdToName(id) ?? id.ToString());
        public void SetInt(string n, int v) => __props[n] = (float)v;
        public void SetInt(int id, int v) => SetInt(Shader.IdToName(id) ?? id.ToString(), v);
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetInteger(string n, int v) => SetInt(n, v);
        public int GetInteger(string n) => GetInt(n);
        public void SetVector(string n, Vector4 v) => __props[n] = v;
        public void SetVector(int id, Vector4 v) => SetVector(Shader.IdToName(id) ?? id.ToString(), v);
        public Vector4 GetVector(string n) => __props.TryGetValue(n, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public void SetTexture(string n, Texture v) => __props[n] = v;
        public void SetTexture(int id, Texture v) => SetTexture(Shader.IdToName(id) ?? id.ToString(), v);
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public Texture GetTexture(int id) => GetTexture(Shader.IdToName(id) ?? id.ToString());
        public void SetTextureOffset(string n, Vector2 v) => __props[n + "_ST.offset"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string n, Vector2 v) => __props[n + "_ST.scale"] = v;
        public Vector2 GetTextureScale(string n) => Get(n + "_ST.scale", Vector2.one);
        public void SetFloatArray(string n, float[] v) => __props[n] = v;
        public void SetBuffer(string n, object buffer) { }
        public void EnableKeyword(string k) => m_Keywords.Add(k);
        public void DisableKeyword(string k) => m_Keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => m_Keywords.Contains(k);
        public void SetOverrideTag(string tag, string val) => __props["tag:" + tag] = val;
        /// <summary>
        /// searchFallbacks is ignored and only tags set through SetOverrideTag are found, unlike
        /// Unity, which also reads the tags declared by the shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => Get<string>("tag:" + tag, defaultValue);
        public void SetShaderPassEnabled(string passName, bool enabled) => __props["pass:" + passName] = enabled;
        public bool GetShaderPassEnabled(string passName) => Get("pass:" + passName, true);
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.__props) __props[kv.Key] = kv.Value; }
        public string[] GetTexturePropertyNames() => __props.Where(kv => kv.Value == null || kv.Value is Texture).Select(kv => kv.Key).ToArray();
        internal override Object CloneSelf() { var c = (Material)base.CloneSelf(); c.__props = new Dictionary<string, object>(__props); return c; }
    }
    [Flags] public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, BC7 = 25, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9, RFloat = 14 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        /// <summary>
        /// U and V share the single wrapMode value, so setting one changes both, unlike Unity,
        /// which keeps them separate.
        /// </summary>
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public int mipmapCount { get; protected set; } = 1;
        /// <summary>
        /// Always true in this stub, unlike Unity, where textures can be non-readable; Apply
        /// ignores makeNoLongerReadable.
        /// </summary>
        public bool isReadable => true;
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0, height > 0 ? 1f / height : 0);
        /// <summary>
        /// Always IntPtr.Zero here, unlike Unity, which returns the graphics API's texture handle.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }
        public bool alphaIsTransparency { get; set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat; mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            m_Pixels = new Color32[Math.Max(0, width * height)];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 255, 255, 255);
        }
        /// <summary>
        /// Each access builds a new 4x4 texture, unlike Unity, which returns one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4, TextureFormat.RGBA32, false);
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4, TextureFormat.RGBA32, false); t.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 255), 16).ToArray()); return t; } }
        public static Texture2D grayTexture { get { var t = new Texture2D(4, 4, TextureFormat.RGBA32, false); t.SetPixels32(Enumerable.Repeat(new Color32(128, 128, 128, 255), 16).ToArray()); return t; } }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Math.Max(0, Math.Min(width - 1, x)); y = Math.Max(0, Math.Min(height - 1, y)); }
            return y * width + x;
        }
        public void SetPixel(int x, int y, Color color) { if (width > 0 && height > 0) m_Pixels[Index(x, y)] = color; }
        /// <summary>
        /// The mipLevel argument is ignored and level 0 is written, unlike Unity, which addresses
        /// the given mip level.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);
        public Color GetPixel(int x, int y) => width > 0 && height > 0 ? (Color)m_Pixels[Index(x, y)] : Color.clear;
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public Color GetPixelBilinear(float u, float v)
        {
            if (width == 0 || height == 0) return Color.clear;
            float x = u * width - 0.5f, y = v * height - 0.5f; int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y); float fx = x - x0, fy = y - y0;
            var a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx); var b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }
        public Color[] GetPixels() => m_Pixels.Select(c => (Color)c).ToArray();
        public Color[] GetPixels(int miplevel) => GetPixels();
        /// <summary>
        /// Coordinates outside the texture wrap or clamp through Index, unlike Unity, which reports
        /// an out-of-bounds rectangle.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        /// <summary>
        /// The array must match width*height exactly here, unlike Unity, which accepts a longer
        /// array.
        /// </summary>
        public void SetPixels(Color[] colors) { if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height"); for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels32(Color32[] colors) { if (colors.Length != m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height"); m_Pixels = (Color32[])colors.Clone(); }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        /// <summary>
        /// mipLevel is ignored and the data always fills level 0.
        /// </summary>
        public void SetPixelData(byte[] data, int mipLevel, int sourceDataStartIndex = 0) => LoadRawTextureData(data.Skip(sourceDataStartIndex).ToArray());
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;
            // Data too short for the whole texture fills only the pixels it covers, unlike Unity,
            // which throws when not enough data is provided.
            for (int i = 0; i < m_Pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int o = i * bpp;
                m_Pixels[i] = bpp switch
                {
                    1 => format == TextureFormat.Alpha8 ? new Color32(255, 255, 255, data[o]) : new Color32(data[o], 0, 0, 255),
                    3 => new Color32(data[o], data[o + 1], data[o + 2], 255),
                    _ => format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]) : format == TextureFormat.BGRA32 ? new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]) : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3])
                };
            }
        }
        /// <summary>
        /// Always 4 bytes per pixel in r,g,b,a order whatever the format, unlike Unity, which
        /// returns bytes in the texture's own format.
        /// </summary>
        public byte[] GetRawTextureData() { var b = new byte[m_Pixels.Length * 4]; for (int i = 0; i < m_Pixels.Length; i++) { b[i * 4] = m_Pixels[i].r; b[i * 4 + 1] = m_Pixels[i].g; b[i * 4 + 2] = m_Pixels[i].b; b[i * 4 + 3] = m_Pixels[i].a; } return b; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int w, int h) { width = w; height = h; m_Pixels = new Color32[w * h]; return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool mip) { format = f; return Reinitialize(w, h); }
        public bool Resize(int w, int h) => Reinitialize(w, h);
        /// <summary>
        /// The format stays unchanged, unlike Unity, which converts the texture to a compressed
        /// format.
        /// </summary>
        public void Compress(bool highQuality) { }
        /// <summary>
        /// Nothing is copied, unlike Unity, which reads pixels from the active render target into
        /// the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            if (ImageCodec.DecodePng(data, out int w, out int h, out var px) || ImageCodec.JpegSize(data, out w, out h, out px))
            {
                width = w; height = h; m_Pixels = px; format = TextureFormat.RGBA32; return true;
            }
            // Unity shows an 8x8 red "?" texture on bad data and returns false.
            width = 8; height = 8; m_Pixels = Enumerable.Repeat(new Color32(255, 0, 0, 255), 64).ToArray();
            return false;
        }
        public byte[] EncodeToPNG() => ImageCodec.EncodePng(width, height, m_Pixels);
        /// <summary>
        /// The JPG and TGA encoders return PNG bytes in this stub.
        /// </summary>
        public byte[] EncodeToJPG() => EncodeToPNG();
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();
        public byte[] EncodeToTGA() => EncodeToPNG();
        internal override Object CloneSelf() { var c = (Texture2D)base.CloneSelf(); c.m_Pixels = (Color32[])m_Pixels.Clone(); return c; }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data, false);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodeToJPG();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodeToJPG(quality);
    }

    internal static class ImageCodec
    {
        static uint BE(byte[] d, int o) => (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);
        // PNG decoding (non-interlaced, 8/16-bit grey/RGB/RGBA/grey+alpha and 1-8 bit palette); rows are
        // flipped so that y=0 is the bottom row, as in Unity.
        internal static bool DecodePng(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 33 || d[0] != 0x89 || d[1] != 0x50 || d[2] != 0x4E || d[3] != 0x47) return false;
            int pos = 8, bitDepth = 8, colorType = 6, interlace = 0;
            var idat = new MemoryStream(); byte[] palette = null, trns = null;
            try
            {
                while (pos + 8 <= d.Length)
                {
                    int len = (int)BE(d, pos); string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4); int body = pos + 8;
                    if (body + len > d.Length) break;
                    if (type == "IHDR") { w = (int)BE(d, body); h = (int)BE(d, body + 4); bitDepth = d[body + 8]; colorType = d[body + 9]; interlace = d[body + 12]; }
                    else if (type == "PLTE") { palette = new byte[len]; Array.Copy(d, body, palette, 0, len); }
                    else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, body, trns, 0, len); }
                    else if (type == "IDAT") idat.Write(d, body, len);
                    else if (type == "IEND") break;
                    pos = body + len + 4;
                }
                if (w <= 0 || h <= 0 || interlace != 0) return false;
                int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
                if (channels == 0) return false;
                int bitsPP = channels * bitDepth, bpp = Math.Max(1, bitsPP / 8), stride = (w * bitsPP + 7) / 8;
                idat.Position = 0;
                byte[] raw;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress)) using (var o = new MemoryStream()) { z.CopyTo(o); raw = o.ToArray(); }
                if (raw.Length < (stride + 1) * h) return false;
                var cur = new byte[stride]; var prev = new byte[stride];
                px = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    int f = raw[y * (stride + 1)]; Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int v = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                        cur[i] = (byte)(cur[i] + v);
                    }
                    int row = h - 1 - y;
                    for (int x = 0; x < w; x++)
                    {
                        Color32 col;
                        if (colorType == 3 || bitDepth < 8)
                        {
                            int bit = x * bitDepth, sample = (cur[bit / 8] >> (8 - bitDepth - bit % 8)) & ((1 << bitDepth) - 1);
                            if (colorType == 3) { int pi = sample * 3; col = palette != null && pi + 2 < palette.Length ? new Color32(palette[pi], palette[pi + 1], palette[pi + 2], trns != null && sample < trns.Length ? trns[sample] : (byte)255) : new Color32(0, 0, 0, 255); }
                            else { byte g = (byte)(sample * 255 / ((1 << bitDepth) - 1)); col = new Color32(g, g, g, 255); }
                        }
                        else
                        {
                            int step = bitDepth / 8; int o = x * channels * step;
                            byte S(int k) => cur[o + k * step];
                            col = colorType switch { 0 => new Color32(S(0), S(0), S(0), 255), 2 => new Color32(S(0), S(1), S(2), 255), 4 => new Color32(S(0), S(0), S(0), S(1)), _ => new Color32(S(0), S(1), S(2), S(3)) };
                        }
                        px[row * w + x] = col;
                    }
                    (prev, cur) = (cur, prev);
                }
                return true;
            }
            catch { px = null; return false; }
        }
        static int Paeth(int a, int b, int c) { int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c); return pa <= pb && pa <= pc ? a : pb <= pc ? b : c; }
        // JPEG: the size is read from the frame header; the pixels are mid grey (no decoder here).
        internal static bool JpegSize(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int pos = 2;
            while (pos + 9 < d.Length)
            {
                if (d[pos] != 0xFF) { pos++; continue; }
                int marker = d[pos + 1]; int len = d[pos + 2] << 8 | d[pos + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[pos + 5] << 8 | d[pos + 6]; w = d[pos + 7] << 8 | d[pos + 8];
                    px = Enumerable.Repeat(new Color32(128, 128, 128, 255), w * h).ToArray(); return w > 0 && h > 0;
                }
                pos += 2 + len;
            }
            return false;
        }
        internal static byte[] EncodePng(int w, int h, Color32[] px)
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            void Chunk(string type, byte[] data)
            {
                var t = System.Text.Encoding.ASCII.GetBytes(type);
                ms.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
                ms.Write(t); ms.Write(data);
                uint crc = Crc(t.Concat(data).ToArray());
                ms.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
            }
            Chunk("IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 6, 0, 0, 0 });
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--) { raw.WriteByte(0); for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); } }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) { raw.Position = 0; raw.CopyTo(zs); }
            Chunk("IDAT", z.ToArray());
            Chunk("IEND", new byte[0]);
            return ms.ToArray();
        }
        static uint[] s_Crc;
        static uint Crc(byte[] data)
        {
            if (s_Crc == null) { var t = new uint[256]; for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; } s_Crc = t; }
            uint crc = 0xFFFFFFFFu; foreach (var b in data) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8); return crc ^ 0xFFFFFFFFu;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
        public bool IsCreated() => true;
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
        /// pools and reuses temporary render textures.
        /// </summary>
        public static RenderTexture GetTemporary(int w, int h, int depth = 0) => new RenderTexture(w, h, depth);
        public static void ReleaseTemporary(RenderTexture t) { }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }
    public enum SpritePackingMode { Tight = 0, Rectangle = 1 }
    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
        public bool packed => false;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) return null;
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
        public int lineHeight => fontSize;
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        /// <summary>
        /// A fixed list in this stub, unlike Unity, which lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public static string[] GetPathsToOSFonts() => new string[0];
        public bool HasCharacter(char c) => true;
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
        public Texture cookie { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();
        public Camera() { s_All.Add(this); }
        /// <summary>
        /// When no enabled camera is tagged MainCamera, this falls back to any enabled camera,
        /// unlike Unity, which returns null.
        /// </summary>
        public static Camera main { get { s_All.RemoveAll(c => !IsAlive(c)); return s_All.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? s_All.FirstOrDefault(c => c.isActiveAndEnabled); } }
        /// <summary>
        /// Returns the main camera at all times, unlike Unity, where current is the camera being
        /// rendered and null outside rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras { get { s_All.RemoveAll(c => !IsAlive(c)); return s_All.Where(c => c.isActiveAndEnabled).ToArray(); } }
        public static int allCamerasCount => allCameras.Length;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get; set; } = 16f / 9f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Setting pixelRect does nothing here, unlike Unity, which updates rect; the getter also
        /// uses the screen size even when targetTexture is set, while pixelWidth and pixelHeight
        /// use the target's size.
        /// </summary>
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); set { } }
        public int pixelWidth => (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height));
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public void Render() { }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (orthographic) return new Vector3(l.x / (orthographicSize * 2f * aspect) + 0.5f, l.y / (orthographicSize * 2f) + 0.5f, l.z);
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Math.Abs(l.z) < 1e-6f) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(l.x / (l.z * t * aspect) * 0.5f + 0.5f, l.y / (l.z * t) * 0.5f + 0.5f, l.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float t = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var l = orthographic ? new Vector3((v.x - 0.5f) * orthographicSize * 2f * aspect, (v.y - 0.5f) * orthographicSize * 2f, v.z)
                                 : new Vector3((v.x - 0.5f) * 2f * v.z * t * aspect, (v.y - 0.5f) * 2f * v.z * t, v.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Math.Max(1, pixelWidth), s.y / Math.Max(1, pixelHeight), s.z));
        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Math.Max(1, pixelWidth), s.y / Math.Max(1, pixelHeight), s.z);
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        public Ray ViewportPointToRay(Vector3 v) { var far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)); var o = orthographic ? ViewportToWorldPoint(new Vector3(v.x, v.y, 0f)) : transform.position; return new Ray(o, orthographic ? transform.forward : far - o); }
        public Ray ScreenPointToRay(Vector3 s) => ViewportPointToRay(ScreenToViewportPoint(s));
        public Matrix4x4 worldToCameraMatrix => transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => transform.localToWorldMatrix;
    }

    public class Renderer : Component
    {
        bool __enabled = true;
        Material[] m_Materials = new Material[0];
        public bool enabled { get => __enabled; set => __enabled = value; }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public int rendererPriority { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        // Reading .material gives this renderer its own copy, as in Unity.
        public Material material
        {
            get { if (m_Materials.Length == 0 || m_Materials[0] == null) return null; if (!m_Owned.Contains(m_Materials[0])) { m_Materials[0] = new Material(m_Materials[0]) { name = m_Materials[0].name + " (Instance)" }; m_Owned.Add(m_Materials[0]); } return m_Materials[0]; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) if (m_Materials[i] != null && !m_Owned.Contains(m_Materials[i])) { m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" }; m_Owned.Add(m_Materials[i]); } return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }
        readonly HashSet<Material> m_Owned = new HashSet<Material>();
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }
        public void SetMaterials(List<Material> m) => sharedMaterials = m.ToArray();
        public void SetSharedMaterials(List<Material> m) => sharedMaterials = m.ToArray();
        public virtual Bounds bounds { get => new Bounds(transform.position, Vector3.zero); set { } }
        public Bounds localBounds { get; set; }
        readonly Dictionary<string, object> m_Block = new Dictionary<string, object>();
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block.Clear(); if (properties != null) foreach (var kv in properties.__values) m_Block[kv.Key] = kv.Value; }
        /// <summary>
        /// materialIndex is ignored and the block replaces the one shared by all materials, unlike
        /// Unity, which keeps a block for each material index.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); foreach (var kv in m_Block) dest.__values[kv.Key] = kv.Value; }
        public bool HasPropertyBlock() => m_Block.Count > 0;
    }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum MotionVectorGenerationMode { Camera = 0, Object = 1, ForceNoMotion = 2 }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> __values = new Dictionary<string, object>();
        public bool isEmpty => __values.Count == 0;
        public void Clear() => __values.Clear();
        public void SetColor(string n, Color v) => __values[n] = v;
        public void SetColor(int id, Color v) => __values[Shader.IdToName(id) ?? id.ToString()] = v;
        public void SetFloat(string n, float v) => __values[n] = v;
        public void SetFloat(int id, float v) => __values[Shader.IdToName(id) ?? id.ToString()] = v;
        public void SetVector(string n, Vector4 v) => __values[n] = v;
        public void SetTexture(string n, Texture v) => __values[n] = v;
        public Color GetColor(string n) => __values.TryGetValue(n, out var v) && v is Color c ? c : default;
        public float GetFloat(string n) => __values.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(string n) => __values.TryGetValue(n, out var v) && v is Vector4 f ? f : default;
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Returns the shared mesh itself, unlike Unity, which gives the filter its own copy of the
        /// shared mesh on first access.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }
    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
        public override Bounds bounds { get { var f = GetComponent<MeshFilter>(); if (f == null || f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero); var b = f.sharedMesh.bounds; return Collider.BoundsOfLocalBox(transform, b.center, b.size); } set { } }
    }
    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        readonly Dictionary<int, float> m_Blend = new Dictionary<int, float>();
        public float GetBlendShapeWeight(int index) => m_Blend.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => m_Blend[index] = value;
        /// <summary>
        /// Copies the shared mesh unchanged, ignoring bones and blend shape weights, unlike Unity,
        /// which bakes the current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh == null) { mesh.Clear(); return; } mesh.vertices = sharedMesh.vertices; mesh.normals = sharedMesh.normals; mesh.uv = sharedMesh.uv; mesh.triangles = sharedMesh.triangles; mesh.RecalculateBounds(); }
        public void BakeMesh(Mesh mesh, bool useScale) => BakeMesh(mesh);
        public override Bounds bounds { get { var m = sharedMesh; var t = rootBone != null ? rootBone : transform; if (m == null) return new Bounds(t.position, Vector3.zero); var b = localBounds.size != Vector3.zero ? localBounds : m.bounds; return Collider.BoundsOfLocalBox(t, b.center, b.size); } set { localBounds = value; } }
    }

    public enum LineAlignment { View = 0, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }
    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        public int positionCount { get => m_Positions.Length; set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(m_Positions, p, Math.Min(p.Length, m_Positions.Length)); m_Positions = p; } }
        public void SetPosition(int index, Vector3 position) { if (index < 0 || index >= m_Positions.Length) throw new IndexOutOfRangeException("SetPosition index out of bounds"); m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { positionCount = positions.Length; Array.Copy(positions, m_Positions, positions.Length); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, m_Positions.Length); Array.Copy(m_Positions, positions, n); return n; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0, 1));
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public bool generateLightingData { get; set; }
        public float shadowBias { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 P(int i) => useWorldSpace ? m_Positions[i] : transform.TransformPoint(m_Positions[i]);
                var b = new Bounds(P(0), Vector3.zero); for (int i = 1; i < m_Positions.Length; i++) b.Encapsulate(P(i)); return b;
            }
            set { }
        }
        public void Simplify(float tolerance) { }
    }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool emitting { get; set; } = true;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool autodestruct { get; set; }
        public void Clear() { }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    /// <summary>
    /// lodCount is fixed at 0 here, unlike Unity, which reports the LOD levels that are set up.
    /// </summary>
    public class LODGroup : Component { public int lodCount => 0; public bool enabled { get; set; } = true; }
    public class ReflectionProbe : Behaviour { }
    public class Skybox : Behaviour { public Material material { get; set; } }
    public class Projector : Behaviour { public Material material { get; set; } }

    public static class Graphics
    {
        /// <summary>
        /// Blit and CopyTexture move no pixels in this stub, unlike Unity, which writes into the
        /// destination texture.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void CopyTexture(Texture src, Texture dst) { }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
        /// <summary>
        /// Always 0, and SetQualityLevel is ignored, unlike Unity, which switches and reports the
        /// current quality level.
        /// </summary>
        public static int GetQualityLevel() => 0;
        public static void SetQualityLevel(int index) { }
    }
    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientLight { get; set; } = Color.gray;
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}
