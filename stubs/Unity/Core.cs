// Stand-in for UnityEngine's object model: Object (with Unity's "destroyed == null" rule), GameObject,
// Component, Transform (real hierarchy math), Behaviour, MonoBehaviour and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in plain C#. Every Object takes an id from a shared counter
    /// and joins a shared live list, which the Find methods scan. An Object compares equal to null
    /// once it is marked destroyed. A GameObject owns its component list and builds its Transform
    /// when constructed. Components are made through Component.Create, which hands over the owner
    /// through a thread-static slot that the Component constructor reads. Lifecycle calls, delayed
    /// destroys, invokes and coroutines run through HostLoop. Cloner copies a hierarchy for
    /// Instantiate and points references inside it at the copies.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum Space { World = 0, Self = 1 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public class Object
    {
        static int s_NextId = 1;
        internal static readonly List<Object> s_Live = new List<Object>();
        int __id;
        string __name = "";
        internal bool __destroyed;
        internal bool __dontDestroyOnLoad;
        public HideFlags hideFlags { get; set; }

        public Object() { __id = s_NextId++; lock (s_Live) s_Live.Add(this); }

        public string name { get => GetNameInternal(); set => SetNameInternal(value); }
        internal virtual string GetNameInternal() => __name;
        internal virtual void SetNameInternal(string v) => __name = v ?? "";
        public int GetInstanceID() => __id;
        public override int GetHashCode() => __id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal static bool IsAlive(Object o) => (object)o != null && !o.__destroyed;
        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !IsAlive(a), bn = !IsAlive(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        /// <summary>
        /// With no delay this stub tears the object down at once, so it already reads as null on
        /// the next line. Unity instead defers the real destruction until after the current Update
        /// loop. Because of this, DestroyImmediate behaves exactly like Destroy here.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (t > 0f) { HostLoop.ScheduleDestroy(obj, Time.time + t); return; }
            obj.DestroyNow();
        }
        public static void DestroyImmediate(Object obj) => Destroy(obj, 0f);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, unlike Unity, which refuses to destroy an
        /// asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Destroy(obj, 0f);
        public static void DontDestroyOnLoad(Object target) { if (IsAlive(target)) { var go = target as GameObject ?? (target as Component)?.gameObject; if (go != null) go.transform.root.gameObject.__dontDestroyOnLoad = true; else target.__dontDestroyOnLoad = true; } }
        internal virtual void DestroyNow() { MarkDestroyed(); }
        internal void MarkDestroyed() { __destroyed = true; lock (s_Live) s_Live.Remove(this); }

        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        internal virtual Object CloneSelf() { var c = (Object)MemberwiseClone(); c.__id = s_NextId++; c.__destroyed = false; lock (s_Live) s_Live.Add(c); return c; }

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            Object[] all; lock (s_Live) all = s_Live.ToArray();
            return all.Where(o => IsAlive(o) && type.IsInstanceOfType(o) && (includeInactive || Visible(o))).ToArray();
        }
        static bool Visible(Object o) => o switch { GameObject g => g.activeInHierarchy, Component c => c.gameObject != null && c.gameObject.activeInHierarchy, _ => true };
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> __components = new List<Component>();
        internal Transform __transform;
        bool __activeSelf = true;
        internal bool __awoken;
        string __tag = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            __transform = (Transform)Component.Create(rect ? typeof(RectTransform) : typeof(Transform), this);
            __components.Add(__transform);
            if (components != null) foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            HostLoop.Activate(this);
        }

        public Transform transform => __transform;
        public GameObject gameObject => this;
        public bool activeSelf => __activeSelf;
        public bool activeInHierarchy => !__destroyed && __activeSelf && (__transform.parent == null || __transform.parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public string tag { get => __tag; set => __tag = value ?? "Untagged"; }
        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false in this
        /// stub, unlike Unity, which reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string t) => __tag == t;
        /// <summary>
        /// This always gives the active scene in this stub, unlike Unity, which gives the scene the
        /// object actually belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        internal void SetActiveSilently(bool v) => __activeSelf = v;
        public void SetActive(bool value)
        {
            if (__activeSelf == value) return;
            __activeSelf = value;
            HostLoop.Activate(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var filter = go.AddComponent<MeshFilter>();
            filter.sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Plane: case PrimitiveType.Quad: { var m = go.AddComponent<MeshCollider>(); m.sharedMesh = filter.sharedMesh; break; }
                default: go.AddComponent<BoxCollider>(); break;
            }
            return go;
        }
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            GameObject[] all; lock (s_Live) all = s_Live.OfType<GameObject>().ToArray();
            if (name.Contains('/'))
            {
                string path = name.TrimStart('/');
                foreach (var g in all) if (IsAlive(g) && g.activeInHierarchy && g.transform.parent == null) { var t = path.StartsWith(g.name + "/") ? g.transform.Find(path.Substring(g.name.Length + 1)) : path == g.name ? g.transform : null; if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; }
                return null;
            }
            return all.FirstOrDefault(g => IsAlive(g) && g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) { GameObject[] all; lock (s_Live) all = s_Live.OfType<GameObject>().ToArray(); return all.Where(g => IsAlive(g) && g.activeInHierarchy && g.tag == tag).ToArray(); }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// DisallowMultipleComponent is never checked here, so a second component of such a type is
        /// added anyway, unlike Unity, which refuses to add it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (__destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(__transform)) return null;
                // Swapping Transform for RectTransform keeps the place in the hierarchy.
                var old = __transform;
                var nt = (Transform)Component.Create(type, this);
                nt.TakeOver(old);
                __components[__components.IndexOf(old)] = nt;
                __transform = nt;
                old.MarkDestroyed();
                return nt;
            }
            foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = Component.Create(type, this);
            __components.Add(c);
            HostLoop.Activate(this);
            return c;
        }
        internal void RemoveComponent(Component c) => __components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => __components.FirstOrDefault(c => IsAlive(c) && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => __components.FirstOrDefault(c => IsAlive(c) && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && (!(component is Object o) || IsAlive(o)); }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => __components.Where(c => IsAlive(c) && c is T).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => __components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToArray();
        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T), false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren(typeof(T), false).Cast<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>()); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                list.AddRange(g.__components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)));
                foreach (var ch in g.transform.__children.ToArray()) Walk(ch.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive) => GetComponentsInParent(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent(typeof(T), false).Cast<T>().ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    list.AddRange(t.gameObject.__components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)));
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        /// <summary>
        /// options is ignored in this stub, so a message with no receiver passes silently even
        /// under RequireReceiver, unlike Unity, which reports an error in that case.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (var c in __components.OfType<MonoBehaviour>().ToArray())
            {
                var m = HostLoop.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, options);
            foreach (var ch in transform.__children.ToArray()) ch.gameObject.BroadcastMessage(methodName, parameter, options);
        }

        internal override void DestroyNow()
        {
            if (__destroyed) return;
            foreach (var ch in transform.__children.ToArray()) ch.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in __components.ToArray().Reverse()) if (!(c is Transform)) c.DestroyNow();
            var p = transform.parent;
            if (p != null) p.__children.Remove(transform);
            transform.__parent = null;
            transform.MarkDestroyed();
            MarkDestroyed();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type a, Type b) { m_Type0 = a; m_Type1 = b; }
        public RequireComponent(Type a, Type b, Type c) { m_Type0 = a; m_Type1 = b; m_Type2 = c; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order) { this.order = order; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    public class MissingReferenceException : Exception { public MissingReferenceException() { } public MissingReferenceException(string m) : base(m) { } }
    public class MissingComponentException : Exception { public MissingComponentException() { } public MissingComponentException(string m) : base(m) { } }
    public class UnassignedReferenceException : Exception { public UnassignedReferenceException() { } public UnassignedReferenceException(string m) : base(m) { } }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_Pending;
        internal GameObject __gameObject;

        // Components are made by AddComponent; a component made with `new` (a MonoBehaviour a host
        // constructs itself, such as a BepInEx plugin) gets a GameObject of its own, so gameObject and
        // transform always work.
        public Component()
        {
            var go = s_Pending; s_Pending = null;
            if (go != null) { __gameObject = go; return; }
            if (this is Transform) return;
            go = new GameObject(GetType().Name);
            __gameObject = go;
            go.__components.Add(this);
            // Awake/OnEnable wait for the next HostLoop.Frame (or HostLoop.Activate): the derived
            // constructors have not run yet here.
            go.__awoken = false;
        }
        internal static Component Create(Type type, GameObject go)
        {
            if (type.IsAbstract) throw new ArgumentException("Cannot add component of abstract type " + type.Name);
            var prev = s_Pending; s_Pending = go;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                if (c.__gameObject == null) c.__gameObject = go;
                return c;
            }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { s_Pending = prev; }
        }

        public GameObject gameObject => __gameObject;
        public Transform transform => __gameObject?.__transform;
        internal override string GetNameInternal() => __gameObject != null ? __gameObject.name : base.GetNameInternal();
        internal override void SetNameInternal(string v) { if (__gameObject != null) __gameObject.name = v; else base.SetNameInternal(v); }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => gameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => gameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type t) => gameObject.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => gameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => gameObject.GetComponentInParent(t);
        public Component GetComponentInParent(Type t, bool includeInactive) => gameObject.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public Component[] GetComponentsInParent(Type t) => gameObject.GetComponentsInParent(t);
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => gameObject.GetComponentsInParent(t, includeInactive);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(methodName, parameter, options);

        internal override void DestroyNow()
        {
            if (__destroyed) return;
            if (this is Transform) { __gameObject?.DestroyNow(); return; }
            HostLoop.OnComponentDestroyed(this);
            __gameObject?.RemoveComponent(this);
            MarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        bool __enabled = true;
        internal bool __notifiedEnabled;
        public bool enabled
        {
            get => __enabled;
            set { if (__enabled == value) return; __enabled = value; if (gameObject != null) HostLoop.Activate(gameObject); }
        }
        public bool isActiveAndEnabled => IsAlive(this) && __enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool __awoken, __started;
        internal readonly List<Coroutine> __coroutines = new List<Coroutine>();
        public MonoBehaviour() { }
        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (gameObject == null || !gameObject.activeInHierarchy)
                throw new Exception("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            var co = new Coroutine(this, routine, null);
            __coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = HostLoop.FindMethod(GetType(), methodName) ?? throw new MissingMethodException(GetType().Name, methodName);
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var co = StartCoroutine(e); co.__methodName = methodName; return co;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.Stop(); __coroutines.Remove(routine); } }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in __coroutines.Where(c => c.__routine == routine).ToArray()) StopCoroutine(c); }
        public void StopCoroutine(string methodName) { foreach (var c in __coroutines.Where(c => c.__methodName == methodName).ToArray()) StopCoroutine(c); }
        public void StopAllCoroutines() { foreach (var c in __coroutines.ToArray()) c.Stop(); __coroutines.Clear(); }

        public void Invoke(string methodName, float time) => HostLoop.ScheduleInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => HostLoop.ScheduleInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => HostLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => HostLoop.CancelInvoke(this, methodName);
        public bool IsInvoking() => HostLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => HostLoop.IsInvoking(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            HostLoop.CallIfPresent(so, "Awake");
            HostLoop.CallIfPresent(so, "OnEnable");
            return so;
        }
        public static ScriptableObject CreateInstance(string className) { var t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null) ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } }).FirstOrDefault(x => x.Name == className); return t == null ? null : CreateInstance(t); }
        public void SetDirty() { }
    }

    // Makes copies for Object.Instantiate: a GameObject is copied with its hierarchy and components, and
    // references inside the copied hierarchy point at the copies, as Unity does.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var c = original.CloneSelf(); c.name = original.name + "(Clone)"; return c;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(srcGo, map);
            copy.name = srcGo.name + "(Clone)";
            var src = srcGo.transform;
            var ct = copy.transform;
            if (pos.HasValue)
            {
                ct.SetParent(parent, false);
                ct.position = pos.Value; ct.rotation = rot ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                if (worldStays) { ct.SetParent(parent, false); ct.position = src.position; ct.rotation = src.rotation; }
                else ct.SetParent(parent, false);
            }
            else { ct.localPosition = src.position; ct.localRotation = src.rotation; ct.localScale = src.localScale; }
            // Copy the field values, remapping references into the copied hierarchy.
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
            foreach (var kv in map.ToArray()) if (kv.Value is GameObject g) g.__awoken = false;
            HostLoop.Activate(copy);
            return original is GameObject ? copy : (Object)map[original];
        }
        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var prev = src.activeSelf;
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.__awoken = true; // suppress Awake until the fields are copied
            go.SetActive(false);
            go.layer = src.layer; go.tag = src.tag; go.hideFlags = src.hideFlags;
            map[src] = go; map[src.transform] = go.transform;
            var t = go.transform; var s = src.transform;
            t.__localPosition = s.__localPosition; t.__localRotation = s.__localRotation; t.__localScale = s.__localScale;
            if (s is RectTransform sr && t is RectTransform tr) tr.CopyRect(sr);
            foreach (var c in src.__components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var prevPending = Component.s_Pending; Component.s_Pending = go;
                Component nc;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); } finally { Component.s_Pending = prevPending; }
                nc.__gameObject = go;
                go.__components.Add(nc);
                map[c] = nc;
            }
            foreach (var ch in s.__children.ToArray())
            {
                var cg = CopyTree(ch.gameObject, map);
                cg.transform.__parent = t; t.__children.Add(cg.transform);
            }
            go.SetActiveSilently(prev);
            return go;
        }
        static readonly HashSet<string> Skip = new HashSet<string> { "__gameObject", "__coroutines", "__awoken", "__started", "__notifiedEnabled", "__destroyed", "__id" };
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (var type = src.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (Skip.Contains(f.Name) || f.IsInitOnly && f.FieldType == typeof(List<Coroutine>)) continue;
                    var v = f.GetValue(src);
                    if (v != null && map.TryGetValue(v, out var mapped)) v = mapped;
                    else if (v is Array arr && arr.GetType().GetElementType().IsValueType) v = arr.Clone();
                    f.SetValue(dst, v);
                }
        }
    }
}
