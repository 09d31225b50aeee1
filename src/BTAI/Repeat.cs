/*
 * Runs its children as a block a set number of times and reports Success after the last pass.
 */
namespace BTAI
{
    public class Repeat : Block
    {
        private int currentCount = 0;
        public int count = 1;
        public Repeat(int count) : base()
        {
            this.count = count;
        }

        public override BTState Tick()
        {
            // A count of zero or less returns Success at once without ticking any child.
            if (count > 0 && currentCount < count)
            {
                BTState result = base.Tick();

                switch (result)
                {
                    case BTState.Continue:
                        return BTState.Continue;

                    default:
                        // Block only returns Success after its last child, so each increment is
                        // one whole pass. With count 2, the first pass gives Continue and the
                        // second gives Success, then the counter resets.
                        currentCount++;
                        if (currentCount == count)
                        {
                            currentCount = 0;
                            return BTState.Success;
                        }
                        else
                        {
                            return BTState.Continue;
                        }
                }
            }
            else
            {
                return BTState.Success;
            }
        }

        public override string ToString()
        {
            return "Repeat Until : " + currentCount + " / " + count;
        }
    }
}
