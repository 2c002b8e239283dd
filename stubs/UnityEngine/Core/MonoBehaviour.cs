// Stand-in for Unity's MonoBehaviour (UnityEngine core module): script messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of the game's scripts.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<(string method, float at, float repeat)> invokes = new List<(string, float, float)>();

        public MonoBehaviour() { all.Add(this); }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Advance();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Messages.Find(GetType(), methodName).Invoke(this, null));
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in coroutines.Where(c => c.Runs(routine)).ToList()) c.Stop(); }
        public void StopAllCoroutines() { foreach (var c in coroutines.ToList()) c.Stop(); }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);

        /// <summary>Runs the Invokes that are due.</summary>
        internal void RunInvokes()
        {
            for (int i = 0; i < invokes.Count; i++)
            {
                var inv = invokes[i];
                if (inv.at > Time.time) continue;
                // A repeat rate of zero, or any rate below 0.0001, is raised to 0.0001 here, so
                // the call comes every frame. Unity treats zero as a single Invoke and throws for
                // rates between zero and 0.00001.
                if (inv.repeat >= 0) invokes[i] = (inv.method, inv.at + Mathf.Max(inv.repeat, 0.0001f), inv.repeat);
                else invokes.RemoveAt(i--);
                Messages.Call(this, inv.method);
                if (destroyed) return;
            }
        }

        internal void OnDestroyed()
        {
            if (awoken) Messages.Call(this, "OnDestroy");
            StopAllCoroutines();
            invokes.Clear();
            all.Remove(this);
        }
    }

    /// <summary>Finds and calls script methods by name, as Unity's messages do.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The method of that name; of overloads, the one taking an argument when withArg (SendMessage with a value), else the one without.</summary>
        internal static MethodInfo Find(Type type, string name, bool withArg = false)
        {
            string key = withArg ? name + "(arg)" : name;
            if (cache.TryGetValue((type, key), out var m)) return m;
            for (var t = type; t != null && m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => withArg ? -x.GetParameters().Length : x.GetParameters().Length).FirstOrDefault();
            return cache[(type, key)] = m;
        }

        /// <summary>Calls the method (with the argument when it takes one); an IEnumerator result runs as a coroutine.</summary>
        internal static bool Call(Behaviour target, string name, object arg = null, bool withArg = false)
        {
            var m = Find(target.GetType(), name, withArg && arg != null);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                var result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }
    }
}
