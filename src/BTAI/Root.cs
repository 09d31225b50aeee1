/*
 * Tops the tree and can finish several children within a single Tick.
 */
namespace BTAI
{
    public class Root : Block
    {
        public bool isTerminated = false;
        public Root() : base() { }

        public override BTState Tick()
        {
            // After any child aborts, every later Tick returns Abort without touching the
            // children.
            if (isTerminated)
            {
                return BTState.Abort;
            }

            // Unlike Block, a finished child does not end the Tick. The loop goes straight on to
            // the next child until one returns Continue or the list wraps.
            while (true)
            {
                switch (children[activeChild].Tick())
                {
                    case BTState.Continue:
                        return BTState.Continue;

                    case BTState.Abort:
                        isTerminated = true;
                        return BTState.Abort;

                    default:
                        activeChild++;

                        if (activeChild == children.Count)
                        {
                            activeChild = 0;
                            return BTState.Success;
                        }
                        break;
                }
            }
        }
    }
}
