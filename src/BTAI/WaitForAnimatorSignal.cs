namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Wait for a Signal from an Animator. Requires SendSignal Behaviour to be attached to an Animator Behaviour.
    /// </summary>
    public class WaitForAnimatorSignal : BTNode
    {
        /// <summary>
        /// Set from outside this class, so it is internal rather than private.
        /// </summary>
        internal bool isSet = false;
        private string name = null;
        private int id = 0;

        public WaitForAnimatorSignal(Animator animator, string name, string state, int layer = 0)
        {
            this.name = name;
            id = Animator.StringToHash(state);

            // Registration happens only when the animator has the given state. Otherwise nothing
            // is registered.
            if (!animator.HasState(layer, id))
            {
                Debug.LogError("The animator does not have state: " + state);
            }
            else
            {
                SendSignal.Register(animator, name, this);
            }
        }

        public override BTState Tick()
        {
            if (isSet)
            {
                // Consumed on read, so one signal completes exactly one wait.
                isSet = false;
                return BTState.Success;
            }
            return BTState.Continue;
        }

        public override string ToString()
        {
            return "Wait For Animator Signal : " + name;
        }
    }
}
