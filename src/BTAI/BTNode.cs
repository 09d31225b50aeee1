using System.Collections.Generic;

namespace BTAI
{
    /// <summary>
    /// What a node reports after a tick: still running (Continue), done (Success or Failure), or
    /// stop the whole tree (Abort).
    /// </summary>
    public enum BTState
    {
        Failure,
        Success,
        Continue,
        Abort
    }

    public abstract class BTNode
    {
        public abstract BTState Tick();
    }

    /// <summary>
    /// A node with children, run in order through activeChild.
    /// </summary>
    public abstract class Branch : BTNode
    {
        protected int activeChild;
        protected List<BTNode> children = new List<BTNode>();

        /// <summary>
        /// Appends the nodes as children and returns this branch, so trees can be written nested:
        /// new Root().OpenBranch(new Log("a"), new Repeat(2).OpenBranch(new Wait(1))).
        /// </summary>
        public Branch OpenBranch(params BTNode[] nodes)
        {
            children.AddRange(nodes);
            return this;
        }

        /// <summary>
        /// Starts this branch and every branch below it again from the first child.
        /// </summary>
        public void ResetChildren()
        {
            activeChild = 0;
            foreach (BTNode child in children)
            {
                (child as Branch)?.ResetChildren();
            }
        }
    }
}
