// Stand-in for UnityEngine.Events: UnityEvent and UnityAction. A listener whose target is a destroyed Object is skipped.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(Delegate d) { int i = listeners.FindLastIndex(x => x.Equals(d)); if (i >= 0) listeners.RemoveAt(i); }
        public void RemoveAllListeners() => listeners.Clear();
        protected void Raise(params object[] args)
        {
            foreach (var d in listeners.ToList())
                if (Loop.Live(d.Target)) d.DynamicInvoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Raise();
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// UnityEvent&lt;T0&gt; here has no RemoveListener, unlike Unity's, which has one, so its
        /// listeners can only be dropped through RemoveAllListeners.
        /// </summary>
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 a0) => Raise(a0);
    }
}
