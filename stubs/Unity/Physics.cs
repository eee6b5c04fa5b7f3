// Stand-in for UnityEngine physics: colliders keep their shapes, and Physics queries are answered from
// the colliders of active GameObjects by plain geometry (boxes as oriented boxes, spheres as spheres,
// everything else as its world bounds).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Collider types only store shape settings. Every Physics query goes through Candidates, which
    /// copies Object.s_Live and keeps enabled colliders on active objects whose layer bit is in the
    /// mask and that pass the trigger rule. Casts call PhysicsGeometry.RayHit on each candidate and
    /// sort the hits nearest first. Overlaps compare PhysicsGeometry.Closest or world bounds with
    /// the query shape. Rigidbody force methods change velocity at the moment they are called.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public struct RaycastHit
    {
        Vector3 m_Point, m_Normal; float m_Distance; Collider m_Collider;
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider { get => m_Collider; internal set => m_Collider = value; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public ArticulationBody articulationBody => null;
        public Vector3 barycentricCoordinate { get; set; }
        /// <summary>
        /// triangleIndex is always -1 here, while Unity gives the index of the hit triangle when a
        /// MeshCollider is hit.
        /// </summary>
        public int triangleIndex => -1;
        /// <summary>
        /// Texture and lightmap coordinates are always zero in this stub, while Unity computes them
        /// for MeshCollider hits.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
        public Vector2 textureCoord2 => Vector2.zero;
        public Vector2 lightmapCoord => Vector2.zero;
        public int colliderInstanceID => m_Collider != null ? m_Collider.GetInstanceID() : 0;
        internal RaycastHit(Collider c, Vector3 p, Vector3 n, float d) { m_Collider = c; m_Point = p; m_Normal = n; m_Distance = d; barycentricCoordinate = Vector3.zero; }
    }
    public class ArticulationBody : Behaviour { }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int i) => new LayerMask { m_Mask = i };
        // Lethal Company's layer names; a host may rename with SetLayerName.
        static readonly string[] s_Names = {
            "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Props", "HelmetVisor",
            "Room", "InteractableObject", "Foliage", "Colliders", "PhysicsObject", "Triggers", "MapRadar", "NavigationSurface",
            "RoomLight", "Anomaly", "LineOfSight", "Enemies", "PlayerRagdoll", "MapHazards", "ScanNode", "EnemiesNotRendered",
            "MiscLevelGeometry", "Terrain", "PlaceableShipObjects", "PlacementBlocker", "Railing", "DecalStickableSurface", "", "" };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName) is int i && i >= 0 && !string.IsNullOrEmpty(layerName) ? i : -1;
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames ?? new string[0]) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
        /// <summary>Stand-in only: names a layer for LayerToName/NameToLayer.</summary>
        public static void SetLayerName(int layer, string name) { if (layer >= 0 && layer < 32) s_Names[layer] = name ?? ""; }
        public override string ToString() => m_Mask.ToString();
    }

    public class PhysicMaterial : Object { public float dynamicFriction { get; set; } = 0.6f; public float staticFriction { get; set; } = 0.6f; public float bounciness { get; set; } }

    public class Collider : Component
    {
        bool __enabled = true;
        public bool enabled { get => __enabled; set => __enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public bool hasModifiableContacts { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public LayerMask includeLayers { get; set; }
        public LayerMask excludeLayers { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>World-space axis-aligned bounds of the collider.</summary>
        public virtual Bounds bounds { get { var t = transform; return new Bounds(t.position, Vector3.zero); } }
        public Vector3 ClosestPoint(Vector3 position) => PhysicsGeometry.Closest(this, position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            if (PhysicsGeometry.RayHit(this, ray.origin, ray.direction, maxDistance, 0f, out hitInfo)) return true;
            return false;
        }
        internal static Bounds BoundsOfLocalBox(Transform t, Vector3 center, Vector3 size)
        {
            var e = size * 0.5f; Bounds b = new Bounds(t.TransformPoint(center - e), Vector3.zero);
            for (int i = 1; i < 8; i++) b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? -e.x : e.x, (i & 2) != 0 ? -e.y : e.y, (i & 4) != 0 ? -e.z : e.z)));
            return b;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => BoundsOfLocalBox(transform, center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f); } }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                var size = new Vector3(radius * 2, radius * 2, radius * 2);
                size[direction] = Math.Max(height, radius * 2);
                return BoundsOfLocalBox(transform, center, size);
            }
        }
    }
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; }
        /// <summary>
        /// Here a MeshCollider is the world box around its mesh's local bounds, and the default
        /// branches of Closest and RayHit use that box. Queries never test the triangles as Unity
        /// does.
        /// </summary>
        public override Bounds bounds { get { if (sharedMesh == null) return new Bounds(transform.position, Vector3.zero); var b = sharedMesh.bounds; return BoundsOfLocalBox(transform, b.center, b.size); } }
    }
    [Flags] public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }
    public class TerrainCollider : Collider { }
    public class WheelCollider : Collider { public float radius { get; set; } = 0.5f; }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool detectCollisions { get; set; } = true;
        public bool enableOverlapRecovery { get; set; } = true;
        public bool isGrounded { get; set; }
        public Vector3 velocity { get; set; }
        public CollisionFlags collisionFlags { get; set; }
        /// <summary>
        /// Move adds the motion with no collision, always returns None and never sets isGrounded or
        /// collisionFlags, while Unity's Move slides against colliders and updates both.
        /// </summary>
        public CollisionFlags Move(Vector3 motion) { transform.position += motion; velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero; return CollisionFlags.None; }
        /// <summary>
        /// Unity's SimpleMove ignores speed.y and applies gravity. Here speed.y moves the object
        /// and no gravity is added.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return isGrounded; }
        public override Bounds bounds { get { var size = new Vector3(radius * 2, Math.Max(height, radius * 2), radius * 2); return BoundsOfLocalBox(transform, center, size); } }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 linearVelocity { get => velocity; set => velocity = value; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion r) => transform.rotation = r;
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        /// <summary>
        /// Force and Acceleration change velocity at once by one fixedDeltaTime's worth: force
        /// (10,0,0) on mass 2 with fixedDeltaTime 0.02 adds 0.1 to velocity.x. Unity gathers forces
        /// and applies them at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / Math.Max(mass, 1e-6f); break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                default: velocity += force / Math.Max(mass, 1e-6f) * Time.fixedDeltaTime; break;
            }
        }
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z));
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        /// <summary>
        /// AddTorque does nothing in this stub, while in Unity it changes angularVelocity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        /// <summary>
        /// upwardsModifier is ignored here, while Unity uses it to tilt the push upward. Force
        /// falls off linearly: force 10, radius 5, distance 2 gives 6, pointing from the position
        /// toward worldCenterOfMass.
        /// </summary>
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var d = worldCenterOfMass - position; float dist = d.magnitude; if (radius > 0 && dist > radius) return;
            float f = radius > 0 ? force * (1f - dist / radius) : force;
            AddForce((d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up) * f, mode);
        }
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { }
        public bool IsSleeping() => velocity == Vector3.zero && angularVelocity == Vector3.zero;
    }

    public struct ContactPoint { public Vector3 point { get; set; } public Vector3 normal { get; set; } public Collider thisCollider { get; set; } public Collider otherCollider { get; set; } public float separation { get; set; } }
    public class Collision
    {
        public Collider collider { get; set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int i) => contacts[i];
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool queriesHitTriggers { get; set; } = true;
        /// <summary>
        /// queriesHitBackfaces is stored but no query here reads it, unlike Unity, where it lets
        /// queries hit mesh back faces.
        /// </summary>
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSyncTransforms { get; set; }
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static void SyncTransforms() { }
        /// <summary>
        /// IgnoreCollision and IgnoreLayerCollision record nothing, and GetIgnoreLayerCollision
        /// always returns false. Unity remembers the ignored pairs and reports them.
        /// </summary>
        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true) { }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { }
        public static bool GetIgnoreLayerCollision(int a, int b) => false;

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            if (hits.Count == 0) { hitInfo = default; return false; }
            hitInfo = hits[0]; return true;
        }
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        /// <summary>
        /// Unity returns RaycastAll hits in no set order. This stub sorts them nearest first, so
        /// the NonAlloc forms keep the nearest hits when results is too short.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(results, RaycastAll(origin, direction, maxDistance, layerMask, q));
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(results, RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, q));
        static int Fill<T>(T[] results, T[] found) { int n = Math.Min(results.Length, found.Length); Array.Copy(found, results, n); return n; }

        // ---- Linecast ----
        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction q) => Linecast(start, end, out _, layerMask, q);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) => Linecast(start, end, out hitInfo, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q)
        {
            var d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, q);
        }

        // ---- Sphere casts ----
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, radius, maxDistance, layerMask, q);
            if (hits.Count == 0) { hitInfo = default; return false; }
            hitInfo = hits[0]; return true;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, q);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, q);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(results, SphereCastAll(origin, radius, direction, maxDistance, layerMask, q));
        /// <summary>
        /// Capsule casts sweep a single sphere from the midpoint, with radius plus half the point
        /// distance. Points 2 apart with radius 0.5 sweep a sphere of radius 1.5, which hits more
        /// than Unity's capsule sweep.
        /// </summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll((point1 + point2) * 0.5f, radius + (point1 - point2).magnitude * 0.5f, direction, maxDistance, layerMask, q);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCast((point1 + point2) * 0.5f, radius + (point1 - point2).magnitude * 0.5f, direction, out hitInfo, maxDistance, layerMask, q);

        // ---- Overlaps ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => (PhysicsGeometry.Closest(c, position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Fill(results, OverlapSphere(position, radius, layerMask, q));
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, q).Length > 0;
        /// <summary>
        /// The world axis-aligned box around the rotated query box is tested against each
        /// collider's bounds. Rotated boxes and round colliders therefore overlap more than in
        /// Unity, which tests the true shapes.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            if (orientation.x == 0 && orientation.y == 0 && orientation.z == 0 && orientation.w == 0) orientation = Quaternion.identity;
            var box = new Bounds(Vector3.zero, Vector3.zero);
            for (int i = 0; i < 8; i++) box.Encapsulate(center + orientation * new Vector3((i & 1) != 0 ? -halfExtents.x : halfExtents.x, (i & 2) != 0 ? -halfExtents.y : halfExtents.y, (i & 4) != 0 ? -halfExtents.z : halfExtents.z));
            box.center = center; // Encapsulate started from the origin; rebuild around the centre
            var e = Vector3.zero; for (int i = 0; i < 8; i++) { var p = orientation * new Vector3((i & 1) != 0 ? -halfExtents.x : halfExtents.x, (i & 2) != 0 ? -halfExtents.y : halfExtents.y, (i & 4) != 0 ? -halfExtents.z : halfExtents.z); e = Vector3.Max(e, new Vector3(Math.Abs(p.x), Math.Abs(p.y), Math.Abs(p.z))); }
            box = new Bounds(center, e * 2f);
            return Candidates(layerMask, q).Where(c => c.bounds.Intersects(box)).ToArray();
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => OverlapBox(center, halfExtents, orientation, layerMask, q).Length > 0;
        /// <summary>
        /// Only the segment point nearest each collider's bounds centre is tested. This can miss
        /// overlaps that Unity, which tests the whole capsule, would report.
        /// </summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, q).Where(c => { var s = PhysicsGeometry.ClosestOnSegment(point0, point1, c.bounds.center); return (PhysicsGeometry.Closest(c, s) - s).sqrMagnitude <= radius * radius; }).ToArray();
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => OverlapCapsule(start, end, radius, layerMask, q).Length > 0;
        /// <summary>
        /// position and rotation are ignored and the collider is taken where its transform is,
        /// while Unity places the collider at the given pose.
        /// </summary>
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation) => PhysicsGeometry.Closest(collider, point);

        // ---- the shared machinery ----
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            Object[] all; lock (Object.s_Live) all = Object.s_Live.ToArray();
            foreach (var o in all)
                if (o is Collider c && Object.IsAlive(c) && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy
                    && ((1 << (c.gameObject.layer & 31)) & layerMask) != 0 && (triggers || !c.isTrigger))
                    yield return c;
        }
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var list = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return list;
            var dir = direction.normalized;
            foreach (var c in Candidates(layerMask, q))
                if (PhysicsGeometry.RayHit(c, origin, dir, maxDistance, radius, out var hit)) list.Add(hit);
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            return list;
        }
    }

    internal static class PhysicsGeometry
    {
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float l = ab.sqrMagnitude; if (l < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        internal static Vector3 Closest(Collider c, Vector3 p)
        {
            switch (c)
            {
                case BoxCollider b:
                    {
                        var t = b.transform;
                        var lp = t.InverseTransformPoint(p) - b.center; var e = b.size * 0.5f;
                        var q = new Vector3(Mathf.Clamp(lp.x, -Math.Abs(e.x), Math.Abs(e.x)), Mathf.Clamp(lp.y, -Math.Abs(e.y), Math.Abs(e.y)), Mathf.Clamp(lp.z, -Math.Abs(e.z), Math.Abs(e.z)));
                        return t.TransformPoint(q + b.center);
                    }
                case SphereCollider s:
                    {
                        var centre = s.transform.TransformPoint(s.center); float r = s.WorldRadius; var d = p - centre;
                        return d.magnitude <= r ? p : centre + d.normalized * r;
                    }
                case CapsuleCollider cap:
                    {
                        var t = cap.transform; var s = t.lossyScale; float sc = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                        var axis = Vector3.zero; axis[cap.direction] = 1f;
                        float half = Math.Max(0f, cap.height * 0.5f - cap.radius);
                        var a = t.TransformPoint(cap.center + axis * half); var b2 = t.TransformPoint(cap.center - axis * half);
                        var on = ClosestOnSegment(a, b2, p); float r = cap.radius * sc; var d = p - on;
                        return d.magnitude <= r ? p : on + d.normalized * r;
                    }
                default: return c.bounds.ClosestPoint(p);
            }
        }
        // A ray (radius 0) or a swept sphere against one collider; no hit from a start inside the collider,
        // as with Unity's convex shapes.
        internal static bool RayHit(Collider c, Vector3 origin, Vector3 dir, float maxDistance, float radius, out RaycastHit hit)
        {
            hit = default;
            dir = dir.normalized;
            switch (c)
            {
                case SphereCollider s:
                    {
                        var centre = s.transform.TransformPoint(s.center);
                        if (!RaySphere(origin, dir, centre, s.WorldRadius + radius, out float t) || t > maxDistance) return false;
                        var at = origin + dir * t; var n = (at - centre).normalized;
                        hit = new RaycastHit(c, at - n * radius, n, t); return true;
                    }
                case BoxCollider b:
                    {
                        var tr = b.transform;
                        var s = tr.lossyScale;
                        // Work in the box's unscaled local frame so that the swept radius stays a distance.
                        var rot = tr.rotation;
                        var inv = Quaternion.Inverse(rot);
                        var centre = tr.TransformPoint(b.center);
                        var e = new Vector3(Math.Abs(b.size.x * s.x), Math.Abs(b.size.y * s.y), Math.Abs(b.size.z * s.z)) * 0.5f + new Vector3(radius, radius, radius);
                        var lo = inv * (origin - centre); var ld = inv * dir;
                        if (!RayBox(lo, ld, -e, e, out float t, out Vector3 ln) || t > maxDistance) return false;
                        var n = rot * ln; var at = origin + dir * t;
                        hit = new RaycastHit(c, at - n * radius, n, t); return true;
                    }
                case CapsuleCollider cap:
                    {
                        var t0 = cap.transform; var sc3 = t0.lossyScale; float sc = Math.Max(Math.Abs(sc3.x), Math.Max(Math.Abs(sc3.y), Math.Abs(sc3.z)));
                        var axis = Vector3.zero; axis[cap.direction] = 1f;
                        float half = Math.Max(0f, cap.height * 0.5f - cap.radius);
                        var a = t0.TransformPoint(cap.center + axis * half); var b2 = t0.TransformPoint(cap.center - axis * half);
                        float r = cap.radius * sc + radius;
                        if ((ClosestOnSegment(a, b2, origin) - origin).sqrMagnitude < r * r) return false;
                        // March along the ray to the first point within r of the axis segment, then refine.
                        float best = -1f; float step = Math.Max(0.01f, r * 0.25f); float limit = float.IsInfinity(maxDistance) ? 10000f : maxDistance;
                        for (float t = 0; t <= limit + step; t += step)
                        {
                            float tt = Math.Min(t, limit); var p = origin + dir * tt;
                            if ((ClosestOnSegment(a, b2, p) - p).sqrMagnitude <= r * r)
                            {
                                float lo = Math.Max(0, tt - step), hi = tt;
                                for (int i = 0; i < 30; i++) { float mid = (lo + hi) * 0.5f; var pm = origin + dir * mid; if ((ClosestOnSegment(a, b2, pm) - pm).sqrMagnitude <= r * r) hi = mid; else lo = mid; }
                                best = hi; break;
                            }
                            if (tt >= limit) break;
                        }
                        if (best < 0) return false;
                        var at = origin + dir * best; var n = (at - ClosestOnSegment(a, b2, at)).normalized;
                        hit = new RaycastHit(c, at - n * radius, n, best); return true;
                    }
                default:
                    {
                        var bb = c.bounds; bb.Expand(radius * 2f);
                        if (!RayBox(origin - bb.center, dir, -bb.extents, bb.extents, out float t, out Vector3 n) || t > maxDistance) return false;
                        var at = origin + dir * t;
                        hit = new RaycastHit(c, at - n * radius, n, t); return true;
                    }
            }
        }
        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0; var m = o - c; float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc <= 0f) return false; // starts inside
            if (b > 0f) return false;
            float disc = b * b - cc; if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc); return t >= 0f;
        }
        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            if (o.x > min.x && o.x < max.x && o.y > min.y && o.y < max.y && o.z > min.z && o.z < max.z) return false; // starts inside
            double tmin = double.NegativeInfinity, tmax = double.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                double t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i]; float s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
            }
            if (tmax < tmin || tmax < 0 || axis < 0 || tmin < 0) return false;
            t = (float)tmin; normal[axis] = sign; return true;
        }
    }
}
