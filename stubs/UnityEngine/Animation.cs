// Stand-in for the Unity engine's animation types: Animator (parameters, triggers, Play, the current state),
// AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController, AnimationCurve and Keyframe.
// No clips are sampled. The host gives an Animator its states through a RuntimeAnimatorController:
//   animator.runtimeAnimatorController = new RuntimeAnimatorController()
//       .AddState("Idle", 1f).AddState("ram_run", 0.6f, "running", ScriptableObject.CreateInstance<RamAnimatorEvents>());
// The first state is the default one, entered on the Animator's first Update. A trigger named like a state (or
// the trigger given to AddState) switches to it; Play switches on the next Update. Each switch calls OnStateExit
// on the old state's behaviours and OnStateEnter on the new one's; OnStateUpdate runs every frame. Every Animator
// gets its own copies of the controller's behaviours, as in the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length)
        {
            this.shortNameHash = shortNameHash; this.fullPathHash = fullPathHash; this.normalizedTime = normalizedTime; this.length = length;
        }
        public int shortNameHash { get; }
        public int fullPathHash { get; }
        public float normalizedTime { get; }
        public float length { get; }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == shortNameHash || h == fullPathHash; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public int hash, fullHash, trigger;
            public float length;
            public StateMachineBehaviour[] behaviours;
        }
        internal readonly List<State> states = new List<State>();

        /// <summary>Stand-in hook: adds a state (the first one is the default) of the given length in seconds, entered
        /// when the trigger (default: the state's own name) is set, with the behaviours each Animator copies.</summary>
        public RuntimeAnimatorController AddState(string name, float length = 1f, string trigger = null, params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State
            {
                hash = Animator.StringToHash(name), fullHash = Animator.StringToHash("Base Layer." + name),
                trigger = Animator.StringToHash(trigger ?? name), length = length, behaviours = behaviours
            });
            return this;
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        StateMachineBehaviour[][] behaviours = new StateMachineBehaviour[0][];
        int initFor, state = -1, pending = -1;
        float time, pendingTime;
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>(); // bools and set triggers
        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; initFor = 0; } }
        List<RuntimeAnimatorController.State> States => controller != null ? controller.states : new List<RuntimeAnimatorController.State>();

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => bools[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => bools[id] = false;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => bools.TryGetValue(StringToHash(name), out bool v) && v;
        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public float GetFloat(string name) => floats.TryGetValue(StringToHash(name), out float v) ? v : 0f;

        public bool HasState(int layerIndex, int stateID) => States.Any(s => s.hash == stateID || s.fullHash == stateID);
        public T GetBehaviour<T>() where T : StateMachineBehaviour { Init(); return behaviours.SelectMany(b => b).OfType<T>().FirstOrDefault(); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { Init(); return state < 0 ? default : Info(); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Init();
            int h = StringToHash(stateName);
            pending = States.FindIndex(s => s.hash == h || s.fullHash == h);
            if (pending < 0) Debug.LogWarning("Animator.GotoState: State could not be found");
            pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        void Init()
        {
            if (initFor == GetInstanceID()) return;
            initFor = GetInstanceID();
            state = pending = -1;
            behaviours = States.Select(s => s.behaviours.Select(b => Instantiate(b)).ToArray()).ToArray();
        }

        AnimatorStateInfo Info() => new AnimatorStateInfo(States[state].hash, States[state].fullHash, time, States[state].length);

        void Call(Action<StateMachineBehaviour, AnimatorStateInfo> message)
        {
            var info = Info();
            foreach (var b in behaviours[state]) if (b != null) Loop.Guard(() => message(b, info));
        }

        void Update()
        {
            Init();
            if (States.Count == 0) return;
            int fired = States.FindIndex(s => bools.TryGetValue(s.trigger, out bool set) && set);
            if (fired >= 0) { bools[States[fired].trigger] = false; pending = fired; pendingTime = 0f; }
            if (pending >= 0 || state < 0)
            {
                // The default state starts at time 0; a switched-to state has already run this frame's step.
                float t = pending >= 0 ? pendingTime + Time.deltaTime * speed / States[pending].length : 0f;
                if (state >= 0) Call((b, i) => b.OnStateExit(this, i, 0));
                state = Math.Max(pending, 0); time = t; pending = -1;
                Call((b, i) => b.OnStateEnter(this, i, 0));
            }
            else time += Time.deltaTime * speed / States[state].length;
            Call((b, i) => b.OnStateUpdate(this, i, 0));
        }

        void OnDisable() => state = pending = -1;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();
        public AnimationCurve() { }
        public Keyframe[] keys => list.ToArray();
        public int length => list.Count;

        public int AddKey(float time, float value)
        {
            if (list.Any(k => k.time == time)) return -1;
            int i = list.FindIndex(k => k.time > time);
            if (i < 0) i = list.Count;
            list.Insert(i, new Keyframe(time, value));
            return i;
        }

        // Linear between keys, held flat before the first and after the last.
        public float Evaluate(float time)
        {
            if (list.Count == 0) return 0f;
            int i = list.FindIndex(k => k.time > time);
            if (i == 0) return list[0].value;
            if (i < 0) return list[list.Count - 1].value;
            Keyframe a = list[i - 1], b = list[i];
            return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
        }
    }
}
