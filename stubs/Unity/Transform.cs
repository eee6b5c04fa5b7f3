// Stand-in for UnityEngine.Transform: a real hierarchy with local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 __localPosition = Vector3.zero;
        internal Quaternion __localRotation = Quaternion.identity;
        internal Vector3 __localScale = Vector3.one;
        internal Transform __parent;
        internal readonly List<Transform> __children = new List<Transform>();

        protected Transform() { }

        internal void TakeOver(Transform old)
        {
            __localPosition = old.__localPosition; __localRotation = old.__localRotation; __localScale = old.__localScale;
            __parent = old.__parent;
            if (__parent != null) { int i = __parent.__children.IndexOf(old); if (i >= 0) __parent.__children[i] = this; }
            __children.AddRange(old.__children);
            foreach (var c in __children) c.__parent = this;
            old.__children.Clear(); old.__parent = null;
        }

        public bool hasChanged { get; set; }
        public int hierarchyCapacity { get; set; } = 1;
        public int hierarchyCount => 1 + __children.Sum(c => c.hierarchyCount);

        public Vector3 localPosition { get => EffLocalPos; set { SetEffLocalPos(value); hasChanged = true; } }
        // A RectTransform places itself from its anchors; a plain Transform keeps its own local position.
        internal virtual Vector3 EffLocalPos => __localPosition;
        internal virtual void SetEffLocalPos(Vector3 v) => __localPosition = v;
        public Quaternion localRotation { get => __localRotation; set { __localRotation = Quaternion.Normalize(value); hasChanged = true; } }
        public Vector3 localScale { get => __localScale; set { __localScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => __localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => __parent == null ? EffLocalPos : __parent.TransformPoint(EffLocalPos);
            set => localPosition = __parent == null ? value : __parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => __parent == null ? __localRotation : __parent.rotation * __localRotation;
            set => localRotation = __parent == null ? value : Quaternion.Inverse(__parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            // Multiplies the local scales component by component up the chain and ignores parent
            // rotations. Unity's lossyScale comes from the full transform matrix, so a rotated
            // parent with non-uniform scale gives a different result here.
            get { var s = __localScale; for (var p = __parent; p != null; p = p.__parent) s = Vector3.Scale(s, p.__localScale); return s; }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Transform parent { get => __parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.__parent != null) t = t.__parent; return t; } }
        public int childCount => __children.Count;
        public Transform GetChild(int index) { if (index < 0 || index >= __children.Count) throw new UnityException("Transform child out of bounds"); return __children[index]; }
        public IEnumerator GetEnumerator() => __children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            for (var a = p; a != null; a = a.__parent) if (a == this) return; // would form a cycle
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            if (__parent != null) __parent.__children.Remove(this);
            __parent = (object)p == null || p.__destroyed ? null : p;
            if (__parent != null) __parent.__children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = __parent == null ? Vector3.one : __parent.lossyScale;
                __localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
            }
            hasChanged = true;
            if (gameObject != null) HostLoop.Activate(gameObject);
        }
        public void DetachChildren() { foreach (var c in __children.ToArray()) c.SetParent(null, true); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.__parent) if (t == p) return true; return false; }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { t = t.__parent; if (t == null) return null; continue; }
                t = t.__children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string n) => Find(n);

        /// <summary>
        /// A root gives 0 in this stub, unlike Unity, which returns its index among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => __parent == null ? 0 : __parent.__children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // A root is left in place here, whereas Unity reorders it among the scene's root
            // objects.
            if (__parent == null) return;
            var l = __parent.__children; l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // Point/vector conversions walk the chain of local transforms.
        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t != null; t = t.__parent) p = t.__localRotation * Vector3.Scale(t.__localScale, p) + t.EffLocalPos;
            return p;
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var chain = Chain();
            for (int i = chain.Count - 1; i >= 0; i--) { var t = chain[i]; p = InvScale(t.__localScale, Quaternion.Inverse(t.__localRotation) * (p - t.EffLocalPos)); }
            return p;
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v)
        {
            for (var t = this; t != null; t = t.__parent) v = t.__localRotation * Vector3.Scale(t.__localScale, v);
            return v;
        }
        public Vector3 TransformVector(float x, float y, float z) => TransformVector(new Vector3(x, y, z));
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var chain = Chain();
            for (int i = chain.Count - 1; i >= 0; i--) { var t = chain[i]; v = InvScale(t.__localScale, Quaternion.Inverse(t.__localRotation) * v); }
            return v;
        }
        public Vector3 InverseTransformVector(float x, float y, float z) => InverseTransformVector(new Vector3(x, y, z));
        List<Transform> Chain() { var l = new List<Transform>(); for (var t = this; t != null; t = t.__parent) l.Add(t); return l; }
        static Vector3 InvScale(Vector3 s, Vector3 v) => new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(EffLocalPos, __localRotation, __localScale); return __parent == null ? m : __parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }
        public void GetPositionAndRotation(out Vector3 p, out Quaternion r) { p = position; r = rotation; }
        public void GetLocalPositionAndRotation(out Vector3 p, out Quaternion r) { p = EffLocalPos; r = __localRotation; }

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) { if (relativeTo == Space.World) position += t; else position += TransformDirection(t); }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 t, Transform relativeTo) { if (relativeTo) position += relativeTo.TransformDirection(t); else position += t; }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = __localRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) rotation = rotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public class UnityException : Exception { public UnityException() { } public UnityException(string m) : base(m) { } }
}
