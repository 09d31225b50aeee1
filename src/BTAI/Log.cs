namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Logs a message to the console and returns success.
    /// </summary>
    public class Log : BTNode
    {
        private string msg = null;

        public Log(string msg) : base()
        {
            this.msg = msg;
        }

        /// <summary>
        /// Logs on every tick that reaches it, including each repeat pass.
        /// </summary>
        public override BTState Tick()
        {
            Debug.Log(msg);
            return BTState.Success;
        }
    }
}
