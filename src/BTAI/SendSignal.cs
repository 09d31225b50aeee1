/*
 * Lets animator states release behaviour-tree wait nodes: each node registers under its animator
 * and a signal name, and entering a state that carries this behaviour sets isSet on every node
 * registered for that animator and the state's signalName.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BTAI
{
    /// <summary>
    /// Put on an animator state: entering the state sets every WaitForAnimatorSignal registered on
    /// that animator under signalName.
    /// </summary>
    public class SendSignal : StateMachineBehaviour
    {
        public string signalName;

        /// <summary>
        /// Static, so shared by all behaviours; entries are never removed, and a node registered
        /// twice appears twice.
        /// </summary>
        private static readonly Dictionary<(Animator, string), List<WaitForAnimatorSignal>> waiting = new Dictionary<(Animator, string), List<WaitForAnimatorSignal>>();

        public static void Register(Animator animator, string name, WaitForAnimatorSignal node)
        {
            if (!waiting.TryGetValue((animator, name), out List<WaitForAnimatorSignal> nodes))
            {
                waiting[(animator, name)] = nodes = new List<WaitForAnimatorSignal>();
            }
            nodes.Add(node);
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (waiting.TryGetValue((animator, signalName), out List<WaitForAnimatorSignal> nodes))
            {
                foreach (WaitForAnimatorSignal node in nodes)
                {
                    node.isSet = true;
                }
            }
        }
    }
}
