/*
 * Command that asks the dash receiver to finish the dash as a control input, delayed unless
 * withDelay is cleared.
 */
using UnityEngine;

namespace CommandPattern
{
   public class FinishDash : Command
   {
      private DashCommandReceiver receiver;
      public bool withDelay = true;

      public FinishDash(DashCommandReceiver receiver)
      {
         this.receiver = receiver;
      }

      public override void Execute()
      {
         receiver.FinishDash(withDelay, true);
      }
   }
}
