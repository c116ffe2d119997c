// Replacement for UniRx (frame-bound operators on the engine stand-in; the rest is System.Reactive).
using System;
using UnityEngine;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>Emits once per Update of the component's GameObject; completes when the GameObject is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null) return System.Reactive.Linq.Observable.Empty<Unit>();
            return ObservableTrigger.Of(component.gameObject).UpdateAsObservable();
        }
    }
}
