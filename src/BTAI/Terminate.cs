namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Returns abort to terminate the behaviour tree.
    /// </summary>
    public class Terminate : BTNode
    {
        public Terminate() : base()
        {

        }

        /// <summary>
        /// Root treats Abort as terminal, so the whole tree stops for good.
        /// </summary>
        public override BTState Tick()
        {
            return BTState.Abort;
        }
    }
}
