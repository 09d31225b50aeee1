/*
 * Turns the target about its vertical axis by the horizontal input axis times a fixed speed on
 * each call, with no frame-time scaling.
 */
using UnityEngine;

namespace CommandPattern
{
   public class KeyboardRotate : Command
   {
      private float rotateSpeed;
      Vector3 direction;

      public KeyboardRotate(GameObject target, float rotSpeed)
      {
         this.target = target;
         rotateSpeed = rotSpeed;
      }

      public override void Execute()
      {
         direction = new Vector3(0, Input.GetAxis("Horizontal"), 0);
         target.transform.Rotate(direction * rotateSpeed);
      }
   }
}
