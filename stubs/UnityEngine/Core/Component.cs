// Stand-in for Unity's Component and Behaviour (UnityEngine core module).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;

        /// <summary>Called right after the component is added (and after a clone's fields are copied).</summary>
        internal virtual void OnStandInAdded() { }
        /// <summary>Called when the component is destroyed.</summary>
        internal virtual void OnStandInDestroyed() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            go.BroadcastMessage(methodName, value, options);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole GameObject, while Unity refuses to
            // destroy a Transform, logs an error and leaves the object as it is.
            if (this is Transform) { go.DestroyNow(); return; }
            if (this is Behaviour b && go.activeInHierarchy) b.Deactivate();
            DestroyComponent(true);
        }

        internal void DestroyComponent(bool detach)
        {
            if (this is MonoBehaviour mb) mb.OnDestroyed();
            OnStandInDestroyed();
            if (detach) go.components.Remove(this);
            base.DestroyNow();
        }
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awoken, isEnabledNow;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (!go.activeInHierarchy || !awoken) return;
                if (value) { isEnabledNow = true; Messages.Call(this, "OnEnable"); }
                else { isEnabledNow = false; Messages.Call(this, "OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => enabledValue && go.activeInHierarchy && !destroyed;

        /// <summary>The object became active in the hierarchy (or the component was added to an active one).</summary>
        internal void Activate()
        {
            if (!awoken) { awoken = true; Messages.Call(this, "Awake"); }
            if (enabledValue && !isEnabledNow && !destroyed && go.activeInHierarchy) { isEnabledNow = true; Messages.Call(this, "OnEnable"); }
        }

        internal void Deactivate()
        {
            if (isEnabledNow) { isEnabledNow = false; Messages.Call(this, "OnDisable"); }
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
    }
}
