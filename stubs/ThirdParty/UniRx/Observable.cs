// Replacement for UniRx (frame-bound operators on the engine stand-in; the rest is System.Reactive).
using System;
using System.Collections.Generic;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return System.Reactive.Linq.Observable.Where(source, predicate);
        }

        /// <summary>Takes the first value and completes; unlike Rx.NET's First it does not block.</summary>
        public static IObservable<T> First<T>(this IObservable<T> source)
        {
            return System.Reactive.Linq.Observable.FirstAsync(source);
        }

        /// <summary>Passes a value, then drops values until frameCount frames (Time.frameCount) have passed.</summary>
        public static IObservable<T> ThrottleFirstFrame<T>(this IObservable<T> source, int frameCount)
        {
            return System.Reactive.Linq.Observable.Defer(() =>
            {
                int? passedFrame = null;
                return System.Reactive.Linq.Observable.Where(source, _ =>
                {
                    if (passedFrame.HasValue && Time.frameCount - passedFrame.Value < frameCount) return false;
                    passedFrame = Time.frameCount;
                    return true;
                });
            });
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return System.ObservableExtensions.Subscribe(source, onNext);
        }
    }

    public static class ObserveExtensions
    {
        /// <summary>
        /// Emits the current value at once on subscribe, then each change, polling once a frame (on the source's
        /// GameObject when it is a Component, else on a hidden global one); completes when the source is destroyed.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector)
            where TSource : class
        {
            var component = source as Component;
            var frames = component != null ? component.UpdateAsObservable() : ObservableTrigger.Global().UpdateAsObservable();
            var unityObject = source as UnityEngine.Object;
            return System.Reactive.Linq.Observable.Create<TProperty>(observer =>
            {
                var isFirst = true;
                var prevValue = default(TProperty);
                Action poll = () =>
                {
                    if (!ReferenceEquals(unityObject, null) && unityObject == null) { observer.OnCompleted(); return; }
                    TProperty currentValue;
                    try { currentValue = propertySelector(source); }
                    catch (Exception ex) { observer.OnError(ex); return; }
                    if (!isFirst && EqualityComparer<TProperty>.Default.Equals(currentValue, prevValue)) return;
                    isFirst = false;
                    prevValue = currentValue;
                    observer.OnNext(currentValue);
                };
                poll();
                return System.ObservableExtensions.Subscribe(frames, _ => poll(), observer.OnCompleted);
            });
        }
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes the subscription when the GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            ObservableTrigger.Of(gameObject).AddDisposableOnDestroy(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null) { disposable.Dispose(); return disposable; }
            return AddTo(disposable, gameObjectComponent.gameObject);
        }
    }
}
