// Stand-in for the Unity engine's scenes: a scene is built by a builder the host registered under its name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handleValue;

        internal SceneManager.SceneData Data => SceneManager.Get(handleValue);

        public int handle => handleValue;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        /// <summary>
        /// Made from the scene name alone, whereas Unity gives the scene's actual asset path.
        /// </summary>
        public string path => Data == null ? null : "Assets/Scenes/" + Data.name + ".unity";
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public bool isDirty => false;
        public int rootCount => Data?.roots.Count ?? 0;
        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects() => Data?.roots.ToArray() ?? Array.Empty<GameObject>();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => handleValue == other.handleValue;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handleValue;
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public string name;
            public int handle, buildIndex;
            public bool loaded;
            public readonly List<GameObject> roots = new List<GameObject>();
        }

        static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
        static readonly List<string> buildOrder = new List<string>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static SceneData dontDestroy, active;
        static int nextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Registers how the scene of that name is built, in build-settings order.</summary>
        public static void RegisterScene(string name, Action<Scene> build)
        {
            if (!builders.ContainsKey(name)) buildOrder.Add(name);
            builders[name] = build;
        }

        public static int sceneCount => scenes.Count(s => s.loaded);
        public static int sceneCountInBuildSettings => buildOrder.Count;

        internal static SceneData Get(int handle) => handle == 0 ? null : scenes.FirstOrDefault(s => s.handle == handle) ?? (dontDestroy?.handle == handle ? dontDestroy : null);

        static SceneData Active => active ??= NewScene("Untitled", -1);

        static SceneData NewScene(string name, int buildIndex)
        {
            var data = new SceneData { name = name, handle = ++nextHandle, buildIndex = buildIndex, loaded = true };
            scenes.Add(data);
            return data;
        }

        static Scene Wrap(SceneData d) => new Scene { handleValue = d?.handle ?? 0 };

        public static Scene GetActiveScene() => Wrap(Active);
        public static Scene GetSceneAt(int index) => Wrap(scenes.Where(s => s.loaded).ElementAtOrDefault(index));
        public static Scene GetSceneByName(string name) => Wrap(scenes.FirstOrDefault(s => s.name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => Wrap(scenes.FirstOrDefault(s => s.buildIndex == buildIndex));

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.loaded || d == dontDestroy) return false;
            Scene previous = Wrap(active);
            active = d;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene CreateScene(string sceneName) => Wrap(NewScene(sceneName, -1));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null || scene.Data == null) return;
            Forget(go);
            go.sceneValue = scene;
            scene.Data.roots.Add(go);
        }

        // ---- loading ----
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        /// <summary>
        /// Returns an invalid scene (handle 0) here; Unity returns the scene being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadScene(sceneName, parameters.loadSceneMode); return default; }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Exists(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings"); return; }
            pending.Add((sceneName, mode, null));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Exists(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings"); return null; }
            var op = new AsyncOperation();
            // Progress is 0.9 from the start and the operation completes only in
            // ProcessPendingLoads; in Unity progress rises toward 0.9 while the scene loads.
            op.progress = 0.9f;
            pending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        /// <summary>
        /// The options are ignored here; in Unity, UnloadAllEmbeddedSceneObjects also unloads the
        /// objects embedded in the scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.loaded || d == dontDestroy) return null;
            var op = new AsyncOperation();
            Unload(d);
            op.Complete();
            return op;
        }

        [Obsolete] public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;

        static bool Exists(string name) => name != null && builders.ContainsKey(name);
        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < buildOrder.Count ? buildOrder[buildIndex] : null;

        internal static void ProcessPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode, op) = pending[0];
                pending.RemoveAt(0);
                if (op != null && !op.allowSceneActivation) { pending.Add((name, mode, op)); return; }
                Load(name, mode);
                op?.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData d in scenes.Where(s => s.loaded).ToList()) Unload(d);
            SceneData data = NewScene(name, buildOrder.IndexOf(name));
            Scene scene = Wrap(data);
            SceneData previous = active;
            active = data;
            using (EngineLoop.DeferAwake())
            {
                builders[name](scene);
                foreach (GameObject go in AllObjects().Where(g => g.scene == scene))
                    foreach (Component c in go.ComponentsSnapshot())
                        if (c is MonoBehaviour) SerializedFields.InitNulls(c);
            }
            if (mode == LoadSceneMode.Additive && previous != null && previous.loaded) active = previous;
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            sceneLoaded?.Invoke(scene, mode);
            if (active != previous) activeSceneChanged?.Invoke(Wrap(previous), Wrap(active));
        }

        static void Unload(SceneData d)
        {
            foreach (GameObject go in d.roots.ToList()) go.DestroyNow();
            d.loaded = false;
            scenes.Remove(d);
            if (active == d) active = scenes.FirstOrDefault(s => s.loaded);
            sceneUnloaded?.Invoke(Wrap(d));
        }

        // ---- object bookkeeping ----
        internal static void Adopt(GameObject go)
        {
            SceneData d = Get(go.sceneValue.handleValue);
            if (d == null || !d.loaded) { d = Active; go.sceneValue = Wrap(d); }
            if (!d.roots.Contains(go)) d.roots.Add(go);
        }

        internal static void Forget(GameObject go) => Get(go.sceneValue.handleValue)?.roots.Remove(go);

        internal static int RootIndex(GameObject go) => Get(go.sceneValue.handleValue)?.roots.IndexOf(go) ?? 0;

        internal static void MoveToDontDestroyOnLoad(GameObject go)
        {
            dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", handle = ++nextHandle, buildIndex = -1, loaded = true };
            Forget(go);
            go.sceneValue = Wrap(dontDestroy);
            dontDestroy.roots.Add(go);
        }

        internal static List<GameObject> AllRoots()
        {
            var list = new List<GameObject>();
            foreach (SceneData d in scenes.ToList()) list.AddRange(d.roots);
            if (dontDestroy != null) list.AddRange(dontDestroy.roots);
            return list;
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in AllRoots()) Walk(root.transform, list);
            return list;
        }

        static void Walk(Transform t, List<GameObject> into)
        {
            into.Add(t.gameObject);
            foreach (Transform c in t.ChildrenSnapshot()) Walk(c, into);
        }

        internal static void ResetScenes()
        {
            scenes.Clear();
            pending.Clear();
            active = null;
            dontDestroy = null;
        }
    }
}
