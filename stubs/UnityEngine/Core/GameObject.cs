// Stand-in for Unity's GameObject (UnityEngine core module): components, active state, tags, layers, messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    /// <summary>An object in a scene: holds a Transform and other components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        internal SceneManagement.Scene sceneValue;
        public int layer;
        public string tag = "Untagged";
        public bool isStatic;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            sceneValue = SceneManagement.SceneManager.currentScene;
            components.Add(new Transform { go = this });
            foreach (var t in types) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool silent;

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            var before = HierarchyStates();
            activeSelfValue = value;
            ApplyActivation(before);
        }

        /// <summary>Active-in-hierarchy of this object and all below it, to compare after a change.</summary>
        internal List<(GameObject go, bool active)> HierarchyStates() =>
            transform.SelfAndDescendants().Select(t => (t.gameObject, t.gameObject.activeInHierarchy)).ToList();

        internal static void ApplyActivation(List<(GameObject go, bool active)> before)
        {
            foreach (var (go, was) in before)
            {
                bool now = go.activeInHierarchy;
                if (now == was || go.destroyed || go.silent) continue;
                foreach (var c in go.components.ToList())
                    if (c is Behaviour b) { if (now) b.Activate(); else b.Deactivate(); }
            }
        }

        public bool CompareTag(string t) => tag == t;
        public SceneManagement.Scene scene => sceneValue;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            c.name = name;
            FillSerializedDefaults(c);
            components.Add(c);
            c.OnStandInAdded();
            if (!silent && activeInHierarchy && c is Behaviour b) b.Activate();
            return c;
        }

        /// <summary>As Unity's serializer does: null public or [SerializeField] lists, arrays and [Serializable] objects become empty ones.</summary>
        internal static void FillSerializedDefaults(object o, int depth = 0)
        {
            foreach (var f in AllFields(o.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsInitOnly || f.IsNotSerialized) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
                else if (depth < 7 && t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
                         && t.IsDefined(typeof(SerializableAttribute), false))
                {
                    // As Unity's serializer, a class without a parameterless constructor is made without one.
                    var v = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t)
                        : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                    FillSerializedDefaults(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T);
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T found) return found;
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.components.OfType<T>());
            return list.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Messages go to every script here even when the object is inactive, while Unity sends
            // no message to an inactive GameObject.
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb && !c.destroyed) received |= Messages.Call(mb, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, because each object is sent DontRequireReceiver. No
            // error is logged when nothing receives the message, whereas Unity logs one under
            // RequireReceiver.
            foreach (var t in transform.SelfAndDescendants().ToList())
                if (t.gameObject.activeInHierarchy) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name) =>
            live.OfType<GameObject>().FirstOrDefault(g => g.activeInHierarchy && (g.name == name || name.Contains('/') && g.transform.PathEndsWith(name)));
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => live.OfType<GameObject>().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => live.OfType<GameObject>().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        public static void FindGameObjectsWithTag(string tag, List<GameObject> results) { results.Clear(); results.AddRange(FindGameObjectsWithTag(tag)); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.Children().ToList()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToList())
            {
                if (wasActive && c is Behaviour b) b.Deactivate();
                c.DestroyComponent(false);
            }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            base.DestroyNow();
        }

        /// <summary>Copies this hierarchy without running any message; the map pairs originals with copies.</summary>
        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name) { layer = layer, tag = tag, activeSelfValue = activeSelfValue, silent = true };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var c in components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.go = copy;
                cc.name = copy.name;
                if (c is Behaviour b) ((Behaviour)cc).enabledValue = b.enabledValue;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in transform.Children())
            {
                var cchild = child.gameObject.CloneHierarchy(map);
                cchild.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>After a clone's fields are copied: give it the current scene and wake its components.</summary>
        internal void ActivateClone(Dictionary<Object, Object> map)
        {
            var all = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            // This runs after CloneObject has called SetParent, so every copied object takes the
            // current scene even when Instantiate gave a parent in another scene; in Unity a child
            // always shares its parent's scene.
            foreach (var g in all) { g.silent = false; g.sceneValue = SceneManagement.SceneManager.currentScene; }
            foreach (var g in all)
                foreach (var c in g.components.ToList())
                {
                    c.OnStandInAdded();
                    if (g.activeInHierarchy && c is Behaviour b && !c.destroyed) b.Activate();
                }
        }
    }
}
