/*
 * Runs children in order, one child per Tick. Any result other than Continue advances to the next
 * child. After the last child the block wraps to the first and reports Success, so it never
 * returns Failure or Abort.
 */
namespace BTAI
{
    public abstract class Block : Branch
    {
        protected Block() : base()
        {
        }

        public override BTState Tick()
        {
            BTState result = children[activeChild].Tick();

            switch (result)
            {
                case BTState.Continue:
                    return BTState.Continue;

                default:
                    activeChild++;

                    // With three children, the third finishing sets the index to 3, which resets
                    // it to 0.
                    if (activeChild == children.Count)
                    {
                        activeChild = 0;
                        return BTState.Success;
                    }
                    return BTState.Continue;
            }
        }
    }
}
