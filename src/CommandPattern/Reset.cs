/*
 * Command that respawns the target through its PlayerManager.
 */
using UnityEngine;

namespace CommandPattern
{
   public class Reset : Command
   {
      public Reset(GameObject target)
      {
         this.target = target;
      }

      public override void Execute()
      {
         target.GetComponent<PlayerManager>().RespawnPlayer();
      }
   }
}
