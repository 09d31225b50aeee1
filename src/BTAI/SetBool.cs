namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Set the Boolean of an Animator.
    /// </summary>
    public class SetBool : BTNode
    {
        private Animator animator = null;
        private int id = 0;
        private bool value = false;
        private string parameterName = null;

        public SetBool(Animator animator, string name, bool value) : base()
        {
            // The id drives the animator call. parameterName keeps the raw name only for ToString.
            id = Animator.StringToHash(name);
            this.animator = animator;
            this.value = value;
            parameterName = name;
        }

        public override BTState Tick()
        {
            // Reapplied on every tick that reaches it. It succeeds at once and does not wait for
            // any transition.
            animator.SetBool(id, value);
            return BTState.Success;
        }

        public override string ToString()
        {
            return "SetBool : " + parameterName + " = " + value.ToString();
        }
    }
}
