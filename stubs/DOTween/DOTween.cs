// Stand-in for DOTween (DG.Tweening): only what the game's scripts call, run by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum Ease
    {
        Linear,
        OutQuad,
    }

    /// <summary>Base of tweens and sequences: a timeline of <see cref="Duration"/> seconds.</summary>
    public abstract class Tween
    {
        internal float position;
        internal bool started, completed, killed, nested;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        internal abstract float Duration { get; }

        /// <summary>Moves to <paramref name="pos"/> seconds (clamped), starting first if needed.</summary>
        internal abstract void Goto(float pos);

        public bool IsActive()
        {
            return !killed && !completed;
        }

        /// <summary>Stops the tween; one inside a sequence is controlled only through its sequence.</summary>
        public void Kill()
        {
            if (!nested)
            {
                Stop();
            }
        }

        /// <summary>Stops the tween (and, for a sequence, everything in it).</summary>
        internal virtual void Stop()
        {
            killed = true;
        }

        /// <summary>Clamps to the end, within float error, so summed timelines finish exactly.</summary>
        internal float Clamp(float pos)
        {
            return pos >= Duration - 1e-4f ? Duration : pos;
        }

        internal void Complete()
        {
            completed = true;
            onComplete?.Invoke();
        }
    }

    /// <summary>A single tween: reads its start value when it starts, then applies the eased progress.</summary>
    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly UnityEngine.Object target;
        private readonly Action onStart;
        private readonly Action<float> onUpdate;

        internal Tweener(float duration, UnityEngine.Object target, Action onStart, Action<float> onUpdate)
        {
            this.duration = Math.Max(0f, duration);
            this.target = target;
            this.onStart = onStart;
            this.onUpdate = onUpdate;
            TweenManager.Add(this);
        }

        internal override float Duration
        {
            get { return duration; }
        }

        internal override void Goto(float pos)
        {
            if (!IsActive())
            {
                return;
            }
            if (!ReferenceEquals(target, null) && !target)
            {
                Stop();
                return;
            }
            if (!started)
            {
                started = true;
                onStart?.Invoke();
            }
            position = Clamp(pos);
            float t = duration > 0f ? position / duration : 1f;
            onUpdate?.Invoke(t >= 1f ? 1f : Evaluate(ease, t));
            if (position >= duration && !killed)
            {
                Complete();
            }
        }

        private static float Evaluate(Ease ease, float t)
        {
            return ease == Ease.OutQuad ? t * (2f - t) : t;
        }
    }

    /// <summary>A timeline of nested tweens, callbacks and intervals (positions fixed when added; ease is ignored).</summary>
    public class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> items = new List<(float start, Tween tween)>();
        private float duration, lastStart;

        internal Sequence()
        {
            TweenManager.Add(this);
        }

        internal override float Duration
        {
            get { return duration; }
        }

        public Sequence Append(Tween t)
        {
            lastStart = duration;
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            return Insert(lastStart, t);
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            return Insert(duration, DOVirtual.DelayedCall(0f, callback));
        }

        public Sequence AppendInterval(float interval)
        {
            duration += Math.Max(0f, interval);
            return this;
        }

        /// <summary>Root sequences play by themselves; kept for the callers.</summary>
        public Sequence Play()
        {
            return this;
        }

        private Sequence Insert(float start, Tween t)
        {
            if (t == null)
            {
                return this;
            }
            t.nested = true;
            TweenManager.Remove(t);
            int i = items.Count;
            while (i > 0 && items[i - 1].start > start)
            {
                i--;
            }
            items.Insert(i, (start, t));
            duration = Math.Max(duration, start + t.Duration);
            return this;
        }

        internal override void Goto(float pos)
        {
            if (!IsActive())
            {
                return;
            }
            position = Clamp(pos);
            foreach (var item in items.ToArray())
            {
                if (killed)
                {
                    return;
                }
                if (item.start <= position)
                {
                    item.tween.Goto(position - item.start);
                }
            }
            if (position >= duration && !killed)
            {
                Complete();
            }
        }

        internal override void Stop()
        {
            base.Stop();
            foreach (var item in items)
            {
                item.tween.Stop();
            }
        }
    }

    /// <summary>Advances the playing root tweens once per engine frame by scaled delta time.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> roots = new List<Tween>();

        static TweenManager()
        {
            Loop.FrameUpdate += Update;
            Loop.Cleared += Clear;
        }

        internal static void Add(Tween t)
        {
            roots.Add(t);
        }

        internal static void Remove(Tween t)
        {
            roots.Remove(t);
        }

        private static void Update()
        {
            float dt = Time.deltaTime;
            foreach (Tween t in roots.ToArray())
            {
                if (t.nested || !t.IsActive())
                {
                    continue;
                }
                t.Goto(t.position + dt);
            }
            roots.RemoveAll(t => t.nested || !t.IsActive());
        }

        private static void Clear()
        {
            foreach (Tween t in roots)
            {
                t.Stop();
            }
            roots.Clear();
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(duration, null, () => from = getter(),
                e => setter(e >= 1f ? endValue : Mathf.LerpUnclamped(from, endValue, e)));
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int from = 0;
            return new Tweener(duration, null, () => from = getter(),
                e => setter(e >= 1f ? endValue : Mathf.RoundToInt(Mathf.LerpUnclamped(from, endValue, e))));
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls <paramref name="callback"/> (may be null) after <paramref name="delay"/> seconds of scaled time.</summary>
        public static Tweener DelayedCall(float delay, TweenCallback callback)
        {
            Tweener t = new Tweener(delay, null, null, null);
            t.onComplete = callback;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Scales the transform to <paramref name="endValue"/>; stops if the transform is destroyed.</summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(duration, target, () => from = target.localScale,
                e => target.localScale = e >= 1f ? endValue : Vector3.LerpUnclamped(from, endValue, e));
        }
    }
}
