// Stand-in for Unity's SceneManagement: scenes are built by callbacks the host registers, not read from scene files.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>A scene: its build index and name.</summary>
    public struct Scene
    {
        internal int index;
        internal string sceneName;
        public int buildIndex => index;
        public string name => sceneName;
        public bool isLoaded => IsValid();
        public bool IsValid() => sceneName != null;
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return Object.AllLive<GameObject>().Where(g => g.transform.parent == null && g.scene.index == self.index && g.scene.sceneName == self.sceneName).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.index == b.index && a.sceneName == b.sceneName;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => index;
    }

    /// <summary>Loads scenes by build index: what is not kept across loads is destroyed, then the scene's registered builder runs.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> registered = new Dictionary<int, (string, Action)>();
        internal static Scene currentScene;
        internal static readonly Scene dontDestroyScene = new Scene { index = -1, sceneName = "DontDestroyOnLoad" };
        static int? pending;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host side: what a scene holds, built in code since no scene file is read.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) => registered[buildIndex] = (name, build);

        public static Scene GetActiveScene() => currentScene;

        /// <summary>As in Unity, the load takes place at the start of the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => pending = sceneBuildIndex;
        public static void LoadScene(string sceneName) =>
            pending = registered.Where(p => p.Value.name == sceneName).Select(p => (int?)p.Key).FirstOrDefault();

        /// <summary>Loads a scene now (the host's first load, and pending loads at the start of a frame).</summary>
        public static void LoadNow(int buildIndex)
        {
            pending = null;
            foreach (var go in Object.AllLive<GameObject>().Where(g => g.transform.parent == null && g.scene != dontDestroyScene))
                if (go) go.DestroyNow();
            currentScene = new Scene { index = buildIndex, sceneName = registered.TryGetValue(buildIndex, out var r) ? r.name : "Scene" + buildIndex };
            r.build?.Invoke();
            sceneLoaded?.Invoke(currentScene, LoadSceneMode.Single);
        }

        internal static void LoadPending() { if (pending.HasValue) LoadNow(pending.Value); }

        internal static void Reset()
        {
            pending = null;
            currentScene = default;
            registered.Clear();
            sceneLoaded = null;
        }
    }
}
