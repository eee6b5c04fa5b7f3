// Stand-in for UnityEngine's ParticleSystem: the modules are structs over shared settings as in Unity
// (a copy writes through to its system); play state is kept; no particles are simulated or drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, SphereShell = 1, Hemisphere = 2, HemisphereShell = 3, Cone = 4, Box = 5, Mesh = 6, ConeShell = 7, ConeVolume = 8, ConeVolumeShell = 9, Circle = 10, CircleEdge = 11, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemSortMode { None = 0, Distance = 1, OldestInFront = 2, YoungestInFront = 3 }
    public enum ParticleSystemEmitterVelocityMode { Transform = 0, Rigidbody = 1, Custom = 2 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            /// <summary>
            /// The setter writes both constantMin and constantMax, where Unity's constant setter
            /// writes only the max. A TwoConstants curve therefore collapses to one value here.
            /// </summary>
            public float constant { get => constantMax; set { constantMax = value; constantMin = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor) => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(constantMin, constantMax, lerpFactor),
                ParticleSystemCurveMode.Curve => (curveMax?.Evaluate(time) ?? 0f) * curveMultiplier,
                _ => Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier
            };
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            /// <summary>
            /// The setter writes both colorMin and colorMax, where Unity's color setter writes only
            /// the max.
            /// </summary>
            public Color color { get => colorMax; set { colorMax = value; colorMin = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }
        public struct Burst
        {
            public float time { get; set; } public MinMaxCurve count { get; set; } public int cycleCount { get; set; } public float repeatInterval { get; set; } public float probability { get; set; }
            public Burst(float time, short count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
            public Burst(float time, float count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
            public Burst(float time, MinMaxCurve count) : this() { this.time = time; this.count = count; cycleCount = 1; probability = 1f; }
        }

        internal sealed class Settings
        {
            public float duration = 5f, gravity, simSpeed = 1f, startDelay; public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace; public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public int maxParticles = 1000; public ParticleSystemStopAction stopAction; public Transform customSimulationSpace;
            public bool startSize3D, startRotation3D; public MinMaxCurve startSizeX = 1f, startSizeY = 1f, startSizeZ = 1f, startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f;
            public bool emissionEnabled = true; public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f; public Burst[] bursts = new Burst[0];
            public bool shapeEnabled = true; public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone; public float radius = 1f, angle = 25f, arc = 360f, randomDirectionAmount, sphericalDirectionAmount, radiusThickness = 1f, length = 5f;
            public Vector3 shapeScale = Vector3.one, shapePosition, shapeRotation; public Mesh shapeMesh; public MeshRenderer shapeMeshRenderer; public SkinnedMeshRenderer shapeSkinned;
            public bool solEnabled; public MinMaxCurve sol = 1f, solX = 1f, solY = 1f, solZ = 1f; public bool solSeparate;
            public bool rolEnabled; public MinMaxCurve rolX = 0f, rolY = 0f, rolZ = 0.7853982f; public bool rolSeparate;
            public bool colEnabled; public MinMaxGradient col = Color.white;
            public bool volEnabled; public MinMaxCurve volX = 0f, volY = 0f, volZ = 0f; public ParticleSystemSimulationSpace volSpace;
            public bool noiseEnabled; public MinMaxCurve noiseStrength = 1f; public float noiseFrequency = 0.5f;
            public bool trailsEnabled; public bool collisionEnabled; public bool lightsEnabled;
        }
        internal readonly Settings __s = new Settings();
        bool m_Playing, m_Paused, m_Emitting; float m_PlayedAt;

        public struct MainModule
        {
            readonly Settings s; internal MainModule(Settings s) { this.s = s; }
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool prewarm { get => s.prewarm; set => s.prewarm = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            /// <summary>
            /// Only the constant part is kept: curve and two-constant delays lose their shape, and
            /// reading back gives a Constant curve, unlike Unity, which stores the full curve.
            /// </summary>
            public MinMaxCurve startDelay { get => s.startDelay; set => s.startDelay = value.constant; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            /// <summary>
            /// These Multiplier properties read constantMax and replace the whole curve with a
            /// constant on write. In Unity, a curve mode keeps its curves and only its
            /// curveMultiplier changes.
            /// </summary>
            public float startLifetimeMultiplier { get => s.startLifetime.constantMax; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public float startSpeedMultiplier { get => s.startSpeed.constantMax; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public float startSizeMultiplier { get => s.startSize.constantMax; set => s.startSize = value; }
            public bool startSize3D { get => s.startSize3D; set => s.startSize3D = value; }
            public MinMaxCurve startSizeX { get => s.startSizeX; set => s.startSizeX = value; }
            public MinMaxCurve startSizeY { get => s.startSizeY; set => s.startSizeY = value; }
            public MinMaxCurve startSizeZ { get => s.startSizeZ; set => s.startSizeZ = value; }
            public MinMaxCurve startRotation { get => s.startRotation; set => s.startRotation = value; }
            public bool startRotation3D { get => s.startRotation3D; set => s.startRotation3D = value; }
            public MinMaxCurve startRotationX { get => s.startRotationX; set => s.startRotationX = value; }
            public MinMaxCurve startRotationY { get => s.startRotationY; set => s.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => s.startRotationZ; set => s.startRotationZ = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            public float gravityModifierMultiplier { get => s.gravityModifier.constantMax; set => s.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public Transform customSimulationSpace { get => s.customSimulationSpace; set => s.customSimulationSpace = value; }
            public float simulationSpeed { get => s.simSpeed; set => s.simSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => s.scalingMode; set => s.scalingMode = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public ParticleSystemStopAction stopAction { get => s.stopAction; set => s.stopAction = value; }
        }
        public struct EmissionModule
        {
            readonly Settings s; internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => s.rateOverTime.constantMax; set => s.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => s.rateOverDistance; set => s.rateOverDistance = value; }
            public int burstCount { get => s.bursts.Length; set => Array.Resize(ref s.bursts, value); }
            public void SetBursts(Burst[] bursts) => s.bursts = (Burst[])bursts.Clone();
            public void SetBursts(Burst[] bursts, int size) { s.bursts = new Burst[size]; Array.Copy(bursts, s.bursts, Math.Min(size, bursts.Length)); }
            public int GetBursts(Burst[] bursts) { int n = Math.Min(bursts.Length, s.bursts.Length); Array.Copy(s.bursts, bursts, n); return n; }
            public void SetBurst(int index, Burst burst) => s.bursts[index] = burst;
            public Burst GetBurst(int index) => s.bursts[index];
        }
        public struct ShapeModule
        {
            readonly Settings s; internal ShapeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float radius { get => s.radius; set => s.radius = value; }
            public float radiusThickness { get => s.radiusThickness; set => s.radiusThickness = value; }
            public float angle { get => s.angle; set => s.angle = value; }
            public float arc { get => s.arc; set => s.arc = value; }
            public float length { get => s.length; set => s.length = value; }
            public float randomDirectionAmount { get => s.randomDirectionAmount; set => s.randomDirectionAmount = value; }
            public float sphericalDirectionAmount { get => s.sphericalDirectionAmount; set => s.sphericalDirectionAmount = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
            public Vector3 position { get => s.shapePosition; set => s.shapePosition = value; }
            public Vector3 rotation { get => s.shapeRotation; set => s.shapeRotation = value; }
            public Mesh mesh { get => s.shapeMesh; set => s.shapeMesh = value; }
            public MeshRenderer meshRenderer { get => s.shapeMeshRenderer; set => s.shapeMeshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => s.shapeSkinned; set => s.shapeSkinned = value; }
        }
        public struct SizeOverLifetimeModule
        {
            readonly Settings s; internal SizeOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.solEnabled; set => s.solEnabled = value; }
            public MinMaxCurve size { get => s.sol; set => s.sol = value; }
            /// <summary>
            /// Changes only curveMultiplier, which Evaluate ignores in Constant and TwoConstants
            /// modes. With the default constant size of 1, this setter has no visible effect.
            /// </summary>
            public float sizeMultiplier { get => s.sol.curveMultiplier; set { var c = s.sol; c.curveMultiplier = value; s.sol = c; } }
            public MinMaxCurve x { get => s.solX; set => s.solX = value; }
            public MinMaxCurve y { get => s.solY; set => s.solY = value; }
            public MinMaxCurve z { get => s.solZ; set => s.solZ = value; }
            public bool separateAxes { get => s.solSeparate; set => s.solSeparate = value; }
        }
        public struct RotationOverLifetimeModule
        {
            readonly Settings s; internal RotationOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.rolEnabled; set => s.rolEnabled = value; }
            public MinMaxCurve x { get => s.rolX; set => s.rolX = value; }
            public MinMaxCurve y { get => s.rolY; set => s.rolY = value; }
            public MinMaxCurve z { get => s.rolZ; set => s.rolZ = value; }
            /// <summary>
            /// Like the main module's multipliers, this replaces rolZ with a constant instead of
            /// scaling its curve.
            /// </summary>
            public float zMultiplier { get => s.rolZ.constantMax; set => s.rolZ = value; }
            public bool separateAxes { get => s.rolSeparate; set => s.rolSeparate = value; }
        }
        public struct ColorOverLifetimeModule
        {
            readonly Settings s; internal ColorOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.colEnabled; set => s.colEnabled = value; }
            public MinMaxGradient color { get => s.col; set => s.col = value; }
        }
        public struct VelocityOverLifetimeModule
        {
            readonly Settings s; internal VelocityOverLifetimeModule(Settings s) { this.s = s; }
            public bool enabled { get => s.volEnabled; set => s.volEnabled = value; }
            public MinMaxCurve x { get => s.volX; set => s.volX = value; }
            public MinMaxCurve y { get => s.volY; set => s.volY = value; }
            public MinMaxCurve z { get => s.volZ; set => s.volZ = value; }
            public ParticleSystemSimulationSpace space { get => s.volSpace; set => s.volSpace = value; }
        }
        public struct NoiseModule
        {
            readonly Settings s; internal NoiseModule(Settings s) { this.s = s; }
            public bool enabled { get => s.noiseEnabled; set => s.noiseEnabled = value; }
            public MinMaxCurve strength { get => s.noiseStrength; set => s.noiseStrength = value; }
            public float frequency { get => s.noiseFrequency; set => s.noiseFrequency = value; }
        }
        public struct TrailModule { readonly Settings s; internal TrailModule(Settings s) { this.s = s; } public bool enabled { get => s.trailsEnabled; set => s.trailsEnabled = value; } }
        public struct CollisionModule { readonly Settings s; internal CollisionModule(Settings s) { this.s = s; } public bool enabled { get => s.collisionEnabled; set => s.collisionEnabled = value; } }
        public struct LightsModule { readonly Settings s; internal LightsModule(Settings s) { this.s = s; } public bool enabled { get => s.lightsEnabled; set => s.lightsEnabled = value; } }

        public MainModule main => new MainModule(__s);
        public EmissionModule emission => new EmissionModule(__s);
        public ShapeModule shape => new ShapeModule(__s);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(__s);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(__s);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(__s);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(__s);
        public NoiseModule noise => new NoiseModule(__s);
        public TrailModule trails => new TrailModule(__s);
        public CollisionModule collision => new CollisionModule(__s);
        public LightsModule lights => new LightsModule(__s);

        /// <summary>
        /// Estimated from elapsed Time.time instead of live particles, ignoring startDelay and
        /// simulationSpeed. Example: a non-looping system with duration 5 and startLifetime 5
        /// reports playing until 10 seconds after Play.
        /// </summary>
        public bool isPlaying => m_Playing && !m_Paused && (__s.loop || Time.time - m_PlayedAt < __s.duration + __s.startLifetime.constantMax);
        public bool isEmitting => isPlaying && m_Emitting && __s.emissionEnabled && (__s.loop || Time.time - m_PlayedAt < __s.duration);
        public bool isPaused => m_Paused;
        /// <summary>
        /// True immediately after Stop, and false while a finished non-looping system was never
        /// stopped. Unity waits until its particles have died before reporting stopped.
        /// </summary>
        public bool isStopped => !m_Playing;
        /// <summary>
        /// Unlike Unity, this does not stay true while particles outlive Stop, and withChildren is
        /// ignored.
        /// </summary>
        public bool IsAlive() => isPlaying;
        public bool IsAlive(bool withChildren) => isPlaying;
        /// <summary>
        /// Elapsed time wraps by duration even when not looping, and it keeps advancing while
        /// paused. Example: duration 5, 7 seconds after Play gives 2. The setter shifts m_PlayedAt,
        /// which also moves isPlaying and particleCount.
        /// </summary>
        public float time { get => m_Playing ? (Time.time - m_PlayedAt) % Math.Max(1e-6f, __s.duration) : 0f; set { m_PlayedAt = Time.time - value; } }
        /// <summary>
        /// An estimate, not a count: rateOverTime times elapsed seconds, capped by startLifetime
        /// and maxParticles. Example: a rate of 10 with a lifetime of 5 gives 30 after 3 seconds
        /// and 50 from 5 seconds on. Bursts and Emit are not included, and the count drops to 0 as
        /// soon as emission stops.
        /// </summary>
        public int particleCount => isEmitting ? Math.Min(__s.maxParticles, (int)(__s.rateOverTime.constantMax * Math.Min(Time.time - m_PlayedAt, __s.startLifetime.constantMax))) : 0;
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            // A paused system is not counted as playing, so Play after Pause restarts time from
            // zero, where Unity resumes.
            if (!m_Playing || !isPlaying) m_PlayedAt = Time.time;
            m_Playing = true; m_Paused = false; m_Emitting = true;
            // GetComponentsInChildren includes this component itself, hence the c != this test.
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) c.Play(false);
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // Both stop behaviours do the same thing here: playback ends at once, with no
            // lingering particles to keep or clear.
            m_Emitting = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_Playing = false;
            else m_Playing = false;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>()) if (c != this) c.Stop(false, stopBehavior);
        }
        public void Pause() => Pause(true);
        /// <summary>
        /// withChildren is ignored, so child systems keep playing, unlike Unity, which pauses them
        /// too.
        /// </summary>
        public void Pause(bool withChildren) { if (m_Playing) m_Paused = true; }
        /// <summary>
        /// Clear and Simulate have empty bodies in this stub; Simulate neither advances time nor
        /// pauses the system.
        /// </summary>
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }
        public void Simulate(float t, bool withChildren, bool restart = true, bool fixedTimeStep = true) { }
        /// <summary>Stand-in: how many particles were emitted with Emit.</summary>
        public int EmittedCount { get; private set; }
        /// <summary>
        /// Only adds to EmittedCount, with negative counts adding nothing; no particle appears in
        /// particleCount.
        /// </summary>
        public void Emit(int count) { EmittedCount += Math.Max(0, count); }
        public struct EmitParams { public Vector3 position { get; set; } public Vector3 velocity { get; set; } public float startSize { get; set; } public float startLifetime { get; set; } public Color32 startColor { get; set; } public bool applyShapeToPosition { get; set; } }
        /// <summary>
        /// The parameters are ignored; only the count is recorded.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float sortingFudge { get; set; }
        public Vector3 pivot { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public bool allowRoll { get; set; } = true;
        public bool enableGPUInstancing { get; set; } = true;
        /// <summary>
        /// Always a unit box at the transform's position, and the setter is ignored, unlike Unity,
        /// whose bounds enclose the particles.
        /// </summary>
        public override Bounds bounds { get => new Bounds(transform.position, Vector3.one); set { } }
    }
}
