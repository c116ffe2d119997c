// Replacement for UniRx (frame-bound operators on the engine stand-in; the rest is System.Reactive).
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Hidden frame hook on a GameObject: emits on each of its Updates. When the GameObject is destroyed it first
    /// disposes what was added with AddTo, then completes the Update stream, so a subscription tied to its own
    /// object ends by disposal as in UniRx.
    /// </summary>
    internal sealed class ObservableTrigger : MonoBehaviour
    {
        static ObservableTrigger s_global;

        Subject<Unit> m_update;
        CompositeDisposable m_disposeOnDestroy;

        /// <summary>The hook of the GameObject, added on first use.</summary>
        internal static ObservableTrigger Of(GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ObservableTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableTrigger>();
            return trigger;
        }

        /// <summary>The hook on a hidden GameObject that lives across scenes, for sources that have no GameObject.</summary>
        internal static ObservableTrigger Global()
        {
            if (s_global == null)
            {
                var go = new GameObject("MainThreadDispatcher") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                s_global = go.AddComponent<ObservableTrigger>();
            }
            return s_global;
        }

        internal IObservable<Unit> UpdateAsObservable()
        {
            if (m_update == null) m_update = new Subject<Unit>();
            return m_update;
        }

        internal void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (m_disposeOnDestroy == null) m_disposeOnDestroy = new CompositeDisposable();
            m_disposeOnDestroy.Add(disposable);
        }

        void Update()
        {
            if (m_update != null) m_update.OnNext(Unit.Default);
        }

        void OnDestroy()
        {
            if (m_disposeOnDestroy != null) m_disposeOnDestroy.Dispose();
            if (m_update != null) m_update.OnCompleted();
        }
    }
}
