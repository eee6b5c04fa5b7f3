// Stand-in for UnityEngine.Rendering (volumes, shadow modes) and HDRP's types: values only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
        public abstract object BoxedValue { get; }
    }
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public override object BoxedValue => m_Value;
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
    }
    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { } }
    public class IntParameter : VolumeParameter<int> { public IntParameter(int value, bool overrideState = false) : base(value, overrideState) { } }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
    public class MinFloatParameter : FloatParameter { public float min; public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; } public override float value { get => m_Value; set => m_Value = Math.Max(value, min); } }
    public class ColorParameter : VolumeParameter<Color>
    {
        public bool hdr, showAlpha = true, showEyeDropper = true;
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState) { this.hdr = hdr; this.showAlpha = showAlpha; this.showEyeDropper = showEyeDropper; }
    }
    public class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { } }
    public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture value, bool overrideState = false) : base(value, overrideState) { } }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
        public string displayName { get; protected set; } = "";
        public IEnumerable<VolumeParameter> parameters => GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType)).Select(f => (VolumeParameter)f.GetValue(this)).Where(p => p != null);
        public void SetAllOverridesTo(bool state) { foreach (var p in parameters) p.overrideState = state; }
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool isDirty { get; set; }
        public T Add<T>(bool overrides = false) where T : VolumeComponent => (T)Add(typeof(T), overrides);
        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type)) throw new InvalidOperationException("Component already exists in the volume");
            var c = (VolumeComponent)CreateInstance(type);
            c.SetAllOverridesTo(overrides);
            components.Add(c); isDirty = true;
            return c;
        }
        public void Remove<T>() where T : VolumeComponent => components.RemoveAll(c => c is T);
        public bool Has<T>() where T : VolumeComponent => Has(typeof(T));
        public bool Has(Type type) => components.Any(c => c.GetType() == type);
        /// <summary>
        /// Matches components of type T or any subclass in this stub; Unity compares the exact
        /// type, so a derived component is not found there.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent { component = components.OfType<T>().FirstOrDefault(); return component != null; }
        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent { component = components.FirstOrDefault(c => c.GetType() == type) as T; return component != null; }
    }

    public class Volume : Behaviour
    {
        VolumeProfile m_Profile;
        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public float blendDistance { get; set; }
        public VolumeProfile sharedProfile { get => m_Profile; set => m_Profile = value; }
        /// <summary>
        /// In this stub profile and sharedProfile are one field, so profile returns the shared
        /// asset itself and creates an empty one only when none is set; Unity instead gives each
        /// Volume its own copy of the shared profile on first read, so edits made through profile
        /// do not reach the shared asset.
        /// </summary>
        public VolumeProfile profile { get => m_Profile ??= ScriptableObject.CreateInstance<VolumeProfile>(); set => m_Profile = value; }
        /// <summary>
        /// True here whenever any profile is assigned, whereas Unity reports true only once reading
        /// profile has made the per-volume copy.
        /// </summary>
        public bool HasInstantiatedProfile() => m_Profile != null;
    }

    /// <summary>
    /// Returns the default asset only; Unity returns the current quality level's pipeline asset
    /// when one is set and falls back to the default otherwise.
    /// </summary>
    public class GraphicsSettings { public static object renderPipelineAsset { get; set; } public static object currentRenderPipeline => renderPipelineAsset; }
    /// <summary>
    /// Records no commands: Clear and Dispose do nothing here, whereas Unity's CommandBuffer holds
    /// native command data that Dispose releases.
    /// </summary>
    public class CommandBuffer : IDisposable { public string name { get; set; } public void Clear() { } public void Dispose() { } }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter lift = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter gamma = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
        public Vector4Parameter gain = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
    public sealed class Exposure : VolumeComponent { public FloatParameter fixedExposure = new FloatParameter(0f); public FloatParameter compensation = new FloatParameter(0f); }
    public sealed class Bloom : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f); public ClampedFloatParameter threshold = new ClampedFloatParameter(0f, 0f, 10f); }
    public sealed class Vignette : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f); public ColorParameter color = new ColorParameter(Color.black); }
    public sealed class Fog : VolumeComponent { public BoolParameter enabled = new BoolParameter(false); public MinFloatParameter meanFreePath = new MinFloatParameter(400f, 1f); }
    public sealed class FilmGrain : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f); }
    public sealed class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f); }

    public enum SurfaceType { Opaque = 0, Transparent = 1 }
    public enum BlendMode { Alpha = 0, Additive = 1, Premultiply = 4 }
    public static class HDMaterial
    {
        /// <summary>Sets the keywords and render states that HDRP derives from a material's properties.</summary>
        public static void ValidateMaterial(Material material)
        {
            if (material == null) return;
            bool transparent = material.HasProperty("_SurfaceType") && material.GetFloat("_SurfaceType") >= 1f;
            if (transparent) { material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT"); material.renderQueue = 3000; material.SetOverrideTag("RenderType", "Transparent"); }
            else { material.DisableKeyword("_SURFACE_TYPE_TRANSPARENT"); material.renderQueue = 2000; material.SetOverrideTag("RenderType", ""); }
            int blend = material.HasProperty("_BlendMode") ? (int)material.GetFloat("_BlendMode") : 0;
            foreach (var k in new[] { "_BLENDMODE_ALPHA", "_BLENDMODE_ADD", "_BLENDMODE_PRE_MULTIPLY" }) material.DisableKeyword(k);
            if (transparent) material.EnableKeyword(blend == 1 ? "_BLENDMODE_ADD" : blend == 4 ? "_BLENDMODE_PRE_MULTIPLY" : "_BLENDMODE_ALPHA");
            if (material.HasProperty("_DoubleSidedEnable") && material.GetFloat("_DoubleSidedEnable") > 0f) { material.EnableKeyword("_DOUBLESIDED_ON"); material.SetFloat("_CullMode", 0f); }
            else { material.DisableKeyword("_DOUBLESIDED_ON"); material.SetFloat("_CullMode", 2f); }
        }
        public static void SetAlphaClipping(Material material, bool value) => material.SetFloat("_AlphaCutoffEnable", value ? 1f : 0f);
        public static void SetSurfaceType(Material material, bool transparent) => material.SetFloat("_SurfaceType", transparent ? 1f : 0f);
        public static void SetEmissiveColor(Material material, Color value) => material.SetColor("_EmissiveColor", value);
    }
    public class HDAdditionalLightData : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public bool affectsVolumetric { get; set; } = true;
        public float volumetricDimmer { get; set; } = 1f;
        /// <summary>
        /// Both setters only store the value in this stub; in HDRP they also update the attached
        /// Light component.
        /// </summary>
        public void SetIntensity(float i) => intensity = i;
        public void SetRange(float r) => range = r;
        public void SetColor(Color c) { var l = GetComponent<Light>(); if (l != null) l.color = c; }
    }
    public class HDAdditionalCameraData : Behaviour { public Color backgroundColorHDR { get; set; } public bool customRenderingSettings { get; set; } }
    public class CustomPassVolume : Behaviour { public bool isGlobal { get; set; } = true; }
    public class DecalProjector : Behaviour { public Material material { get; set; } public Vector3 size { get; set; } = Vector3.one; public float fadeFactor { get; set; } = 1f; }
    public class LocalVolumetricFog : Behaviour { }
}
