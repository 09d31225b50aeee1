// Stand-in for DOTween (DG.Tweening): tweens, sequences, eases, the DOTween entry points and the settings and
// control extensions. Tweens advance once a frame on the engine's loop (after the Update messages), with
// Time.deltaTime, or unscaled time after SetUpdate(true); a tween whose target Object was destroyed is killed silently.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, clock, position;
        internal int loops = 1, doneLoops;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, autoKill = true, independentUpdate, active = true, started, completed;
        internal Sequence parent;
        internal TweenCallback onStart, onPlay, onUpdate, onStepComplete, onComplete, onKill;

        internal Tween() => TweenManager.tweens.Add(this);
        internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal virtual void Startup() { }
        internal abstract void Apply(float eased, int loop);

        // Moves to a time counted from the tween's creation (its delay included) and raises the callbacks passed.
        internal void MoveTo(float time)
        {
            if (!active) return;
            if (target is Object o && o == null) { if (parent == null) DoKill(false); return; }
            if (time < delay) return;
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
                onPlay?.Invoke();
                if (!active) return;
            }
            position = Math.Min(time - delay, Full);
            int passed = duration > 0 ? (int)Math.Min(position / duration, loops < 0 ? int.MaxValue : loops) : Math.Max(loops, 1), loop = passed;
            float f = duration > 0 ? position / duration - loop : 1f;
            if (loops >= 0 && loop >= loops) { loop = loops - 1; f = 1f; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            Apply(Eases.Evaluate(ease, f), loop);
            if (!active) return;
            onUpdate?.Invoke();
            for (; doneLoops < passed && active; doneLoops++) onStepComplete?.Invoke();
            if (position >= Full && !completed && active)
            {
                completed = true;
                onComplete?.Invoke();
                if (autoKill && parent == null) DoKill(true);
            }
        }

        internal virtual void ResetProgress() { position = 0; doneLoops = 0; completed = false; }

        internal virtual void DoKill(bool withCallback)
        {
            if (!active) return;
            active = false;
            TweenManager.tweens.Remove(this);
            if (withCallback) onKill?.Invoke();
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void MakeFrom(bool relative);
    }

    // A tween of one value through a getter and a setter.
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        internal Func<T> endAtStartup;
        T from, to;
        bool isFrom;

        internal ValueTweener(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            this.target = target; this.getter = getter; this.setter = setter; to = end; this.duration = duration; this.lerp = lerp; this.add = add;
        }
        internal override void Startup()
        {
            if (isFrom) return;
            if (endAtStartup != null) to = endAtStartup();
            from = getter();
            if (isRelative) to = add(from, to);
        }
        internal override void MakeFrom(bool relative)
        {
            isFrom = true;
            T current = getter();
            from = relative ? add(current, to) : to;
            to = current;
            setter(from);
        }
        internal override void Apply(float eased, int loop) => setter(lerp(from, to, eased));
    }

    // A shake: random offsets vibrato times a second around the value at startup, back to it at the end.
    internal sealed class ShakeTweener : Tweener
    {
        readonly DOGetter<Vector3> getter;
        readonly DOSetter<Vector3> setter;
        readonly float strength;
        readonly int vibrato;
        readonly bool fadeOut;
        Vector3 origin;
        Vector3[] points;

        internal ShakeTweener(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength, int vibrato, bool fadeOut)
        {
            this.target = target; this.getter = getter; this.setter = setter; this.duration = duration;
            this.strength = strength; this.vibrato = vibrato; this.fadeOut = fadeOut; ease = Ease.Linear;
        }
        internal override void Startup()
        {
            origin = getter();
            int n = Math.Max(2, (int)(vibrato * duration));
            points = new Vector3[n + 1];
            for (int i = 1; i < n; i++) points[i] = UnityEngine.Random.insideUnitSphere * strength * (fadeOut ? 1f - (float)i / n : 1f);
        }
        internal override void MakeFrom(bool relative) { }
        internal override void Apply(float eased, int loop)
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
        float lastStart;
        int lastLoop;

        internal Sequence() => ease = Ease.Linear;

        void Add(Item item)
        {
            int i = items.FindLastIndex(x => x.at <= item.at);
            items.Insert(i + 1, item);
            float end = item.tween == null ? item.at : item.at + item.tween.delay + item.tween.Full;
            duration = Math.Max(duration, end);
        }

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.tweens.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;
            lastStart = atPosition;
            Add(new Item { at = atPosition, tween = t });
            return this;
        }
        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence PrependInterval(float interval)
        {
            foreach (var it in items) it.at += interval;
            lastStart += interval;
            duration += interval;
            return this;
        }
        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);
        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Add(new Item { at = atPosition, callback = callback });
            return this;
        }

        internal override void Apply(float eased, int loop)
        {
            if (loop != lastLoop)
            {
                if (loopType == LoopType.Restart) { RenderAt(duration); ResetProgress(); }
                lastLoop = loop;
            }
            RenderAt(Mathf.Clamp01(eased) * duration);
        }

        void RenderAt(float time)
        {
            foreach (var it in items)
            {
                if (!active) return;
                if (it.tween != null) { if (!it.tween.completed || time < it.at + it.tween.delay + it.tween.Full) it.tween.MoveTo(time - it.at); }
                else if (!it.fired && time >= it.at) { it.fired = true; it.callback?.Invoke(); }
            }
        }

        internal override void ResetProgress()
        {
            if (parent != null) base.ResetProgress();
            foreach (var it in items) { it.fired = false; it.tween?.ResetProgress(); }
        }

        internal override void DoKill(bool withCallback)
        {
            if (!active) return;
            foreach (var it in items) it.tween?.DoKill(false);
            base.DoKill(withCallback);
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
                if (t.completed) continue;
                try
                {
                    t.clock += t.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                    t.MoveTo(t.clock);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.DoKill(false);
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
            new ValueTweener<float>(null, getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        // Jumps to the given value now and tweens back to the current one.
        public static T From<T>(this T t, bool isRelative = false) where T : Tweener { t.MakeFrom(isRelative); return t; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            t.DoKill(true);
        }
        // Jumps to the end (of a finite tween), raising what is passed on the way and OnComplete.
        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.completed || t.loops < 0 || t.parent != null) return;
            t.clock = t.delay + t.Full;
            t.MoveTo(t.clock);
        }
        public static bool IsComplete(this Tween t) => t.completed;
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
    }
}
