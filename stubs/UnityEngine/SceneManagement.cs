// Stand-in for the Unity engine: SceneManager and Scene. A scene is "loaded" by running the builder the start
// registered for its name (StandInPlayer.RegisterScene); the GameObjects created meanwhile belong to that scene.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    // What the engine knows of one scene; Scene is a handle to it.
    internal sealed class SceneData
    {
        static int nextHandle;
        internal readonly int handle = ++nextHandle;
        internal readonly string name;
        internal readonly int buildIndex;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool isLoaded;
        // Prefabs and assets: never active, never found; Instantiate makes live copies.
        internal bool isAsset;

        internal SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public int handle { get { return data != null ? data.handle : 0; } }
        public string name { get { return data != null ? data.name : null; } }
        /// <summary>
        /// The path is built from the name alone under Assets/Scenes, while Unity reports the
        /// project path where the scene asset actually lies, so a scene kept in any other folder
        /// reports a path that does not exist.
        /// </summary>
        public string path { get { return data != null ? "Assets/Scenes/" + data.name + ".unity" : null; } }
        public int buildIndex { get { return data != null ? data.buildIndex : -1; } }
        public bool isLoaded { get { return data != null && data.isLoaded; } }
        public int rootCount { get { return data != null ? data.roots.Count : 0; } }

        public bool IsValid() { return data != null && !data.isAsset; }

        public GameObject[] GetRootGameObjects() { return data != null ? data.roots.ToArray() : new GameObject[0]; }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (data != null) rootGameObjects.AddRange(data.roots);
        }

        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).data == data; }
        public override int GetHashCode() { return handle; }
    }

    public class SceneManager
    {
        static readonly List<string> buildNames = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<Action> pendingOps = new List<Action>();
        static SceneData active, building, dontDestroy, assets;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return buildNames.Count; } }

        public static Scene GetActiveScene() { return new Scene(active); }

        public static bool SetActiveScene(Scene scene)
        {
            var d = Find(s => new Scene(s) == scene);
            if (d == null || !d.isLoaded) return false;
            var old = active;
            active = d;
            if (old != d && activeSceneChanged != null) activeSceneChanged(new Scene(old), scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loaded.Count) throw new ArgumentException("Invalid scene index");
            return new Scene(loaded[index]);
        }

        public static Scene GetSceneByName(string name) { return new Scene(Find(s => s.name == name)); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene(Find(s => s.buildIndex == buildIndex)); }

        static SceneData Find(Predicate<SceneData> match) { return loaded.Find(match); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

        // As in Unity, the scene is loaded when the next frame begins.
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            // Progress reads 0.9 from the moment the operation is returned, whereas Unity's climbs
            // from 0 as the load runs and only holds at 0.9 while scene activation is not allowed.
            var op = new AsyncOperation { progressValue = 0.9f };
            Action run = null;
            run = () =>
            {
                if (!op.allowSceneActivation) { pendingOps.Add(run); return; }
                LoadNow(sceneName, mode);
                op.Finish();
            };
            pendingOps.Add(run);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return Unload(Find(s => s.buildIndex == sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Unload(Find(s => s.name == sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return Unload(Find(s => new Scene(s) == scene)); }

        static AsyncOperation Unload(SceneData d)
        {
            // Unity refuses to unload the last loaded scene, logging a warning and returning null,
            // but this stub queues the unload anyway; UnloadNow then leaves no active scene, and
            // the next new GameObject makes a fresh "Untitled" scene through SceneForNewObject.
            if (d == null) return null;
            var op = new AsyncOperation();
            pendingOps.Add(() => { UnloadNow(d); op.Finish(); });
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = Find(s => new Scene(s) == scene);
            if (go == null || d == null) throw new ArgumentException("MoveGameObjectToScene: the GameObject or the scene is not valid.");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.SetScene(d);
        }

        static string NameOf(int buildIndex) { return buildIndex >= 0 && buildIndex < buildNames.Count ? buildNames[buildIndex] : null; }

        // ---- engine side ----

        internal static SceneData DontDestroyScene
        {
            get { return dontDestroy ?? (dontDestroy = new SceneData("DontDestroyOnLoad", -1) { isLoaded = true }); }
        }

        internal static SceneData AssetScene
        {
            get { return assets ?? (assets = new SceneData("", -1) { isAsset = true }); }
        }

        internal static SceneData SceneForNewObject()
        {
            if (building != null) return building;
            if (active == null)
            {
                active = new SceneData("Untitled", -1) { isLoaded = true };
                loaded.Add(active);
            }
            return active;
        }

        internal static void Register(string name, Action builder)
        {
            if (!builders.ContainsKey(name)) buildNames.Add(name);
            builders[name] = builder;
        }

        // Runs the operations asked for during the last frame (Engine calls this as a frame begins).
        internal static void ProcessPending()
        {
            var ops = pendingOps.ToArray();
            pendingOps.Clear();
            foreach (var op in ops) op();
        }

        // Builds the prefabs and assets of the start: what the builder creates belongs to no scene.
        internal static void BuildAssets(Action builder) { Build(AssetScene, builder); }

        static void Build(SceneData d, Action builder)
        {
            var outer = building;
            building = d;
            Engine.BeginDefer();
            try { builder(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                building = outer;
                Engine.EndDefer();
            }
        }

        internal static Scene LoadNow(string name, LoadSceneMode mode)
        {
            Action builder;
            if (!builders.TryGetValue(name, out builder)) throw new ArgumentException("No scene named '" + name + "' is registered.");
            if (mode == LoadSceneMode.Single)
                foreach (var d in loaded.ToArray()) UnloadNow(d);
            var data = new SceneData(name, buildNames.IndexOf(name));
            loaded.Add(data);
            if (mode == LoadSceneMode.Single || active == null)
            {
                var old = active;
                active = data;
                if (activeSceneChanged != null) activeSceneChanged(new Scene(old), new Scene(data));
            }
            Build(data, builder);
            data.isLoaded = true;
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            if (sceneLoaded != null) sceneLoaded(new Scene(data), mode);
            return new Scene(data);
        }

        static void UnloadNow(SceneData d)
        {
            if (!loaded.Contains(d)) return;
            foreach (var root in d.roots.ToArray()) if (root != null) Engine.DestroyNow(root);
            d.isLoaded = false;
            loaded.Remove(d);
            if (active == d) active = loaded.Count > 0 ? loaded[0] : null;
            if (sceneUnloaded != null) sceneUnloaded(new Scene(d));
        }

        internal static void Reset()
        {
            buildNames.Clear();
            builders.Clear();
            loaded.Clear();
            pendingOps.Clear();
            active = building = dontDestroy = assets = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
