/*
 * Gates a block of children behind a condition, returning Failure without ticking them when the
 * condition is false.
 */
namespace BTAI
{
    using System;

    /// <summary>
    /// Block node which requires a conditional function to be true in order to execute its children.
    /// </summary>
    public class ConditionalBranch : Block
    {
        public Func<bool> fn = null;
        private bool tested = false;

        public ConditionalBranch(Func<bool> fn) : base()
        {
            this.fn = fn;
        }

        public override BTState Tick()
        {
            // Once the condition passes, the result stays latched and fn is not called again until
            // the children finish.
            if (!tested)
            {
                tested = fn();
            }

            if (tested)
            {
                BTState result = base.Tick();

                if (result != BTState.Continue)
                {
                    // Clearing the latch makes the next run test the condition again.
                    tested = false;
                    return result;
                }

                return BTState.Continue;
            }

            return BTState.Failure;
        }

        public override string ToString()
        {
            return "ConditionalBranch : " + fn.Method.ToString();
        }
    }
}
