// Stand-in for Unity's Object (UnityEngine core module): identity, destroy, instantiate and find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    /// <summary>Base of every engine object: a name, an id, and "null" once destroyed.</summary>
    public class Object
    {
        static int nextId = 1;
        internal static readonly List<Object> live = new List<Object>();
        static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();

        readonly int id = nextId++;
        internal bool destroyed;
        string objectName = "";
        public HideFlags hideFlags;

        public Object() { live.Add(this); }

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : objectName;
            set { if (this is Component c && c.go != null) c.go.name = value; else objectName = value; }
        }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) pendingDestroys.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) { if (obj) obj.DestroyNow(); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go) go.transform.root.gameObject.sceneValue = SceneManagement.SceneManager.dontDestroyScene;
        }

        internal virtual void DestroyNow() { destroyed = true; live.Remove(this); }

        /// <summary>Runs the destroys that are due: called by the loop at the end of each frame.</summary>
        internal static void RunPendingDestroys()
        {
            foreach (var p in pendingDestroys.Where(p => p.at <= Time.time).ToList())
            {
                pendingDestroys.Remove(p);
                if (p.obj) p.obj.DestroyNow();
            }
        }

        internal static void ResetAll()
        {
            pendingDestroys.Clear();
            foreach (var go in live.OfType<GameObject>().Where(g => g.transform.parent == null).ToList()) if (go) go.DestroyNow();
            foreach (var o in live.ToList()) o.destroyed = true;
            live.Clear();
        }

        /// <summary>Every live object of a type, inactive ones included (stand-in helper).</summary>
        internal static List<T> AllLive<T>() where T : class => live.OfType<T>().ToList();

        static bool IsFound(Object o, bool includeInactive)
        {
            if (o is Component c) return includeInactive || c.gameObject.activeInHierarchy;
            if (o is GameObject g) return includeInactive || g.activeInHierarchy;
            return true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            live.OfType<T>().FirstOrDefault(o => IsFound(o, includeInactive));
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object =>
            FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            live.OfType<T>().Where(o => IsFound(o, includeInactive)).ToArray();
        /// <summary>
        /// The sort mode is ignored, and results always come in the order the objects were created,
        /// while Unity sorts them by instance ID when asked to.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode mode) where T : Object =>
            FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindObjectOfType(Type type) => live.FirstOrDefault(o => type.IsInstanceOfType(o) && IsFound(o, false));
        public static Object[] FindObjectsOfType(Type type) => live.Where(o => type.IsInstanceOfType(o) && IsFound(o, false)).ToArray();

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)CloneObject(original, parent, null, null, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)CloneObject(original, null, position, rotation, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)CloneObject(original, parent, position, rotation, true);
        public static Object Instantiate(Object original) => CloneObject(original, null, null, null, false);

        static Object CloneObject(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType());
                // Every instance field is copied here, private and [NonSerialized] ones included,
                // and lists, arrays and referenced objects are shared with the original. Unity
                // copies only serialized fields and gives the copy its own lists and arrays.
                foreach (var f in AllFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject sourceGo = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var clone = sourceGo.CloneHierarchy(map);
            clone.name = sourceGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.ActivateClone(map);
            return original is Component ? map[original] : clone;
        }

        internal static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
            || f.DeclaringType.Assembly == typeof(Object).Assembly;

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in AllFields(src.GetType()))
            {
                if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Behaviour) || f.DeclaringType == typeof(MonoBehaviour)) continue;
                if (!IsSerialized(f)) continue;
                f.SetValue(dst, CopyValue(f.GetValue(src), map, f.DeclaringType.Assembly == typeof(Object).Assembly));
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool shallow)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            // A null array, list or [Serializable] object stays null in the clone here, while
            // Unity's serializer gives the clone an empty array or list or a new object.
            if (v == null || shallow) return v;
            var t = v.GetType();
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, false), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, map, false));
                return copy;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t))
            {
                var copy = Activator.CreateInstance(t);
                // Private fields without [SerializeField], and readonly ones, are copied here too.
                // Unity's serializer copies only public or [SerializeField] fields of a nested
                // object and leaves the rest as the new object's constructor set them.
                foreach (var f in AllFields(t)) if (!f.IsNotSerialized) f.SetValue(copy, CopyValue(f.GetValue(v), map, false));
                return copy;
            }
            return v;
        }
    }
}
