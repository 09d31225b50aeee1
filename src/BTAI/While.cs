/*
 * Repeats its children as a block for as long as a condition holds.
 */
namespace BTAI
{
    using System;

    public class While : Block
    {
        public Func<bool> fn = null;

        public While(Func<bool> fn) : base()
        {
            this.fn = fn;
        }

        public override BTState Tick()
        {
            if (fn())
            {
                // The block's own result is ignored, so finishing a pass still returns Continue.
                base.Tick();
            }
            else
            {
                // Children are reset before reporting Failure.
                ResetChildren();
                return BTState.Failure;
            }

            return BTState.Continue;
        }

        public override string ToString()
        {
            return "While : " + fn.Method.ToString();
        }
    }
}
