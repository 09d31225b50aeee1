/*
 * Pushes the target along its forward axis by the vertical input axis as a mass-independent
 * velocity change scaled by frame time, so factor 25 at full input adds 25 units per second held.
 */
using UnityEngine;

namespace CommandPattern
{
   public class KeyboardMove : Command
   {
      private float moveForceFactor;

      Vector3 forceToAdd;

      public KeyboardMove(GameObject target, float moveForceFactor)
      {
         this.target = target;
         this.moveForceFactor = moveForceFactor;
      }

      public override void Execute()
      {
         forceToAdd = target.transform.forward * moveForceFactor * Input.GetAxis("Vertical");

         target.GetComponent<Rigidbody>().AddForce(forceToAdd * Time.deltaTime, ForceMode.VelocityChange);
      }
   }
}
