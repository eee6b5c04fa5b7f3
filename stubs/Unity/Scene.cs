// Stand-in for UnityEngine.SceneManagement: one active scene whose root objects are the live
// parentless GameObjects; LoadScene just records the name and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// LoadSceneMode is a type declaration, so its comment is the overview for this file.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle; internal string m_Name;
        public string name { get => m_Name ?? ""; set => m_Name = value; }
        public string path => "Assets/Scenes/" + name + ".unity";
        public int handle => m_Handle;
        public int buildIndex => SceneManager.BuildIndexOf(name);
        public bool isLoaded => m_Handle != 0;
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;
        /// <summary>
        /// Every scene except one named DontDestroyOnLoad reports the same roots here: all live
        /// parentless GameObjects that are not marked for DontDestroyOnLoad. In Unity, each scene
        /// keeps its own root objects.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            Object[] all; lock (Object.s_Live) all = Object.s_Live.ToArray();
            bool dd = name == "DontDestroyOnLoad";
            return all.OfType<GameObject>().Where(g => Object.IsAlive(g) && g.transform.parent == null && g.__dontDestroyOnLoad == dd).ToArray();
        }
        public void GetRootGameObjects(List<GameObject> list) { list.Clear(); list.AddRange(GetRootGameObjects()); }
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }
    public static class SceneManager
    {
        static readonly List<Scene> s_Loaded = new List<Scene> { new Scene { m_Handle = 1, m_Name = "SampleScene" } };
        static int s_Active = 0, s_NextHandle = 2;
        /// <summary>Stand-in: the scene names of the build, in order.</summary>
        public static readonly List<string> BuildScenes = new List<string> { "InitScene", "InitSceneLaunchOptions", "MainMenu", "SampleSceneRelay" };
        internal static int BuildIndexOf(string n) => BuildScenes.IndexOf(n);
        public static int sceneCount => s_Loaded.Count;
        public static int loadedSceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => BuildScenes.Count;
#pragma warning disable CS0067
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
#pragma warning restore CS0067
        public static Scene GetActiveScene() => s_Loaded[Math.Min(s_Active, s_Loaded.Count - 1)];
        public static bool SetActiveScene(Scene scene) { int i = s_Loaded.IndexOf(scene); if (i < 0) return false; var old = GetActiveScene(); s_Active = i; activeSceneChanged?.Invoke(old, scene); return true; }
        public static Scene GetSceneAt(int index) => s_Loaded[index];
        public static Scene GetSceneByName(string name) => s_Loaded.FirstOrDefault(s => s.name == name);
        public static Scene GetSceneByBuildIndex(int buildIndex) => buildIndex >= 0 && buildIndex < BuildScenes.Count ? GetSceneByName(BuildScenes[buildIndex]) : default;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(BuildScenes[sceneBuildIndex], LoadSceneMode.Single);
        /// <summary>
        /// The load finishes before this returns, and its events fire during the call. Unity's
        /// LoadScene finishes loading in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var g in old.GetRootGameObjects()) Object.DestroyImmediate(g);
                foreach (var s in s_Loaded.ToArray()) sceneUnloaded?.Invoke(s);
                s_Loaded.Clear();
            }
            var scene = new Scene { m_Handle = s_NextHandle++, m_Name = sceneName };
            s_Loaded.Add(scene);
            if (mode == LoadSceneMode.Single) { s_Active = 0; activeSceneChanged?.Invoke(old, scene); }
            sceneLoaded?.Invoke(scene, mode);
        }
        /// <summary>
        /// The scene is loaded before this returns. Unity loads it in the background while the
        /// returned operation tracks progress.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(sceneName, mode); return new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(BuildScenes[sceneBuildIndex], mode);
        /// <summary>
        /// The scene's objects are not destroyed here, unlike in Unity.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) { var s = GetSceneByName(sceneName); if (s.IsValid()) { s_Loaded.Remove(s); sceneUnloaded?.Invoke(s); } return new AsyncOperation(); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
        public static Scene CreateScene(string sceneName) { var s = new Scene { m_Handle = s_NextHandle++, m_Name = sceneName }; s_Loaded.Add(s); return s; }
        /// <summary>
        /// Empty body: the object stays where it is, unlike Unity, which moves it into the given
        /// scene.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { }
    }
}
