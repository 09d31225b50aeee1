/*
 * Polls the Animator's current state on one layer each Tick. It returns Success only while that
 * state matches the hashed name, and Continue otherwise.
 */
namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Wait for an Animator to reach a state. Continues to return Continue until the named state has been reached. 
    /// </summary>
    public class WaitForAnimatorState : BTNode
    {
        private Animator animator = null;
        private int id = 0;
        private int layer = 0;
        private string stateName = null;

        public WaitForAnimatorState(Animator animator, string name, int layer = 0) : base()
        {
            id = Animator.StringToHash(name);

            // A missing state only logs an error, and construction still goes on.
            if (!animator.HasState(layer, id))
            {
                Debug.LogError("The animator does not have state: " + name);
            }

            this.animator = animator;
            this.layer = layer;
            this.stateName = name;
        }

        public override BTState Tick()
        {
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layer);

            // Checking both hashes lets the caller give either the short state name or the full
            // path that includes the layer name.
            if (state.fullPathHash == id || state.shortNameHash == id)
            {
                return BTState.Success;
            }

            return BTState.Continue;
        }

        public override string ToString()
        {
            return "Wait For State : " + stateName;
        }
    }
}
