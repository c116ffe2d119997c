// Stand-in for the Unity engine: GameObject, holding components, activity, tag, layer and its scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_dontDestroyOnLoad;
        internal SceneData m_sceneData;
        public int layer;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineHost.RegisterGameObject(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_transform; } }
        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
        /// defined in its tag manager.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value; } }
        /// <summary>
        /// An undefined tag here simply compares unequal, while Unity reports an error for a tag it
        /// does not define.
        /// </summary>
        public bool CompareTag(string tag) { return m_tag == tag; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }
        public bool isStatic { get; set; }
        public Scene scene { get { var r = m_transform.root.gameObject; return new Scene(r.m_isAsset ? null : r.m_sceneData); } }
        internal bool IsAssetHierarchy { get { return m_transform.root.gameObject.m_isAsset; } }
        /// <summary>Alive: in a scene, active in the hierarchy and not destroyed.</summary>
        internal bool IsAlive { get { return !m_destroyed && !IsAssetHierarchy && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            EngineHost.RefreshActivation(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            if (c is Transform t)
            {
                if (type.IsInstanceOfType(m_transform)) return m_transform;
                ReplaceTransform(t);
                return t;
            }
            m_components.Add(c);
            EngineHost.OnComponentAdded(c);
            return c;
        }

        /// <summary>A RectTransform takes the place of the plain Transform, as on a UI object, keeping its place in the tree.</summary>
        internal void ReplaceTransform(Transform t)
        {
            var old = m_transform;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_parent = old.m_parent;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (var child in t.m_children) child.m_parent = t;
            m_components[m_components.IndexOf(old)] = t;
            m_transform = t;
            old.m_destroyed = true;
        }

        internal IEnumerable<Component> LiveComponents() { return m_components.Where(c => !c.m_destroyed); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return LiveComponents().OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(m_transform, includeInactive, list);
            return list.ToArray();
        }
        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.m_gameObject.activeInHierarchy) return;
            list.AddRange(t.m_gameObject.LiveComponents().OfType<T>());
            foreach (var c in t.m_children.ToArray()) CollectInChildren(c, includeInactive, list);
        }
        public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.m_gameObject.activeInHierarchy) list.AddRange(t.m_gameObject.LiveComponents().OfType<T>());
            return list.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var c in m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour mb)) continue;
                received |= EngineHost.Invoke(mb, methodName, value, value != null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var path = name.TrimStart('/');
            if (path.Contains("/"))
            {
                int i = path.IndexOf('/');
                string rootName = path.Substring(0, i), rest = path.Substring(i + 1);
                foreach (var go in EngineHost.LiveGameObjects())
                {
                    if (go.m_transform.m_parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    var t = go.m_transform.Find(rest);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineHost.LiveGameObjects().FirstOrDefault(go => go.name == path && go.activeInHierarchy);
        }
    }
}
