// Stand-in for UnityEngine (the Unity engine): GameObject, Component, Transform hierarchy, behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    // List lookups by reference (Object.Equals follows Unity's fake-null rule, so destroyed objects compare equal).
    internal static class Refs
    {
        internal static int IndexOf<T>(List<T> l, T x) where T : class { for (int i = 0; i < l.Count; i++) if (ReferenceEquals(l[i], x)) return i; return -1; }
        internal static void Remove<T>(List<T> l, T x) where T : class { int i = IndexOf(l, x); if (i >= 0) l.RemoveAt(i); }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Roots = new();
        internal readonly List<Component> comps = new();
        bool selfActive = true;
        public int layer;

        GameObject(bool bare) { }
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform(); t.go = this; comps.Add(t);
            Roots.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

        public Transform transform => (Transform)comps[0];
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && selfActive && (transform.par == null || transform.par.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            // Only Awake is run here, and OnEnable and OnDisable are never sent. Unity calls
            // OnEnable when an object becomes active and OnDisable when it becomes inactive.
            if (value && activeInHierarchy) WakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return type == typeof(RectTransform) ? EnsureRect() : transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            if (c is EventSystems.UIBehaviour) EnsureRect();
            comps.Add(c);
            if (activeInHierarchy) c.Wake();
            return c;
        }

        internal RectTransform EnsureRect()
        {
            if (comps[0] is RectTransform r) return r;
            var old = (Transform)comps[0];
            r = new RectTransform { go = this, par = old.par, kids = old.kids, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            if (old.par != null) old.par.kids[Refs.IndexOf(old.par.kids, old)] = r;
            foreach (var k in r.kids) k.par = r;
            comps[0] = r; old.destroyed = true;
            return r;
        }

        public T GetComponent<T>() { foreach (var c in comps) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
        public T[] GetComponents<T>() { var r = new List<T>(); foreach (var c in comps) if (c is T t && !c.destroyed) r.Add(t); return r.ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive) { foreach (var t in GetComponentsInChildren<T>(includeInactive)) return t; return default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, includeInactive, r);
            return r.ToArray();
        }
        static void Collect<T>(GameObject g, bool inactive, List<T> r)
        {
            if (!inactive && !g.selfActive) return;
            foreach (var c in g.comps) if (c is T t && !c.destroyed) r.Add(t);
            foreach (var k in g.transform.kids.ToArray()) Collect(k.gameObject, inactive, r);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.par)
                if (t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Unity's CreatePrimitive adds a MeshFilter with the shape's mesh and a collider
            // matching the shape, such as a BoxCollider for a cube. This stub adds no mesh and the
            // same capsule-shaped Collider for every primitive type.
            g.AddComponent<Collider>();
            return g;
        }

        // Every live component of type T on an active GameObject (Unity's Object.FindObjectsOfType).
        public static T[] FindObjectsOfType<T>() { var r = new List<T>(); foreach (var g in Walk(false)) r.AddRange(g.GetComponents<T>()); return r.ToArray(); }

        // Every live GameObject, depth first in hierarchy order (only active ones unless includeInactive).
        internal static List<GameObject> Walk(bool includeInactive)
        {
            var r = new List<GameObject>();
            void Visit(GameObject g) { if (g.destroyed || (!includeInactive && !g.selfActive)) return; r.Add(g); foreach (var k in g.transform.kids.ToArray()) Visit(k.gameObject); }
            foreach (var g in Roots.ToArray()) Visit(g);
            return r;
        }

        // Runs Awake on every component not yet awake in the active part of this subtree.
        internal void WakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var c in comps.ToArray()) if (!c.destroyed) c.Wake();
            foreach (var k in transform.kids.ToArray()) k.gameObject.WakeTree();
        }

        internal GameObject CopyTree(Dictionary<object, object> map)
        {
            var g = new GameObject(true) { name = name, layer = layer, selfActive = selfActive };
            map[this] = g;
            foreach (var c in comps)
            {
                if (c.destroyed) continue;
                var n = (Component)c.CloneRaw();
                n.go = g; n.ResetClone();
                g.comps.Add(n); map[c] = n;
            }
            foreach (var k in transform.kids)
            {
                var kg = k.gameObject.CopyTree(map);
                kg.transform.par = g.transform; g.transform.kids.Add(kg.transform);
            }
            return g;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (var k in transform.kids.ToArray()) k.gameObject.DestroyTree();
            foreach (var c in comps.ToArray()) if (!c.destroyed) c.DestroyComponent();
            destroyed = true;
            transform.destroyed = true;
            if (transform.par != null) Refs.Remove(transform.par.kids, transform); else Refs.Remove(Roots, this);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

        internal virtual void ResetClone() => awoken = false;
        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            if (this is MonoBehaviour) Messages.Call(this, "Awake");
        }
        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (awoken && this is MonoBehaviour) Messages.Call(this, "OnDestroy");
            destroyed = true;
            if (!(this is Transform)) Refs.Remove(go.comps, this);
        }
    }

    public class Behaviour : Component
    {
        bool on = true;
        /// <summary>
        /// The flag is only stored and nothing is called. Unity calls OnEnable or OnDisable when
        /// this changes on an active object.
        /// </summary>
        public bool enabled { get => on; set => on = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal override void ResetClone() { base.ResetClone(); started = false; }
        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
    }

    public class Transform : Component
    {
        internal Transform par;
        internal List<Transform> kids = new();
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        // World values: the parent's position, rotation and scale applied to the local ones.
        Vector3 Lossy => par == null ? localScale : Vector3.Scale(par.Lossy, localScale);
        public Vector3 position
        {
            get => par == null ? localPosition : par.position + par.rotation * Vector3.Scale(par.Lossy, localPosition);
            set
            {
                if (par == null) { localPosition = value; return; }
                var s = par.Lossy; var l = Quaternion.Inverse(par.rotation) * (value - par.position);
                localPosition = new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
            }
        }
        public Quaternion rotation
        {
            get => par == null ? localRotation : par.rotation * localRotation;
            set => localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent => par;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            Vector3 wp = position; Quaternion wr = rotation;
            if (par != null) Refs.Remove(par.kids, this); else Refs.Remove(GameObject.Roots, gameObject);
            par = Dead(p) ? null : p;
            if (par != null) par.kids.Add(this); else GameObject.Roots.Add(gameObject);
            if (worldPositionStays) { position = wp; rotation = wr; }
            gameObject.WakeTree();
        }
        /// <summary>
        /// A root transform is left where it is here, while Unity moves it to the end of the
        /// scene's root order.
        /// </summary>
        public void SetAsLastSibling() { if (par != null) { Refs.Remove(par.kids, this); par.kids.Add(this); } }
        internal override void ResetClone() { base.ResetClone(); kids = new List<Transform>(); par = null; }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        // offsetMin/offsetMax are the lower-left and upper-right corners relative to the anchors (Unity's formulas).
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }
}
