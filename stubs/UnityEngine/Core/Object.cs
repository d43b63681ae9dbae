// Stand-in for UnityEngine (the Unity engine): Object lifetime (fake null, Destroy, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objName = "";
        internal bool destroyed;

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) { bool an = Dead(a), bn = Dead(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;

        internal Object CloneRaw() { var o = (Object)MemberwiseClone(); o.id = ++nextId; return o; }

        // ---- destruction ----
        internal static readonly List<(float at, Object obj)> Delayed = new();
        /// <summary>
        /// Unity delays Destroy until after the current Update loop. This stub destroys at once, so
        /// the object already reads as null right after the call.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        public static void Destroy(Object obj, float t) { if (t <= 0f) DestroyImmediate(obj); else if (!Dead(obj)) Delayed.Add((Time.time + t, obj)); }
        public static void DestroyImmediate(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) DestroyImmediate(t.gameObject);
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }
        // ---- instantiation ----
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Unity places the copy before its Awake runs.
            return (T)Clone(original, null, position, rotation);
        }

        static Object Clone(Object orig, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            if (Dead(orig)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(orig is GameObject) && !(orig is Component))
            {
                var o = orig.CloneRaw(); map[orig] = o; FixFields(o, map); o.name = orig.name + "(Clone)"; return o;
            }
            var src = orig is GameObject sg ? sg : ((Component)orig).gameObject;
            var copy = src.CopyTree(map);
            foreach (var v in new List<object>(map.Values)) if (v is Component c) FixFields(c, map);
            copy.name = src.name + "(Clone)";
            GameObject.Roots.Add(copy);
            if (parent != null) copy.transform.SetParent(parent, false);
            else { copy.transform.localPosition = position ?? src.transform.position; copy.transform.localRotation = rotation ?? src.transform.rotation; }
            if (copy.activeInHierarchy) copy.WakeTree();
            return orig is GameObject ? copy : (Object)map[orig];
        }

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly HashSet<Type> baseTypes = new() { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject) };

        // Re-points references to the source's own objects and deep-copies serialized data (arrays, lists,
        // dictionaries, [Serializable] classes), as Unity's serializer does on Instantiate.
        static void FixFields(object obj, Dictionary<object, object> map)
        {
            for (var t = obj.GetType(); t != null && !baseTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType) continue;
                    var v = f.GetValue(obj);
                    var n = Copy(v, map);
                    if (!ReferenceEquals(v, n)) f.SetValue(obj, n);
                }
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v is Type || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var m)) return m;
            if (v is Object) return v;
            if (v is Events.UnityEventBase e) return map[v] = e.CloneFor(map);
            var t = v.GetType();
            if (v is Array a)
            {
                if (a.Rank != 1) return v;
                var b = (Array)a.Clone(); map[v] = b;
                for (int i = 0; i < b.Length; i++) b.SetValue(Copy(a.GetValue(i), map), i);
                return b;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                if (v is IList l) { var n = (IList)Activator.CreateInstance(t); map[v] = n; foreach (var x in l) n.Add(Copy(x, map)); return n; }
                if (v is IDictionary d) { var n = (IDictionary)Activator.CreateInstance(t); map[v] = n; foreach (DictionaryEntry x in d) n[x.Key] = Copy(x.Value, map); return n; }
                return v;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true)
            {
                var c = memberwise.Invoke(v, null); map[v] = c; FixFields(c, map); return c;
            }
            return v;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            // Unity also sends OnEnable to a new ScriptableObject after Awake; this stub sends
            // only Awake.
            Messages.Call(o, "Awake");
            return o;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
        public static void LogException(Exception e) => System.Console.Error.WriteLine(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
    }

    // Calls Unity messages (Awake, Start, Update, ...) by reflection, private ones included, as Unity does.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new();
        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return cache[(type, name)] = m;
        }
        internal static bool Has(object o, string name) => Find(o.GetType(), name) != null;
        internal static void Call(object o, string name)
        {
            var m = Find(o.GetType(), name);
            if (m == null) return;
            try { m.Invoke(o, null); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
