// Stand-in for the Unity engine's coroutines, yield instructions and Invoke scheduling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>Stand-in hook: instructions of other libraries (tweens) wait while this is true.</summary>
        internal virtual bool KeepWaiting => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float waitUntilTime;
        internal int resumeFrame;
        internal bool done;
        internal override bool KeepWaiting => !done;
    }

    internal static class Coroutines
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static void Stop(Coroutine co) { co.done = true; running.Remove(co); }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in running.Where(c => ReferenceEquals(c.owner, owner)).ToList()) Stop(co);
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                if (co.stack.Count == 0) { Stop(co); return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co); return;
                }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitFor = y;
                co.resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds ws) co.waitUntilTime = Time.time + ws.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, Phase phase)
        {
            object w = co.waitFor;
            if (phase == Phase.Update && Time.frameCount < co.resumeFrame) return false;
            switch (w)
            {
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Phase.FixedUpdate;
                case WaitForSeconds _: return phase == Phase.Update && Time.time >= co.waitUntilTime - 1e-5f;
                case CustomYieldInstruction cy: return phase == Phase.Update && !cy.keepWaiting;
                case YieldInstruction yi: return phase == Phase.Update && !yi.KeepWaiting;
                default: return phase == Phase.Update;
            }
        }

        internal static void Resume(Phase phase)
        {
            foreach (var co in running.ToList())
            {
                if (co.done) continue;
                if (co.owner is null || !co.owner.Alive || !co.owner.gameObject.activeInHierarchy) { Stop(co); continue; }
                bool ready;
                try { ready = Ready(co, phase); }
                catch (Exception e) { Debug.LogException(e); Stop(co); continue; }
                if (ready) { co.waitFor = null; Advance(co); }
            }
        }
    }

    internal static class Invokes
    {
        class Entry { public MonoBehaviour target; public string method; public float due; }
        static readonly List<Entry> entries = new List<Entry>();

        internal static void Clear() => entries.Clear();
        internal static void Add(MonoBehaviour target, string method, float delay) =>
            entries.Add(new Entry { target = target, method = method, due = Time.time + delay });
        internal static void Cancel(MonoBehaviour target) => entries.RemoveAll(e => ReferenceEquals(e.target, target));

        internal static void Run()
        {
            foreach (var e in entries.Where(e => e.due <= Time.time + 1e-5f).ToList())
            {
                entries.Remove(e);
                if (!e.target.Alive) continue;
                if (!Messages.Send(e.target, e.method))
                    Debug.LogError($"Trying to Invoke method: {e.target.GetType().Name}.{e.method} couldn't be called.");
            }
        }
    }
}
