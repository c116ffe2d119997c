// Stand-in for the Unity engine: the frame loop that a host (the start program or a test) drives frame by frame.
// It calls the scripts' message methods at Unity's points: Awake and OnEnable when a component comes alive,
// Start before its first Update, then FixedUpdate (with the physics step), Update, coroutines, animation, LateUpdate,
// and at the end of the frame WaitForEndOfFrame, scene operations and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Component> s_engineComponents = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> s_timedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly List<GameObject> s_deferred = new List<GameObject>();
        static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, bool> s_hasEngineUpdate = new Dictionary<Type, bool>();
        static int s_deferDepth, s_assetDepth;

        internal static SceneData s_activeScene;
        internal static SceneData s_loadingScene;
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static readonly List<Action> s_endOfFrameOps = new List<Action>();

        /// <summary>Exceptions thrown by scripts during the loop; Unity logs them and goes on, and so does this loop.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>When set, an exception in a script stops the loop instead of being logged.</summary>
        public static bool ThrowExceptions;
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Called at the start of each frame, before the physics step: the physics part hooks in here.</summary>
        internal static Action s_physicsStep;
        /// <summary>Called when the engine is reset, so the other parts can clear their state.</summary>
        internal static event Action s_onReset;

        static EngineHost() { Reset(); }

        /// <summary>Drops every object, scene, registration and timer: a fresh engine for the next run.</summary>
        public static void Reset()
        {
            foreach (var go in s_gameObjects) { go.m_destroyed = true; foreach (var c in go.m_components) c.m_destroyed = true; }
            s_gameObjects.Clear(); s_behaviours.Clear(); s_engineComponents.Clear();
            s_timedDestroy.Clear(); s_destroyQueue.Clear(); s_deferred.Clear(); s_endOfFrameOps.Clear();
            s_sceneBuilders.Clear(); s_assets.Clear(); s_scenes.Clear(); Exceptions.Clear();
            s_deferDepth = s_assetDepth = 0;
            Coroutines.Clear();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
            s_loadingScene = null;
            s_activeScene = new SceneData("Main");
            s_scenes.Add(s_activeScene);
            s_onReset?.Invoke();
        }

        // ---- host API ----

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.BeginFrame();
            RunPendingStarts();
            if (Time.timeScale > 0f)
            {
                ForEachBehaviour("FixedUpdate");
                s_physicsStep?.Invoke();
            }
            RunPendingStarts();
            ForEachBehaviour("Update");
            Coroutines.Resume(false);
            foreach (var c in s_engineComponents.ToArray())
            {
                if (c.m_destroyed || !c.m_gameObject.IsAlive || c is Behaviour b && !b.enabled) continue;
                Guard(c.EngineUpdate);
            }
            ForEachBehaviour("LateUpdate");
            Coroutines.Resume(true);
            EndOfFrame();
            Input.EndFrame();
        }

        public static void Frames(int count) { for (int i = 0; i < count && !QuitRequested; i++) Frame(); }

        /// <summary>Runs frames until the condition holds; false if it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 3600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        /// <summary>Objects created inside the scope wake (Awake/OnEnable) together when it ends, as a scene or prefab does.</summary>
        public static IDisposable DeferActivation()
        {
            s_deferDepth++;
            return new Scope(() =>
            {
                if (--s_deferDepth > 0) return;
                var list = s_deferred.ToArray();
                s_deferred.Clear();
                foreach (var go in list) if (!go.m_destroyed) RefreshActivation(go);
            });
        }

        /// <summary>Objects created inside the scope are assets (prefab templates): in no scene, never awakened.</summary>
        public static IDisposable BuildAssets()
        {
            s_assetDepth++;
            return new Scope(() => s_assetDepth--);
        }

        /// <summary>Loads the first scene at once, as the engine does before the first frame: the action builds what it holds.</summary>
        public static void StartScene(string sceneName, Action build)
        {
            RegisterScene(sceneName, build);
            foreach (var scene in s_scenes.ToArray()) if (scene.Roots().Length > 0) UnloadSceneNow(scene);
            s_scenes.Clear();
            s_activeScene = new SceneData(sceneName);
            LoadSceneNow(s_activeScene);
        }

        /// <summary>Registers what a scene holds: the action builds its objects when the scene loads.</summary>
        public static void RegisterScene(string sceneName, Action build) { s_sceneBuilders[sceneName] = build; }

        /// <summary>Registers an asset (a prefab template built in BuildAssets, or any object) under its asset path.</summary>
        public static void RegisterAsset(string assetPath, Object asset) { s_assets[assetPath] = asset; }

        /// <summary>Where Application.streamingAssetsPath and persistentDataPath point.</summary>
        public static string StreamingAssetsPath { get { return Application.s_streamingAssetsPath; } set { Application.s_streamingAssetsPath = value; } }
        public static string PersistentDataPath { get { return Application.s_persistentDataPath; } set { Application.s_persistentDataPath = value; } }

        sealed class Scope : IDisposable
        {
            Action m_end;
            public Scope(Action end) { m_end = end; }
            public void Dispose() { m_end?.Invoke(); m_end = null; }
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (s_assetDepth > 0) go.m_isAsset = true;
            else go.m_sceneData = s_loadingScene ?? s_activeScene;
            s_gameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (var go in s_gameObjects.ToArray())
                if (!go.m_destroyed && !go.IsAssetHierarchy) yield return go;
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            bool has;
            var type = c.GetType();
            if (!s_hasEngineUpdate.TryGetValue(type, out has))
            {
                var m = type.GetMethod("EngineUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
                s_hasEngineUpdate[type] = has = m != null && m.DeclaringType != typeof(Component);
            }
            if (has) s_engineComponents.Add(c);
            if (s_deferDepth > 0) { s_deferred.Add(c.m_gameObject); return; }
            if (c.m_gameObject.IsAlive) Activate(c);
        }

        static void Activate(Component c)
        {
            if (!c.m_aliveState) { c.m_aliveState = true; c.EngineAliveChanged(true); }
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Invoke(mb, "Awake", null, false);
            }
            if (mb.m_Enabled && !mb.m_onEnabled && !mb.m_destroyed && mb.m_gameObject.IsAlive)
            {
                mb.m_onEnabled = true;
                Invoke(mb, "OnEnable", null, false);
            }
        }

        static void Deactivate(Component c)
        {
            if (c.m_aliveState) { c.m_aliveState = false; c.EngineAliveChanged(false); }
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            if (mb.m_onEnabled)
            {
                mb.m_onEnabled = false;
                Invoke(mb, "OnDisable", null, false);
            }
            Coroutines.StopAll(mb);
        }

        /// <summary>Brings the components of a hierarchy in line with whether it is alive now.</summary>
        internal static void RefreshActivation(GameObject go)
        {
            if (s_deferDepth > 0) { s_deferred.Add(go); return; }
            foreach (var t in Subtree(go.m_transform))
            {
                var g = t.m_gameObject;
                if (g.m_destroyed) continue;
                foreach (var c in g.m_components.ToArray())
                {
                    if (c.m_destroyed) continue;
                    if (g.IsAlive) Activate(c); else Deactivate(c);
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.m_gameObject == null) return;
            // A collider switched off leaves the physics world at once, its contacts ending (Exit), as in Unity.
            if (!b.m_Enabled && b.m_aliveState && b is Collider2D) PhysicsWorld.Gone((Collider2D)b);
            var mb = b as MonoBehaviour;
            if (mb == null || !mb.m_awoken || !mb.m_gameObject.IsAlive) return;
            if (mb.m_Enabled && !mb.m_onEnabled) { mb.m_onEnabled = true; Invoke(mb, "OnEnable", null, false); }
            else if (!mb.m_Enabled && mb.m_onEnabled) { mb.m_onEnabled = false; Invoke(mb, "OnDisable", null, false); }
        }

        static IEnumerable<Transform> Subtree(Transform root)
        {
            yield return root;
            foreach (var c in root.m_children.ToArray())
                foreach (var t in Subtree(c)) yield return t;
        }

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name)
        {
            MethodInfo found;
            if (s_messages.TryGetValue((type, name), out found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            s_messages[(type, name)] = found;
            return found;
        }

        /// <summary>Calls a message method if the script declares it; a returned IEnumerator runs as a coroutine.</summary>
        internal static bool Invoke(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            var m = FindMessage(mb.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                if (hasArg && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return false;
                args = new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            }
            object result = null;
            Guard(() => result = m.Invoke(mb, args));
            if (result is IEnumerator e && mb.m_gameObject.IsAlive) Coroutines.Start(mb, e);
            return true;
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                if (ThrowExceptions) throw new Exception("Script exception: " + ex.Message, ex);
                Exceptions.Add(ex);
                Debug.LogException(ex);
            }
        }

        static void RunPendingStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var mb in s_behaviours.ToArray())
                {
                    if (mb.m_started || mb.m_destroyed || !mb.m_Enabled || !mb.m_awoken || !mb.m_gameObject.IsAlive) continue;
                    mb.m_started = true;
                    any = true;
                    Invoke(mb, "Start", null, false);
                }
            }
        }

        static void ForEachBehaviour(string message)
        {
            foreach (var mb in s_behaviours.ToArray())
            {
                if (!mb.m_started || mb.m_destroyed || !mb.m_Enabled || !mb.m_gameObject.IsAlive) continue;
                Invoke(mb, message, null, false);
            }
        }

        /// <summary>Sends a message with one argument to the live scripts of a game object (physics and animation
        /// callbacks); as in Unity, trigger and collision messages reach disabled scripts too.</summary>
        internal static void SendToScripts(GameObject go, string message, object arg)
        {
            if (go == null || go.m_destroyed) return;
            bool physics = message.StartsWith("OnTrigger") || message.StartsWith("OnCollision");
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && (mb.m_Enabled || physics) && mb.m_gameObject.IsAlive)
                    Invoke(mb, message, arg, true);
        }

        // ---- destroy and end of frame ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f) s_timedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            else if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj);
        }

        static void EndOfFrame()
        {
            foreach (var op in s_endOfFrameOps.ToArray()) { s_endOfFrameOps.Remove(op); Guard(op); }
            foreach (var kv in s_timedDestroy.ToArray())
                if (Time.time >= kv.Value) { s_timedDestroy.Remove(kv); ScheduleDestroy(kv.Key, 0f); }
            while (s_destroyQueue.Count > 0)
            {
                var obj = s_destroyQueue[0];
                s_destroyQueue.RemoveAt(0);
                if (obj) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null) { DestroyHierarchy(go); return; }
            var c = obj as Component;
            if (c == null) { obj.m_destroyed = true; return; }
            if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
            Deactivate(c);
            if (c is MonoBehaviour mb && mb.m_awoken) Invoke(mb, "OnDestroy", null, false);
            c.m_destroyed = true;
            c.m_gameObject.m_components.Remove(c);
            Forget(c);
        }

        static void DestroyHierarchy(GameObject go)
        {
            var all = Subtree(go.m_transform).Select(t => t.m_gameObject).ToList();
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray()) Deactivate(c);
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Invoke(mb, "OnDestroy", null, false);
            if (go.m_transform.m_parent != null) go.m_transform.m_parent.m_children.Remove(go.m_transform);
            foreach (var g in all)
            {
                g.m_destroyed = true;
                foreach (var c in g.m_components) { c.m_destroyed = true; Forget(c); }
                s_gameObjects.Remove(g);
            }
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb) s_behaviours.Remove(mb);
            s_engineComponents.Remove(c);
        }

        // ---- scenes ----

        internal static void LoadSceneNow(SceneData scene)
        {
            Action build;
            s_scenes.Add(scene);
            Debug.Log("Scene loaded: " + scene.m_name);
            if (!s_sceneBuilders.TryGetValue(scene.m_name, out build)) { scene.m_loaded = true; return; }
            var prev = s_loadingScene;
            s_loadingScene = scene;
            try
            {
                using (DeferActivation()) Guard(build);
            }
            finally { s_loadingScene = prev; }
            scene.m_loaded = true;
        }

        internal static void UnloadSceneNow(SceneData scene)
        {
            foreach (var go in scene.Roots()) DestroyHierarchy(go);
            scene.m_loaded = false;
            scene.m_unloaded = true;
            s_scenes.Remove(scene);
            if (s_activeScene == scene) s_activeScene = s_scenes.FirstOrDefault() ?? new SceneData("Main");
            Debug.Log("Scene unloaded: " + scene.m_name);
        }

        internal static IEnumerable<GameObject> RootsOf(SceneData scene)
        {
            return LiveGameObjects().Where(go => go.m_transform.m_parent == null && go.m_sceneData == scene);
        }
    }
}
