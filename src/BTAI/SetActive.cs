/*
 * Applies a stored active flag to a GameObject and succeeds in the same Tick. ToString reads the
 * object's name, so it needs a live object.
 */
namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Set whether or not a GameObject is active.
    /// </summary>
    public class SetActive : BTNode
    {
        private GameObject gameObject = null;
        private bool active = false;

        public SetActive(GameObject gameObject, bool active) : base()
        {
            this.gameObject = gameObject;
            this.active = active;
        }

        public override BTState Tick()
        {
            gameObject.SetActive(active);
            return BTState.Success;
        }

        public override string ToString()
        {
            return "Set Active : " + gameObject.name + " = " + active;
        }
    }
}
