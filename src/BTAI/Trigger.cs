/*
 * Sets or resets an Animator trigger and succeeds at once.
 */
namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Set the Trigger of an Animator.
    /// </summary>
    public class Trigger : BTNode
    {
        private Animator animator = null;
        private int id = 0;
        private string triggerName = null;
        private bool set = true;

        public Trigger(Animator animator, string name, bool set = true) : base()
        {
            // The name is hashed once here so each Tick passes an int instead of a string.
            id = Animator.StringToHash(name);
            this.animator = animator;
            this.triggerName = name;
            this.set = set;
        }

        public override BTState Tick()
        {
            // Passing false for set clears a pending trigger instead of firing it.
            if (set)
            {
                animator.SetTrigger(id);
            }
            else
            {
                animator.ResetTrigger(id);
            }

            return BTState.Success;
        }

        public override string ToString()
        {
            return "Trigger : " + triggerName;
        }
    }
}
