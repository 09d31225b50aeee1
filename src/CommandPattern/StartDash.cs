/*
 * Command that forwards to the dash receiver's StartDash and is executed each frame the dash input
 * is held.
 */
using UnityEngine;

namespace CommandPattern
{
   public class StartDash : Command
   {
      private DashCommandReceiver receiver;
      public StartDash(DashCommandReceiver receiver)
      {
         this.receiver = receiver;
      }


      public override void Execute()
      {
         receiver.StartDash();
      }
   }
}
