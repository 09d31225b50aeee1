// Stand-in for DOTween (DG.Tweening): tweens, sequences, eases, the DOTween entry points and the settings and
// control extensions. Tweens advance once a frame on the engine's loop (after the Update messages), with
// Time.deltaTime; a tween whose target Object was destroyed is killed silently.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.StandIn;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// DOTween's Ease also has the Flash, InFlash, OutFlash and InOutFlash eases, which this enum
    /// lacks.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration, clock;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true, started, completed;
        internal Sequence parent;
        internal TweenCallback onComplete;

        internal Tween() => TweenManager.tweens.Add(this);
        internal virtual void Startup() { }
        internal abstract void Apply(float eased);

        // Moves to a time counted from the tween's creation; at the end raises OnComplete and (at the top) kills it.
        internal void MoveTo(float time)
        {
            if (!active) return;
            if (!Loop.Live(target)) { if (parent == null) DoKill(); return; }
            if (time < 0) return;
            if (!started) { started = true; Startup(); }
            float position = Math.Min(time, duration);
            Apply(Eases.Evaluate(ease, duration > 0 ? position / duration : 1f));
            if (position >= duration && !completed && active)
            {
                completed = true;
                onComplete?.Invoke();
                if (parent == null) DoKill();
            }
        }

        internal virtual void DoKill()
        {
            if (!active) return;
            active = false;
            TweenManager.tweens.Remove(this);
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void MakeFrom();
    }

    // A tween of one value through a getter and a setter.
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        internal Func<T> endAtStartup;
        T from, to;
        bool isFrom;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target; this.getter = getter; this.setter = setter; to = end; this.duration = duration; this.lerp = lerp;
        }
        internal override void Startup()
        {
            if (isFrom) return;
            if (endAtStartup != null) to = endAtStartup();
            from = getter();
        }
        internal override void MakeFrom()
        {
            isFrom = true;
            from = to;
            to = getter();
            setter(from);
        }
        internal override void Apply(float eased) => setter(lerp(from, to, eased));
    }

    // A shake: random offsets vibrato times a second around the value at startup, fading out, back to it at the end.
    internal sealed class ShakeTweener : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly float strength;
        readonly int vibrato;
        Vector3 origin;
        Vector3[] points;

        internal ShakeTweener(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength, int vibrato)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.duration = duration;
            this.strength = strength; this.vibrato = vibrato; ease = Ease.Linear;
        }
        internal override void Startup()
        {
            origin = getter();
            int n = Math.Max(2, (int)(vibrato * duration));
            points = new Vector3[n + 1];
            for (int i = 1; i < n; i++) points[i] = UnityEngine.Random.insideUnitSphere * strength * (1f - (float)i / n);
        }
        internal override void MakeFrom() { }
        internal override void Apply(float eased)
        {
            float x = Mathf.Clamp01(eased) * (points.Length - 1);
            int i = Math.Min((int)x, points.Length - 2);
            setter(origin + Vector3.LerpUnclamped(points[i], points[i + 1], x - i));
        }
    }

    public sealed class Sequence : Tween
    {
        class Item { public float at; public Tween tween; public TweenCallback callback; public bool fired; }
        readonly List<Item> items = new List<Item>();

        internal Sequence() => ease = Ease.Linear;

        void Add(Item item)
        {
            int i = items.FindLastIndex(x => x.at <= item.at);
            items.Insert(i + 1, item);
            float end = item.tween == null ? item.at : item.at + item.tween.duration;
            duration = Math.Max(duration, end);
        }

        public Sequence Append(Tween t)
        {
            TweenManager.tweens.Remove(t);
            t.parent = this;
            Add(new Item { at = duration, tween = t });
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence PrependInterval(float interval)
        {
            foreach (var it in items) it.at += interval;
            duration += interval;
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback)
        {
            Add(new Item { at = duration, callback = callback });
            return this;
        }

        internal override void Apply(float eased)
        {
            float time = Mathf.Clamp01(eased) * duration;
            foreach (var it in items)
            {
                if (!active) return;
                if (it.tween != null) { if (!it.tween.completed || time < it.at + it.tween.duration) it.tween.MoveTo(time - it.at); }
                else if (!it.fired && time >= it.at) { it.fired = true; it.callback?.Invoke(); }
            }
        }

        internal override void DoKill()
        {
            if (!active) return;
            foreach (var it in items) it.tween?.DoKill();
            base.DoKill();
        }
    }

    internal static class Eases
    {
        internal static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Linear) return t;
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            int family = ((int)ease - (int)Ease.InSine) / 3, kind = ((int)ease - (int)Ease.InSine) % 3;
            if (kind == 0) return In(family, t);
            if (kind == 1) return 1f - In(family, 1f - t);
            return t < 0.5f ? In(family, 2f * t) / 2f : 1f - In(family, 2f - 2f * t) / 2f;
        }

        // The "in" curve of each family (sine, quad, cubic, quart, quint, expo, circ, elastic, back, bounce);
        // "out" and "in-out" are built from it by symmetry.
        static float In(int family, float t)
        {
            switch (family)
            {
                case 0: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
                case 1: case 2: case 3: case 4: return Mathf.Pow(t, family + 1);
                case 5: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case 6: return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
                case 7: return t <= 0f || t >= 1f ? t : -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((10f * t - 10.75f) * 2f * Mathf.PI / 3f);
                // Back always overshoots by the fixed 1.70158 and elastic uses fixed constants.
                // Unlike DOTween's overloads, SetEase here takes no overshoot, amplitude or
                // period.
                case 8: return t * t * (2.70158f * t - 1.70158f);
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }

    internal static class TweenManager
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Loop.AfterUpdate += Update;
            Loop.OnReset += tweens.Clear;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                try
                {
                    // The time is always the scaled Time.deltaTime. This stub has no SetUpdate, so
                    // unlike DOTween a tween can't run on unscaled time or in the fixed update.
                    t.clock += Time.deltaTime;
                    t.MoveTo(t.clock);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.DoKill();
                }
            }
        }
    }

    sealed class TweenWait : YieldInstruction
    {
        readonly Tween tween;
        internal TweenWait(Tween tween) { this.tween = tween; }
        internal override bool KeepWaiting => tween.active && !tween.completed;
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            ShortcutExtensions.F(null, getter, setter, endValue, duration);
    }

    /// <summary>
    /// Only these settings exist. DOTween's SetDelay, SetLoops and SetUpdate have no counterpart
    /// here.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        // Killed once the GameObject is destroyed.
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.target = gameObject; return t; }
        // Jumps to the given value now and tweens back to the current one.
        public static T From<T>(this T t) where T : Tweener { t.MakeFrom(); return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Kill takes no complete flag. DOTween's Kill(true) first completes the tween and fires
        /// OnComplete, while here a killed tween stays where it is and its OnComplete never runs.
        /// </summary>
        public static void Kill(this Tween t) => t?.DoKill();
        public static bool IsComplete(this Tween t) => t.completed;
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
    }
}
