using UnityEngine;

namespace CommandPattern
{
   /// <summary>
   /// One input action on a target object; InputHandler and the bot steering run them.
   /// </summary>
   public abstract class Command
   {
      protected GameObject target;

      public abstract void Execute();
   }
}
