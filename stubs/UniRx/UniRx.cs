// Stand-in for UniRx: only what the game's scripts call, built on System.Reactive and run by the engine stand-in's frame loop.
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using UnityEngine;

namespace UniRx
{
    public static class ObservableExtensions
    {
        /// <summary>Subscribes with an OnNext action (reachable with only <c>using UniRx;</c>).</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return global::System.ObservableExtensions.Subscribe(source, onNext);
        }
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes <paramref name="disposable"/> once <paramref name="component"/> is destroyed (checked each frame) or the world is cleared.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (!component)
            {
                disposable.Dispose();
                return disposable;
            }

            Action check = null;
            Action cleared = null;
            Action release = () =>
            {
                Loop.FrameUpdate -= check;
                Loop.Cleared -= cleared;
                disposable.Dispose();
            };
            check = () =>
            {
                if (!component)
                {
                    release();
                }
            };
            cleared = release;
            Loop.FrameUpdate += check;
            Loop.Cleared += cleared;
            return disposable;
        }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>Emits once per frame while the component's GameObject is active in the hierarchy; completes once it is destroyed.</summary>
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            return Observable.Create<Unit>(observer =>
            {
                Action tick = () =>
                {
                    if (!component)
                    {
                        observer.OnCompleted();
                    }
                    else if (component.gameObject.activeInHierarchy)
                    {
                        observer.OnNext(Unit.Default);
                    }
                };
                Loop.FrameUpdate += tick;
                return Disposable.Create(() => Loop.FrameUpdate -= tick);
            });
        }
    }
}
