// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are not written: a scene loads empty unless the
// host registered what it holds (EngineHost.RegisterScene). Loads and unloads complete at the end of the frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int s_nextHandle;
        internal readonly string m_name;
        internal readonly int m_handle = ++s_nextHandle;
        internal bool m_loaded = true, m_unloaded;
        internal SceneData(string name) { m_name = name; }
        internal GameObject[] Roots() { return EngineHost.RootsOf(this).ToArray(); }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        public bool isDone { get { return m_isDone; } }
        public event Action<AsyncOperation> completed;
        internal void Complete() { m_isDone = true; completed?.Invoke(this); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }
        public string name { get { return m_data?.m_name; } }
        public int handle { get { return m_data?.m_handle ?? 0; } }
        public bool isLoaded { get { return m_data != null && m_data.m_loaded && !m_data.m_unloaded; } }
        public bool IsValid() { return m_data != null && !m_data.m_unloaded; }
        public GameObject[] GetRootGameObjects() { return m_data == null ? new GameObject[0] : m_data.Roots(); }
        public static bool operator ==(Scene a, Scene b) { return a.m_data == b.m_data; }
        public static bool operator !=(Scene a, Scene b) { return a.m_data != b.m_data; }
        public override bool Equals(object o) { return o is Scene s && s == this; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static Scene GetSceneByName(string name)
        {
            return new Scene(EngineHost.s_scenes.FirstOrDefault(s => string.Equals(s.m_name, name, StringComparison.OrdinalIgnoreCase)));
        }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        /// <summary>
        /// An unknown scene name loads as an empty scene in this stub, while Unity logs an error
        /// and returns null for a scene that is not in the build.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            EngineHost.s_endOfFrameOps.Add(() =>
            {
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var s in EngineHost.s_scenes.ToArray())
                    {
                        foreach (var go in s.Roots().Where(g => g.m_dontDestroyOnLoad)) go.m_sceneData = null;
                        EngineHost.UnloadSceneNow(s);
                    }
                }
                var data = new SceneData(sceneName);
                if (mode == LoadSceneMode.Single) EngineHost.s_activeScene = data;
                EngineHost.LoadSceneNow(data);
                if (mode == LoadSceneMode.Single)
                    foreach (var go in EngineHost.LiveGameObjects().Where(g => g.m_sceneData == null)) go.m_sceneData = data;
                op.Complete();
                sceneLoaded?.Invoke(new Scene(data), mode);
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        /// <summary>
        /// Nothing here stops unloading the last loaded scene, while Unity refuses that with an
        /// error.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid()) return null;
            var op = new AsyncOperation();
            EngineHost.s_endOfFrameOps.Add(() =>
            {
                if (!scene.m_data.m_unloaded) EngineHost.UnloadSceneNow(scene.m_data);
                op.Complete();
                sceneUnloaded?.Invoke(scene);
            });
            return op;
        }
    }
}
