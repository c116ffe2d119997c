// Stand-in for the Unity engine: UnityAction and UnityEvent. A listener that is a named method of an engine object is
// kept as a persistent call (target and method name, serialized, so Instantiate copies it and points it at the
// clone's objects, as an event set in the inspector); any other listener is a runtime call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [Serializable]
        internal class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
        }

        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            var target = call.Target as Object;
            if (target != null && call.GetInvocationList().Length == 1 && call.Method.Name.IndexOf('<') < 0)
                m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name });
            else m_calls.Add(call);
        }

        /// <summary>Calls the persistent calls (skipping destroyed targets), then the runtime calls.</summary>
        public void Invoke()
        {
            foreach (var c in m_PersistentCalls.ToArray())
            {
                if (c.m_Target == null) continue;
                for (var t = c.m_Target.GetType(); t != null; t = t.BaseType)
                {
                    var m = t.GetMethod(c.m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) { ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), c.m_Target, m))(); break; }
                }
            }
            foreach (var call in m_calls.ToArray()) call();
        }
    }
}
