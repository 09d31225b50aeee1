namespace BTAI
{
    using UnityEngine;

    /// <summary>
    /// Wait for some amount of time. Returns success if equal or greater than amount of time.
    /// </summary>
    public class Wait : BTNode
    {
        public float seconds = 0;
        private float future = -1;

        public Wait(float seconds) : base()
        {
            this.seconds = seconds;
        }

        public override BTState Tick()
        {
            // A negative value marks the timer as not started, so the deadline is fixed on the
            // first tick, not at construction.
            if (future < 0)
            {
                future = Time.time + seconds;
            }

            if (Time.time >= future)
            {
                // Resetting lets the same node wait again the next time it is reached.
                future = -1;
                return BTState.Success;
            }

            return BTState.Continue;
        }

        public override string ToString()
        {
            return "Wait : " + (future - Time.time) + " / " + seconds;
        }
    }
}
